using ExecutionLogic.Process;
using ExecutionLogic.Logic;
using IBusinessLogic.Entities;
using IBusinessLogic.Entities.Job;
using IBusinessLogic.Entities.Nodes;
using IBusinessLogic.Entities.Process;
using log4net;
using LongPath;
using Resources.Types;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using Tuple = System.Tuple;
using Utilities.Formatting;
using Utilities.ExtendedClasses;
using EventLogging.Interfaces;
using EventLogging;
using ExecutionLogic.DataModels;

namespace ExecutionLogic.Job
{
    /**
<summary>
        Class <c>RepairJob</c> implements <c>IRepairJob</c>, it contains all the logic to repair a file on the
destination node using a different source. These source all should have the same file name as the
file that is to be repaired, but a different content.
</summary>
    */
    public class RepairJob : IRepairJob
    {
        /**
<summary>
         Stopwatch used to measure repair performance.
</summary>
        */
        Stopwatch m_StopWatch;

        /**
<summary>
         The total number of bytes to process for the repair.
</summary>
        */
        long m_TotalBytesToProcess;

        /**
<summary>
         The Queue containing all the sources to check for the correct file (path)
based on the possible sources.
</summary>
        */
        Queue<IProcess> m_ProcessQueue;

        /**
<summary>
         The CancellationTokenSource used to cancel the repair.
</summary>
        */
        CancellationTokenSource m_TokenSource;

        /**
<summary>
         The CopyManager that controls the entire I/O process.
</summary>
        */
        CopyManager m_CopyManager;

        /**
<summary>
         Contains the results of the repairs.
</summary>
        */
        NotifyingConcurrentQueue<Tuple<IProcess, IThreadProcessResult[]>> m_ResultQueue;

        /**
<summary>
         Contains the IO parameters for a file copy.
</summary>
        */
        FileIOParameters m_FileCopyParameters;

        /**
<summary>
         The path to the file that is to be repaired.
</summary>
        */
        string m_Destination;

        /**
<summary>
         This object is used to synchronize access to the Job when different threads request data from this
job.
</summary>
        */
        private readonly object m_Lock = new object();

        /**
<summary>
         This holds the information regarding verification and repair for a source.
</summary>
        */
        VerificationAndRepairInformation m_VerificationAndRepairInformation;

        public string CurrentFile { get; private set; }

        public int RepairProgress { get; private set; }

        public Guid Identifier { get; private set; }

        public JobStatus Status { get; private set; }

        public TimeSpan ElapsedTime { get; private set; }

        public TimeSpan ExpectedTimeRemaining { get; private set; }

        /**
<summary>
         The source node that holds the file to repair from.
</summary>
        */
        public SourceNode SourceNode { get; private set; }

        /**
<summary>
          The date-time when the job was created.
</summary>
        */
        public DateTime CreationTime { get; private set; }

        /**
<summary>
          A list of tuples containing SourceNode with their file paths as strings. A source here is a node that
contains a file with the same path as the destination file.
</summary>
        */
        public List<Tuple<SourceNode, string>> PossibleSources { get; private set; }

        /**
<summary>
          The node where the files should be copied to for replication.
</summary>
        */
        public DestinationNode DestinationNode { get; private set; }

        public event JobExecutionEventHandler ExecutionEvent;

        /**
<summary>
         Contains the results of the individual repairs with respect to the entire job.
</summary>
        */
        private List<IProcessResult> m_ProcessResults { get; }

