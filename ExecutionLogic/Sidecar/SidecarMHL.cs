/*
 * Copies from one successful copy result the values an MHL sidecar entry uses: destination path,
 * UTC last-write time, bytes processed and the hash read during copying.
 */
using System;
using ExecutionLogic.Process;

namespace ExecutionLogic.Sidecar {
    public class SidecarMHL
    {
        /*
         * fields
         */
        public string FileName;
        public DateTime ModificationDate;
        public long Size;
        public string Hash;

        /*
         * ctor
         */
        public SidecarMHL(CopyFileResultSucces result)
        {
            FileName = result.Destination;
            ModificationDate = result.FileInformation.LastWriteTimeUtc;
            Size = result.BytesProcessed;
            Hash = result.HashValues.CopyReadHash;
        }
    }
}
