#region
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using EventLogging.Interfaces;
using ExecutionLogic.DataModels;
using ExecutionLogic.Logic;
using ExecutionLogic.Process;
using BrateNix;
using IBusinessLogic.Entities.Job;
using IBusinessLogic.Entities.Job.JobEventArgs;
using IBusinessLogic.Entities.Nodes;
using IBusinessLogic.Entities.Process;
using IBusinessLogic.Entities.Progress;
using log4net;
using Resources.Types;
using Utilities.ExtendedClasses;
using Utilities.Formatting;
#endregion

namespace ExecutionLogic.Job
{
    /// <summary>
    ///     Class for executing a verification on a set of files and folders
    /// </summary>
    public class VerificationJob : IVerificationJob
    {
        private static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Construction

        /// <summary>
        /// Builds a job that re-checks what the given transfer wrote: the transfer's destination
        /// becomes this job's source, and its process results decide which files are queued.
        /// </summary>
        public VerificationJob( ITransfer transferJob)
        {
            //Create a creationtime
            CreationTime = DateTime.UtcNow;

            //Create new sourcenode
            SourceNode = new SourceNode(transferJob.DestinationNode, transferJob.FinalDestinationRoot);

            //Create a new identifier for this checkpoint. Guid are designated to be unique across time and space.
            Identifier = Guid.NewGuid();

            //Initialize the process results
            m_ProcessResults = new List<IProcessResult>();

            //Set the status to Uninitialized
            Status = JobStatus.Uninitialized;

            //Create new StopWatch
            m_StopWatch = new Stopwatch();

            //Create the TokenSource
            m_TokenSource = new CancellationTokenSource();

            //Create the VerificationAndRepairInformation
            VerificationAndRepairInformation = new VerificationAndRepairInformation();

            // Read before the queue is filled, because the queue is built with this hash type.
            m_FileVerificationParameters = IOLogic.GetCurrentIOParameters();

            //Fill the queue with the files and folders
            FillQueueForVerification(transferJob);

            //Create appropriate behaviours events
            m_ResultQueue = new NotifyingConcurrentQueue<Tuple<IProcess, IThreadProcessResult[]>>();
            // Results are handled as they arrive; any left over once the manager returns are
            // drained in ExecuteProcessQueue.
            m_ResultQueue.ItemEnqueued += ResultQueue_ItemEnqueued;

        }

        /// <summary>
        /// Create the process queue
        /// </summary>
        private void FillQueueForVerification( ITransfer transferJob)
        {
            // Also sets m_TotalBytesToProcess, which feeds SourceReadInformation and the finish
            // log.
            m_ProcessQueue = IOLogic.CreateDestinationVerificationQueue(false, transferJob.ProcessResults, m_FileVerificationParameters.HashType, out m_TotalBytesToProcess);
        }
        #endregion


        public event JobExecutionEventHandler ExecutionEvent;
        private readonly object m_Lock = new object();
        private Stopwatch m_StopWatch;
        private VerificationManager m_VerificationManager;
        private NotifyingConcurrentQueue<Tuple<IProcess, IThreadProcessResult[]>> m_ResultQueue;
        private FileIOParameters m_FileVerificationParameters;
        private Queue<IProcess> m_ProcessQueue;
        private CancellationTokenSource m_TokenSource;
        private long m_TotalBytesToProcess;
        private List<IProcessResult> m_ProcessResults;

        #region VerificationJob Properties
        public VerificationAndRepairInformation VerificationAndRepairInformation { get; private set; }
        public string CurrentFile { get; private set; }
        public int ValidationProgress { get; private set; }

        public Guid Identifier { get; private set; }
        public JobStatus Status { get; private set; }
        public TimeSpan ElapsedTime { get; private set; }
        public TimeSpan ExpectedTimeRemaining { get; private set; }
        public SourceNode SourceNode { get; private set; }
        public DateTime CreationTime { get; private set; }

        #endregion

        #region Control Functions

        /// <summary>
        ///     Cancel the current execution.
        /// </summary>
        public void Cancel(string reason = null)
        {
            // A job that is not running has no worker to stop, so it is finished as Cancelled
            // right here.
            if ((Status == JobStatus.Uninitialized) || (Status == JobStatus.Pauzed) || (Status == JobStatus.Initialized))
            {
                Status = JobStatus.Cancelled;
                FinishVerificationJob(JobStatus.Cancelled);
            }

            // A running or about-to-run job only gets the token cancelled; ExecuteProcessQueue
            // sees the cancel and finishes the job itself.
            if ((Status == JobStatus.Initialized) || (Status == JobStatus.Executing) || (Status == JobStatus.Cancelling))
            {
                Status = JobStatus.Cancelling;
                StartStopDurationMeasurement(false);

                m_TokenSource.Cancel();
            }
        }

