/*
 * Bundles what one destination needs for a transfer: a dictionary of strings keyed by long, write
 * and verification progress reporters, a byte total and a transfer limit, all set through the
 * constructor.
 */
using System;
using System.Collections.Generic;
using IBusinessLogic.Entities.Progress;

namespace ExecutionLogic.DataModels
{
    public class DestinationTransferInformation
    {
        public int Index;
        public Dictionary<long, string> ProcessList;
        public IProgress<ByteProgress> WriteProgress;
        public IProgress<ByteProgress> VerificationProgress;
        public long TotalBytesToProcess;
        public long TransferLimit;
        public bool CheckForFilesPaths;

        public DestinationTransferInformation(Dictionary<long, string> processList, long totalBytesToProcess, long transferLimit, IProgress<ByteProgress> writeProgress, IProgress<ByteProgress> verificationProgress, int index = 0, bool checkForFilesPaths = false )
        {
            // The dictionary is stored by reference, so later changes the caller makes to it are
            // seen here.
            ProcessList = processList;
            TotalBytesToProcess = totalBytesToProcess;
            TransferLimit = transferLimit;
            WriteProgress = writeProgress;
            VerificationProgress = verificationProgress;
            // Index and CheckForFilesPaths fall back to 0 and false when not passed.
            Index = index;
            CheckForFilesPaths = checkForFilesPaths;
        }
    }
}
