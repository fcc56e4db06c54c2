/*
 * Declares one transfer job that belongs to a transfer group and reports property changes. It
 * exposes byte counters, speeds, status, the destination and collected process results.
 * StartProcessing and Finish mark the two ends of processing, and Finish can take the exception
 * that ended it. Results go in through AddProcessResult and come back through the read-only
 * ProcessResults and ProcessResultsCount.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using IBusinessLogic.Entities.Nodes;
using IBusinessLogic.Entities.Process;
using IBusinessLogic.Entities.Progress;
using IBusinessLogic.Entities.Speed;
using Resources.Types;

namespace IBusinessLogic.Entities.Job
{
    public interface ITransfer : IJob, INotifyPropertyChanged
    {
        ITransferGroup TransferGroup { get; }

        Dictionary<long,string> ProcessList { get; }

        IReadOnlyCollection<IProcessResult> ProcessResults { get; }

        int Index { get; }

        void StartProcessing();

        void Finish(Exception exception = null);

        /// <summary>
        /// When the flag is left out, the result is not marked as a fatal exception.
        /// </summary>
        void AddProcessResult(IProcessResult processResult, bool fatalException = false);

        void IndexDestination(List<IProcess> sourceIndex, bool renameWithoutOriginalFileName);

        IProgress<ByteProgress> WriteProgress { get; }

        IProgress<ByteProgress> VerificationProgress { get; }

        /// <summary>
        /// Status, the two percentage properties, both speeds and TransferType can be set from
        /// outside, while the byte totals and counters are read-only.
        /// </summary>
        JobStatus Status { get; set; }

        /// <summary>
        /// Nullable, so a transfer can report having no end time.
        /// </summary>
        DateTime? EndTime { get; }

        DestinationNode DestinationNode { get; }

        string FinalDestinationRoot { get; }

        int CopyProgress { get; set; }

        long TotalBytesToProcess { get; }

        long CurrentBytesTransferred { get; }

        long CurrentBytesPreChecked { get; }

        long CurrentBytesVerified { get; }

        long TotalBytesToSkip { get; }

        int ValidationProgress { get; set; }

        long CurrentWriteSpeed { get; }

        long CurrentVerificationSpeed { get; }

        void ShowDestinationRootInExplorer();

        bool TransferLogAvailable { get; }

        void OpenTransferLog();

        TransferJobFailureReason FailureReason { get; }

        string GetErrorDescription();

        TransferProcessState TransferProcessState { get; }

        ISpeed WriteSpeed { get; set; }

        ISpeed VerificationSpeed { get; set; }

        TransferType TransferType { get; set; }

        int ProcessResultsCount { get; }
    }
}