        /**
<summary>
         Logger.
</summary>
        */
        private static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /**
<summary>
         Constructor the Job class to be used for a repair (of a file).
</summary>

<param name="transferJob">
         Transfer job that is to be repaired.
</param>
<param name="originalSourceIsWriteProtected">
         Bool indicating whether or not the OriginalSource is write protected.
</param>
<param name="alternativeSources">
         List of sources to check for correct file to repair from.
</param>
<param name="verificationResultFailure">
         This holds all the information of the result of the verification job that caused this repair
job.
</param>
<param name="verificationAndRepairInformation">
         This holds the verification and repair information for a source.
</param>
        */
        public RepairJob(
            ITransfer transferJob,
            bool originalSourceIsWriteProtected,
            List<Tuple<SourceNode, string>> alternativeSources,
            VerificationResultFailure verificationResultFailure,
            VerificationAndRepairInformation verificationAndRepairInformation
        )
        {
            // The creation time is kept in UTC, independent of the machine's time zone.
            CreationTime = DateTime.UtcNow;
            SourceNode = ((IJob)transferJob).SourceNode;
            DestinationNode = transferJob.DestinationNode;
            PossibleSources = alternativeSources;
            m_VerificationAndRepairInformation = verificationAndRepairInformation;

            Identifier = Guid.NewGuid();
            RepairProgress = 0;
            ElapsedTime = new TimeSpan();
            ExpectedTimeRemaining = new TimeSpan();
            m_ProcessResults = new List<IProcessResult>();
            Status = JobStatus.Created;

            m_StopWatch = new Stopwatch();
            m_TokenSource = new CancellationTokenSource();
            m_FileCopyParameters = IOLogic.GetCurrentIOParameters();
            // Write hashing is switched off for repair copies. Only the other current IO
            // parameters are kept.
            m_FileCopyParameters.UseWriteHashing = false;
            // The failing verification path is the file that gets overwritten. Its processed byte
            // count is used as the total to repair.
            m_Destination = verificationResultFailure.Source;
            m_TotalBytesToProcess = verificationResultFailure.BytesProcessed;
        }

        public void Cancel(string reason = null)
        {
            // A job that never started has no running copy, so it goes straight to Canceled
            // without touching the token. A Paused job matches neither branch and keeps its
            // status.
            if(Status == JobStatus.Created)
            {
                Status = JobStatus.Canceled;
            }

            // Canceling is included so that a repeated call cancels the token again. The final
            // Canceled status is set later by ExecuteProcessQueue once the copy returns.
            if(Status == JobStatus.Ready || Status == JobStatus.InProgress || Status == JobStatus.Canceling)
            {
                Status = JobStatus.Canceling;
                StartStopDurationMeasurement(false);
                // Under the lock Execute swaps the token source with, so the cancel reaches the
                // token of the run.
                lock (m_Lock)
                {
                    m_TokenSource.Cancel();
                }
            }
        }

        public bool Start()
        {
            lock (m_Lock)
            {
                // Start only moves a Created job to Ready. Any other state returns false, so a job
                // cannot be queued twice.
                if (Status == JobStatus.Created)
                {
                    Status = JobStatus.Ready;
                    return true;
                }
                return false;
            }
        }

        public void Execute(object stateInfo)
        {
            // This is true whenever the status was anything but InProgress, so a first run and a
            // resume after Pauze both take the execute path. Only a second call while already
            // running is ignored.
            bool shouldExecute = false;
            lock (m_Lock)
            {
                if (Status != JobStatus.InProgress)
                {
                    // A fresh token source is needed on every run because Pauze cancels the current
                    // one. Reusing it would make a resumed copy stop at once. A job canceled before
                    // it ran keeps its canceled token, so the run ends at once as Canceled.
                    if (Status != JobStatus.Canceling)
                    {
                        m_TokenSource = new CancellationTokenSource();
                        Status = JobStatus.InProgress;
                    }
                    shouldExecute = true;
                }
            }
            if (shouldExecute)
            {
                // DetermineSourceToRepairFrom must run before Execute, because this line and
                // ExecuteProcessQueue read m_ProcessQueue, which is only created there.
                m_Logger.Debug($"Executing Repair {Identifier} with {m_ProcessQueue.Count} process");
                StartStopDurationMeasurement(true);
                InvokeExecutionEvent();

                ExecuteProcessQueue();
            }
            else
            {
                m_Logger.Debug($"Repair {Identifier} was already started");
            }
        }

        public void Pauze()
        {
            // The status is set before the token is cancelled. This way ExecuteProcessQueue sees
            // Paused and does not mark the job Canceled.
            Status = JobStatus.Paused;
            StartStopDurationMeasurement(false);
            m_TokenSource.Cancel();
            InvokeExecutionEvent();
        }