        /// <summary>
        /// Only moves the status to Initialized; the work begins when Execute is called. A paused
        /// job can be started again this way.
        /// </summary>
        public bool Start()
        {
            lock (m_Lock)
            {
                if ((Status == JobStatus.Uninitialized) || (Status == JobStatus.Pauzed))
                {
                    Status = JobStatus.Initialized;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        ///     Execute the current execution on a set of folders and files asynchronously
        /// </summary>
        /// <param name="stateInfo">The state of the job, should be 'null'</param>
        public void Execute(object stateInfo)
        {
            // The check and the status change sit under one lock so that only one caller can run
            // the queue.
            var shouldExecute = false;
            lock (m_Lock)
            {
                if (Status == JobStatus.Initialized)
                {
                    // A new token is needed on each run, because a pause or cancel leaves the old one
                    // cancelled for good.
                    m_TokenSource = new CancellationTokenSource();
                    Status = JobStatus.Executing;
                    shouldExecute = true;
                }
            }

            if (shouldExecute)
            {
                m_Logger.Debug($"Executing CheckPoint {Identifier} with {m_ProcessQueue.Count} processes");
                VerificationAndRepairInformation.Started = DateTime.Now;

                StartStopDurationMeasurement(true);
                InvokeExecutionEvent();

                ExecuteProcessQueue();
            }
            else
            {
                m_Logger.Debug($"CheckPoint {Identifier} was already started");
            }
        }

        /// <summary>
        /// The token cancel makes the running manager stop; ExecuteProcessQueue then keeps the job
        /// paused instead of finishing it.
        /// </summary>
        public void Pauze()
        {
            Status = JobStatus.Pauzed;
            StartStopDurationMeasurement(false);

            m_TokenSource.Cancel();
            InvokeExecutionEvent();
        }

        #endregion

        /// <summary>
        ///     Execute the queue of work, either by writing to disk or by simulating execution
        /// </summary>
        private void ExecuteProcessQueue()
        {
            // On a resume, continue with the manager's queue, which holds only the processes it
            // has not done yet.
            if (m_VerificationManager != null)
            {
                m_ProcessQueue = m_VerificationManager.ProcessQueue;
            }

            // SourceReadInformation takes its own copy of the queue, so this field is not drained
            // by the run.
            var readInformation = new SourceReadInformation(m_ProcessQueue,
                    m_TotalBytesToProcess,
                    SourceNode.Drive.WriteProtected);

            m_VerificationManager = new VerificationManager(true, readInformation, m_TokenSource, m_FileVerificationParameters, ref m_ResultQueue);

            m_VerificationManager.Execute();

            // Handles any results still queued after the run, so none are left out of the counts.
            while (m_ResultQueue.Count > 0)
            {
                ResultQueue_ItemEnqueued(this);
            }

            if (m_TokenSource.IsCancellationRequested)
            {
                //Case 1: The execution was Cancelled via a pause
                if (Status == JobStatus.Pauzed)
                {
                    StartStopDurationMeasurement(false);

                    //Check if the verflowexception is not the last exception, if so remove it, as we are not finished
                    var lastFailure = m_ProcessResults.LastOrDefault() as VerificationResultFailure;
                    // A DriveOverflow at the end comes from the pause cutting the run short, not
                    // from a real failure, so it is dropped before the job resumes.
                    if (lastFailure is VerificationResultFailure && lastFailure.Reason == VerificationFailureReason.DriveOverflow)
                        m_ProcessResults.RemoveAt(m_ProcessResults.Count - 1);
                }
                //Case 2: the execution was complete Cancelled by the user. Finish the execution and set a state to Cancelled
                else
                {
                    // Returns here, so a cancelled run never also reaches the Finished branch.
                    FinishVerificationJob(JobStatus.Cancelled);
                    return;
                }
            }
            else
            {
                //Case 3: The execution was a finished successfully, or Failed. Finish the execution and set  state to finished.
                FinishVerificationJob(JobStatus.Finished);
            }
        }

        /// <summary>
        ///     A check (or transfer)execution finished. Set thet timer and invoke an execution event
        /// </summary>
        /// <param name="status">Finished or Cancelled</param>
        private void FinishVerificationJob(JobStatus status)
        {
            // Anything still queued was never checked, for example after a cancel, and is counted
            // as unchecked.
            // The manager works on a copy of the queue, so what it left is counted from its own.
            Queue<IProcess> remaining = m_VerificationManager?.ProcessQueue ?? m_ProcessQueue;
            if (remaining.Count > 0)
            {
                VerificationAndRepairInformation.AddUncheckedFile(remaining.Count);
            }

            VerificationAndRepairInformation.VerificationFinished = true;

            // FinalState is left alone while a needed repair is not yet done.
            if (!VerificationAndRepairInformation.RepairNeeded || VerificationAndRepairInformation.RepairFinished)
            {
                VerificationAndRepairInformation.FinalState = ((IBusinessLogic.Types.JobStatus)(int)status).ToString();
            }

            m_Logger.Debug($"Finished executing CheckPoint {Identifier} in {m_StopWatch.Elapsed.ToFormattedString()}, Status is {Status} (total size was {m_TotalBytesToProcess.FormatAsExplorerFileSize()})");
            StartStopDurationMeasurement(false);

            // Status is set after the log line, so the log shows the status from before the
            // finish.
            Status = status;
            InvokeExecutionEvent();
        }

        /// <summary>
        /// Takes one result for each call; a null result adds nothing to the counts.
        /// </summary>
        private void ResultQueue_ItemEnqueued(object sender)
        {
            Tuple<IProcess, IThreadProcessResult[]> processResult;
            if (m_ResultQueue.TryDequeue(out processResult))
            {

                var result = IOLogic.ProcessVerificationProcessResult(processResult);

                // Only add to process result when there is a processResult
                if (result != null)
                {
                    m_ProcessResults.Add(result);

                    AddResultToVerificationAndRepairInformation(result);

                    if (result is VerificationResultFailure)
                    {
                        VerificationResultFailure resultFailure = (VerificationResultFailure)result;
                        
                        // Only real checksum mismatches raise the per-file failure event; missing
                        // or unreadable files only change the counts.
                        if (resultFailure.Reason == VerificationFailureReason.NoMatch ||
                            resultFailure.Reason == VerificationFailureReason.None)
                            {
                                InvokeVerificationFailedEvent(resultFailure);
                            }
                    }
                }
            }

            
        }

        #region Event Invocation

        /// <summary>
        /// Pausing and resuming add to the same stopwatch, so the elapsed time covers active
        /// running only.
        /// </summary>
        private void StartStopDurationMeasurement(bool start)
        {
            if (start)
                m_StopWatch.Start();
            else
                m_StopWatch.Stop();
        }

        private void InvokeExecutionEvent()
        {
            ExecutionEvent?.Invoke(this, new JobExecutionEventArgs());
        }

        private void InvokeVerificationFailedEvent(IProcessResult verificationResult)
        {
            ExecutionEvent?.Invoke(this, new VerificationFailedEventArgs(verificationResult));
        }

        private void AddResultToVerificationAndRepairInformation(IProcessResult processResult)
        {
            //Add a succes, an fail, or an uncheckef file
            if (processResult is IProcessSucces)
            {
                VerificationAndRepairInformation.AddVerificationSucces();
            }

            else if (processResult is VerificationResultFailure)
            {
                var verificationFailure = (VerificationResultFailure)processResult;
                switch (verificationFailure.Reason)
                {
                    case VerificationFailureReason.NoMatch:
                    case VerificationFailureReason.None:
                        VerificationAndRepairInformation.AddVerificationFailure(new Tuple<string, long>(verificationFailure.Extension, verificationFailure.BytesProcessed));
                        break;
                    case VerificationFailureReason.Missing:
                        VerificationAndRepairInformation.AddMissingFile();
                        break;
                    case VerificationFailureReason.SourceOpenFail:
                    case VerificationFailureReason.DestinationReadAllocate:
                    case VerificationFailureReason.DestinationReadFail:
                    case VerificationFailureReason.DestinationReadException:
                    case VerificationFailureReason.SourceUnusable:
                        VerificationAndRepairInformation.AddUncheckedFile(1);
                        break;
                    case VerificationFailureReason.DriveOverflow:
                        // An overflow counts as unchecked only when the job is being cancelled;
                        // during a pause the file is run again later.
                        if (Status == JobStatus.Cancelled || Status == JobStatus.Cancelling)
                            VerificationAndRepairInformation.AddUncheckedFile(1);
                        break;
                }
            }
        }

        #endregion
    }
}
