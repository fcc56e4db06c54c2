namespace IBusinessLogic.Entities.Hash
{
    /// <summary>
    /// Struct containing the hash values belonging to 1 file.
    /// They are wrapped together as there might be expensive operations to calculate them.
    /// </summary>
    public struct HashValues
    {
        //hash to save in a checkpoint
        public string CheckpointHash;
        public string CopyReadHash;
        public string CopyWriteHash;
        public string VerificationSourceHash;
        public string VerificationDestinationHash;

        //hash checktypes prior to V3.3.9 MD5 for checkpoint, code based on name, saved in report
        //we must support those hashfailures when legacy reports are used and still recognise them in hashfailure dialog to resume hash from checkpoint
        public string[] LegacyChecksums;
    }
}