        /**
<summary>
         This methods executes the processes in the private ProcessQueue. It will be in another thread than the
thread that is active for the EventProcessor,
which means that this method should do all of its logging mostly outside of the log4net classes.
</summary>
        */
        void ExecuteProcessQueue()
        {
            //Create IO results queue to be used somewhere else
            m_ResultQueue = new NotifyingConcurrentQueue<Tuple<IProcess, IThreadProcessResult[]>>();
            // The handler is subscribed before the CopyManager exists, so no result enqueued
            // during the copy goes unhandled.
            m_ResultQueue.ItemEnqueued += ResultQueue_ItemEnqueued;

            if (m_ProcessQueue.Count() > 0)
            {
                Dictionary<long, string> destinationPathsDictionary = new Dictionary<long, string>();
                // There is a single destination, keyed 0. This matches the process id 0 given to
                // ProcessRepair in DetermineSourceToRepairFrom.
                destinationPathsDictionary.Add(0, m_Destination);

                // The size comes from the first queued process. The queue holds at most one entry,
                // because the source search stops at the first match.
                SourceReadInformation sourceReadInformation
                    = new SourceReadInformation(
                        m_ProcessQueue,
                        (m_ProcessQueue.Peek() as ProcessRepair).FileInformation.Size,
                        SourceNode.Drive.WriteProtected,
                        null
                    );
                DestinationTransferInformation destinationTransferInformation
                    = new DestinationTransferInformation(
                        destinationPathsDictionary,
                        m_TotalBytesToProcess,
                        -1,
                        null,
                        null,
                        0,
                        false
                    );
                m_CopyManager
                    = new CopyManager(
                        sourceReadInformation,
                        destinationTransferInformation,
                        m_TokenSource,
                        m_FileCopyParameters,
                        ref m_ResultQueue
                    );

                m_CopyManager.Execute();

                // Results can arrive after the last ItemEnqueued notification has been handled.
                // Draining them here makes sure m_ProcessResults and the report counts are
                // complete before the outcome is decided.
                while (m_ResultQueue.Count > 0)
                {
                    //There might still be results that were not dequed using the "ItemEnqueued" event.
                    ResultQueue_ItemEnqueued(this);
                }

                // A cancel raised by Pauze also lands here. In that case the status stays Paused
                // and nothing is finished, so a later Execute can run the queue again.
                if (m_TokenSource.IsCancellationRequested)
                {
                    //The copy was canceled by the CancellationToken
                    if (Status != JobStatus.Paused) //Then a pauze also triggered the cancelation.
                    {
                        FinishrepairJob(JobStatus.Canceled);
                        m_Logger.Debug(
                            $"Canceled executing Repair {Identifier} after {DurationFormatting.ToFormattedString(m_StopWatch.Elapsed)}, Status is {Status} (total size was {ByteFormatting.FormatAsExplorerFileSize(m_TotalBytesToProcess)})"
                        );
                    }
                }
                else
                {
                    //The copy finished.
                    if (m_ProcessResults.Count > 0 && m_ProcessResults[0] is CopyFileResultSucces)
                    {
                        // Only the first recorded result decides the outcome. Any result other
                        // than a copy success, including a RepairResultFailure, counts as a failed
                        // repair.
                        FinishrepairJob(JobStatus.Finished);
                        m_Logger.Debug(
                            $"Finished executing Repair {Identifier} in {DurationFormatting.ToFormattedString(m_StopWatch.Elapsed)}, Status is {Status} (total size was {ByteFormatting.FormatAsExplorerFileSize(m_TotalBytesToProcess)})"
                        );
                    }
                    else
                    {
                        FinishrepairJob(JobStatus.Failed);
                        m_Logger.Debug(
                            $"Finished executing Repair {Identifier} in {DurationFormatting.ToFormattedString(m_StopWatch.Elapsed)}, Status is {Status} ({m_ProcessResults.FirstOrDefault()?.Message})"
                        );
                    }
                }
            }
            else
            {
                // This path is reached when no connected source held the file, or when the
                // destination drive was not connected. In the second case no failure result was
                // recorded beforehand.
                FinishrepairJob(JobStatus.Failed);
                m_Logger.Debug(
                    $"Finished executing Repair {Identifier} in {DurationFormatting.ToFormattedString(m_StopWatch.Elapsed)}, Status is {Status} (no source to repair from found)"
                );
            }
        }

        /**
<summary>
         Updates the status of the repairjob and connected information.
</summary>

<param name="status">
         The new <c>JobStatus</c>.
</param>
        */
        void FinishrepairJob(JobStatus status)
        {
            StartStopDurationMeasurement(false);
            // The final state is only written once both verification and repair report finished.
            // Otherwise the status still changes, but the report keeps its previous final state.
            if (m_VerificationAndRepairInformation.VerificationFinished && m_VerificationAndRepairInformation.RepairFinished)
            { //Only set the final state when both the verification and repair are completely done.
                m_VerificationAndRepairInformation.FinalState = ((IBusinessLogic.Types.JobStatus)(int)status).ToString();
            }
            Status = status; ;
            InvokeExecutionEvent();
        }

