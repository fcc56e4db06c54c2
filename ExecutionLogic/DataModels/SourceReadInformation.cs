/*
 * Packages the pending processes of a source with its total byte count, a write-protection flag
 * and an optional read progress reporter.
 */
using System;
using System.Collections.Generic;
using IBusinessLogic.Entities.Process;
using IBusinessLogic.Entities.Progress;

namespace ExecutionLogic.DataModels
{
    public class SourceReadInformation
    {
        public Queue<IProcess> ProcessQueue;
        public IProgress<ByteProgress> ReadProgress;
        public long TotalBytesToProcess;
        public bool SourceIsWriteProtected;

        public SourceReadInformation(Queue<IProcess> processQueue, long totalBytesToProcess, bool sourceIsWriteProtected, IProgress<ByteProgress> readProgress = null)
        {
            // Copies the caller's queue into a new one in the same order, so dequeuing
            // ProcessQueue leaves the original untouched; the IProcess items are shared. A null
            // queue throws here.
            var processArray = new IProcess[processQueue.Count];
            processQueue.CopyTo(processArray,0);
            ProcessQueue = new Queue<IProcess>(processArray);
            TotalBytesToProcess = totalBytesToProcess;
            SourceIsWriteProtected = sourceIsWriteProtected;
            ReadProgress = readProgress;
        }
    }
}
