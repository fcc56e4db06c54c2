namespace Resources.Types
{
    /// <summary>
    /// How a transfer job copies and verifies. The four long names are chosen by the transfer
    /// job; the multi-track manager and the result processing name the same three checkpoint
    /// variants Verify (also MultipleBackups), Copy and Transfer.
    /// </summary>
    public enum TransferType
    {
        CopyAllFilesCreateMissingDestinationFolders = 0,
        CopyAllFilesVerifyAllFilesDestinationsVerifySameTime = 1,
        Verify = CopyAllFilesVerifyAllFilesDestinationsVerifySameTime,
        MultipleBackups = CopyAllFilesVerifyAllFilesDestinationsVerifySameTime,
        CopyAllFilesVerifyAllFilesDestinationsVerifySameTimeExceptNetwork = 2,
        Copy = CopyAllFilesVerifyAllFilesDestinationsVerifySameTimeExceptNetwork,
        CopyAllFilesVerifyAllFilesSourceDestinationVerifySameTime = 3,
        Transfer = CopyAllFilesVerifyAllFilesSourceDestinationVerifySameTime
    }
}