        /**
<summary>
         This event is fired whenever the copy process adds a new <c>IProcessResult</c> to he result queue.
</summary>

<param name="sender">
         CopyManager object
</param>
        */
        void ResultQueue_ItemEnqueued(Object sender)
        {
            if (m_ResultQueue.TryDequeue(out Tuple<IProcess, IThreadProcessResult[]> result))
            {
                IProcessResult[] processResults = IOLogic.ProcessRepairProcessResult(result);
                if (processResults != null && processResults.Length > 0 && processResults[0] != null)
                {
                    // Only the first result from each dequeued item is kept. Empty or null arrays,
                    // and a copy that skipped the file, add nothing to m_ProcessResults.
                    m_ProcessResults.Add(processResults[0]);
                    AddResultToVerificationAndRepairInformation(processResults[0]);
                }
            }
        }

        /**
<summary>
         Starts or stops the duration measurement using a Stopwatch object.
</summary>

<param name="start">
         Bool indicating if the stopwatch should be started (start=true) or stopped (start=false).
</param>
        */
        void StartStopDurationMeasurement(bool start)
        {
            if (start)
            {
                // Start and Stop do not reset the stopwatch, so the elapsed time adds up across
                // pause and resume.
                m_StopWatch.Start();
            }
            else
            {
                m_StopWatch.Stop();
            }
        }

        void InvokeExecutionEvent()
        {
            ExecutionEvent?.Invoke(this, new JobExecutionEventArgs());
        }

        public void DetermineSourceToRepairFrom(List<Drive> connectedDrives)
        {
            lock (m_Lock)
            {
                // The queue is rebuilt on every call, so each search starts empty. If the
                // destination drive is not connected, nothing is enqueued and no failure is
                // recorded here.
                m_ProcessQueue = new Queue<IProcess>();

                if (connectedDrives.Any(drive => drive.DriveLetter == DestinationNode.Drive.DriveLetter))
                { //Make sure the destination drive is connected, then search for a correct file.
                    bool available = false;
                    foreach (var possibleSource in PossibleSources)
                    {
                        if (connectedDrives
                                .Any(
                                    drive
                                        => drive.DriveLetter == possibleSource.Item1.Drive.DriveLetter
                                ))
                        {
                            // SourceNode is overwritten for every connected candidate, even one
                            // whose file is missing. If no file is found, it ends up as the last
                            // connected candidate that was checked.
                            SourceNode = possibleSource.Item1;

                            //Source is connected, check that the file path exists on the source.
                            if (LongPath.File.Exists(possibleSource.Item2))
                            {
                                // Only the first connected source that has the file is used. Later
                                // candidates are never tried, even if this copy fails.
                                m_ProcessQueue.Enqueue(new ProcessRepair(0, possibleSource.Item2, true));

                                available = true;
                                break;
                            }
                        }
                    }

                    if (!available)
                    {
                        //No source to repair form was found
                        RepairResultFailure repairResultFailure
                            = new RepairResultFailure(RepairFailureReason.NoSourceToRepairFrom, "");
                        // The failure is stored so that ExecuteProcessQueue and the report both
                        // see it. Execute then finds an empty queue and finishes as Failed.
                        m_ProcessResults.Add(repairResultFailure);
                        AddResultToVerificationAndRepairInformation(repairResultFailure);
                    }
                }
            }
        }

        /**
<summary>
         Adds the repairresult to the verification and repair information object.
</summary>

<para name="processResult">
         The <c>IProcessResult</c> to process.
</para>
        */
        void AddResultToVerificationAndRepairInformation(IProcessResult processResult)
        {
            // Result types other than the three listed leave the repair counts unchanged.
            if (processResult is CopyFileResultSucces)
            {
                m_VerificationAndRepairInformation.AddRepairedFile();
            }
            else if (processResult is CopyFileResultFailure)
            {
                m_VerificationAndRepairInformation.AddRepairFailure();
            }
            else if (processResult is RepairResultFailure)
            {
                m_VerificationAndRepairInformation.AddRepairFailure();
            }
        }
    }
}
