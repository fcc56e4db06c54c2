/*
 * Copies one source to one or more destinations. The constructor builds one Transfer per
 * destination, each with its own sidecar processors, execution log and copy information. Start
 * moves the job from IDLE or FINISHED to STARTED, and the thread pool then calls Execute, which
 * indexes the source and the destinations. Execute then cancels transfers that are already
 * complete or do not fit on their drive, and ExecuteProcessQueue hands the remaining ones to a
 * FastLaneManager or a MultiTrackManager. The result-queue handlers send each result to the
 * transfer at the same position in m_RunningTransfers, so that list's order is shared with the
 * manager. If a transfer is switched back to Transferring while a run is ending, the job restarts
 * itself.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using ExecutionLogic.DataModels;
using ExecutionLogic.Logic;
using ExecutionLogic.Process;
using EventLogging.Interfaces;
using BrateNix;
using IBusinessLogic.Alert;
using IBusinessLogic.Entities.Filter;
using IBusinessLogic.Entities.Job;
using IBusinessLogic.Entities.Nodes;
using IBusinessLogic.Entities.Process;
using IBusinessLogic.Entities.Review;
using IBusinessLogic.Entities.Speed;
using IBusinessLogic.Entities.WorkFlow;
using Resources.Types;
using Utilities.ExtendedClasses;
using Utilities.Collection;
using Utilities.Formatting;
using Utilities.FileSystem;
using FenleNex.Win.SharedDependencies.MHL;
using ProcessFile = ExecutionLogic.Process.ProcessFile;

namespace ExecutionLogic.Job
{
    /// <summary>
    /// Implementation of the ITransferGroup interface
    /// </summary>
    public class TransferJob : ITransferGroup
    {
        /// <summary>
        /// One logger shared by all instances, named after the declaring type found through
        /// reflection.
        /// </summary>
        private static readonly ILog m_Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Lifecycle as set in this class: Start sets STARTED, Execute sets INDEXING and then
        /// TRANSFERRING, and finishing a run, or cancelling the indexing, sets FINISHED. Start also
        /// accepts FINISHED, so a job can be run again.
        /// </summary>
        private enum State { IDLE, STARTED, INDEXING, TRANSFERRING, PAUSED, FINISHED }

        /// <summary>
        /// The CancellationTokenSource of the indexing
        /// </summary>
        private CancellationTokenSource m_IndexingTokenSource;

        /// <summary>
        /// The CancellationTokenSource of the transfer
        /// </summary>
        private CancellationTokenSource m_TransferTokenSource;
        
        /// <summary>
        /// The ITransferManager which handling the transfer
        /// </summary>
        private ITransferManager m_TransferManager;

        /// <summary>
        /// The queue with all files and folders to transfer
        /// </summary>
        private Queue<IProcess> m_ProcessQueue;
        
        /// <summary>
        /// The queue with the results
        /// </summary>
        private NotifyingConcurrentQueue<Tuple<IProcess, IThreadProcessResult[]>> m_ResultQueue;

        /// <summary>
        /// The current state of the TransferJob
        /// </summary>
        private State m_State;

        /// <summary>
        /// The DateTime when the transfer started;
        /// </summary>
        private DateTime m_StartedAt;
        
        /// <summary>
        /// The triggered PropertyChanged Event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// An event that tells the handler that an Execution Event for a file inside one or more transfers occured
        /// </summary>
        public event JobExecutionEventHandler ExecutionEvent;

        /// <summary>
        /// A list with all Transfers
        /// </summary>
        public List<ITransfer> Transfers { get; private set; }
        
        /// <summary>
        /// A list will all Transfers which are running right now
        /// </summary>
        private List<ITransfer> m_RunningTransfers;

        /// <summary>
        /// An object containing all workflow parameters related to the writing, reading and hashing of files.
        /// </summary>
        public FileIOParameters FileCopyParameters { get; private set; }

        /// <summary>
        /// The <see cref="DateTime"/>  when the IJob was created
        /// </summary>
        public DateTime CreationTime { get; private set; }

        /// <summary>
        /// The amount of bytes to process
        /// </summary>
        public long TotalBytesToProcess { get; private set; }

        /// <summary>
        /// The version of hedge this job was executed with.
        /// Upgrading hedge during a transfer to a different LicenseType could cause a crash, therefore we save it here
        /// </summary>
        private HedgeMode m_HedgeMode;

        /// <summary>
        /// How the data will be transferred
        /// </summary>
        private TransferType m_TransferType;

        /// <summary>
        /// The unique identifier for this TransferJob is also the ConnectIdentifier of the source.
        /// </summary>
        public Guid Identifier { get; private set; }

        /// <summary>
        /// The <see cref="IBusinessLogic.Entities.Nodes.SourceNode"/> of this TransferJob
        /// </summary>
        public SourceNode SourceNode { get; private set; }

        /// <summary>
        /// The lock object for locking, while switching the state
        /// </summary>
        private readonly object m_Lock = new object();

        /// <summary>
        /// Receives file and hash data while the source is indexed, and is read afterwards for
        /// hashes and scopes. It shares m_IndexingTokenSource, and Cancel disposes it once every
        /// transfer is cancelled.
        /// </summary>
        MhlController m_MhlController;
        /// <summary>
        /// Creates a TransferJob with a transfer for every destination
        /// </summary>
        /// <param name="source">The paths for the source</param>
        /// <param name="destinations">An array of <see cref="IBusinessLogic.Entities.Nodes.DestinationNode"/></param>
        /// <param name="hedgeMode">The version of Hedge when (re)starting the TransferJob</param>
        public TransferJob(SourceNode source, DestinationNode[] destinations, HedgeMode hedgeMode)
        {
            // Captured at construction; Execute reads the parameters again, so each run uses the
            // settings that are current when it starts.
            FileCopyParameters = IOLogic.GetCurrentIOParameters();

            CreationTime = DateTime.UtcNow;
            // The job's identity is the source's ConnectIdentifier, so two jobs built from the
            // same source share an Identifier.
            Identifier = source.ConnectIdentifier;

            // Create a transfer for every destination
            Transfers = new List<ITransfer>();

            // Set the state to idle
            m_State = State.IDLE;

            // Set the source
            SourceNode = source;

            // Stored here and read in ExecuteProcessQueue, where Free mode limits how many bytes
            // each destination may receive.
            m_HedgeMode = hedgeMode;

            // An empty label is only logged; construction still continues.
            if(string.IsNullOrWhiteSpace(source.DisplayLabel))
            {
                m_Logger.Error("SourceLabel is empty");
            }
            
            // index is the transfer's position in Transfers, assigned in destination order.
            int index = 0;
            // The index passed to each Transfer is its position in Transfers. An empty
            // destinations array leaves Transfers empty.
            foreach (DestinationNode destination in destinations)
            {
                if(string.IsNullOrWhiteSpace(destination.CalculatedLabel))
                {
                    m_Logger.Error("DesinationLabel is empty");
                }

                // A new list for each destination, so no two transfers share a processor list.
                List<ISidecarProcessor> sidecarProcessors = new List<ISidecarProcessor>();

                if (SourceNode.WorkFlow.CreateMHLSidecars)
                {
                    // This runs once per destination, but repeated calls change nothing after the
                    // first, because the method returns early once an extension rule contains
                    // ".mhl".
                    AddIgnoreMhlFilter();
                    sidecarProcessors.Add(new MHLSidecarProcessor());
                }

                // Pro workflows take their sidecar parameters from the workflow itself. Other
                // workflows take them from the global "Iconik" setting group.
                if (SourceNode.WorkFlow.Pro)
                {
                    // A processor is added only when the workflow has parameters and the mapping
                    // returns at least one entry.
                    if (SourceNode.WorkFlow.IconikParameters.Length > 0)
                    {
                        var iconikParameters = WorkFlowHelper.MapToIconikParameters(SourceNode.WorkFlow, null, source.CalculatedLabel, source.CreationTime, source.WorkFlow.Incrementer);

                        if (iconikParameters.Count > 0)
                        {
                            bool isValidDestination = true;
                            // With no destination patterns configured, every destination
                            // qualifies. Otherwise the patterns are joined with ';' into one
                            // pattern and matched against the path, drive letter and volume name.
                            if (SourceNode.WorkFlow.IconikSidecarDestinations != null && SourceNode.WorkFlow.IconikSidecarDestinations.Length > 0)
                            {
                                string destinationPattern = string.Join(";",SourceNode.WorkFlow.IconikSidecarDestinations);
                                isValidDestination = FileFolderHelper.MatchesSearchPattern(destination.Path, destination.Drive.DriveLetter, destination.Drive.VolumeName, destinationPattern);
                            }

                            if (isValidDestination)
                            {
                                sidecarProcessors.Add(new IconikSidecarProcessor(iconikParameters, SourceNode.WorkFlow.ClipReviewValues, SourceNode.WorkFlow.IconikSidecarExtensions));
                            }
                        }
                    }
                }
                else
                {
                    // Check Free Iconik settings
                    bool FreeIconikEnabled = SettingProvider.Instance.GetSetting("Iconik").GetValue<bool>("Enabled");
                    if (FreeIconikEnabled)
                    {
                        // The setting holds entries written back to back, such as "{A}{B}".
                        // Inserting ';' between "}{" turns this into "{A};{B}", which Split
                        // separates into "{A}" and "{B}". An empty setting yields a single empty
                        // element.
                        string[] FreeIconikSelectedElements = SettingProvider.Instance.GetSetting("Iconik").GetValue<string>("Elements").Replace("}{", "};{").Split(';');

                        var iconikParameters = WorkFlowHelper.MapToIconikParameters(SourceNode.WorkFlow, FreeIconikSelectedElements, source.CalculatedLabel, source.CreationTime, source.WorkFlow.Incrementer);
                        // Split on ';' with empty entries dropped, then trimmed, so " .mov; .mp4;"
                        // becomes ".mov" and ".mp4".
                        var iconikExtensions = SettingProvider.Instance.GetSetting("Iconik").GetValue<string>("Extensions").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(ext => ext.Trim()).ToArray();
                        var iconikDestinations = SettingProvider.Instance.GetSetting("Iconik").GetValue<string>("Destinations");

                        // An empty destinations setting lets every destination receive the
                        // processor. Otherwise the setting is used as the match pattern.
                        if (string.IsNullOrEmpty(iconikDestinations) || FileFolderHelper.MatchesSearchPattern(destination.Path, destination.Drive.DriveLetter, destination.Drive.VolumeName, iconikDestinations))
                        {
                            sidecarProcessors.Add(new IconikSidecarProcessor(iconikParameters, SourceNode.WorkFlow.ClipReviewValues, iconikExtensions));
                        }
                    }
                }

                // The three flags are passed in a fixed order: file filter, renaming, folder
                // format.
                FileCopyInformation fileCopyInformation = new FileCopyInformation(source.Drive.VolumeName, source.Drive.ExtendedInformation, destination.Drive.VolumeName, destination.Drive.ExtendedInformation, new bool[]
                    {
                        SourceNode.WorkFlow.FileFilterIsUsed,
                        SourceNode.WorkFlow.RenamingIsUsed,
                        SourceNode.WorkFlow.FolderFormatIsUsed
                    }, source.WorkFlow.Name, ReviewHelper.ReviewCollectionToDictionary(source.WorkFlow.SourceReview), source.WorkFlow.CheckpointEnabled, source.WorkFlow.CheckpointMode);

                // isDemo is true under a Free license or when the MHL setting is Disabled. The
                // same value goes to both the execution log and the Transfer.
                bool isDemo = SettingProvider.Instance.LicenseType == LicenseType.Free || SettingProvider.Instance.GetSetting("MHL").GetValue<MHLType>() == MHLType.Disabled;

                ExecutionLogging.Interfaces.IExecutionLog executionLog = new ExecutionLogging.ExecutionLog(SettingProvider.Instance.LicenseState, SettingProvider.Instance.HedgeMode, SourceNode, destination, isDemo);

                // The root folder is derived from the destination path together with the source
                // node, so each destination gets its own root.
                string destinationRootPath = IOLogic.GetDestinationRootFolder(destination.Path, this.SourceNode);

                Transfers.Add(new Transfer(this, index, source, destination, destinationRootPath, fileCopyInformation, executionLog, sidecarProcessors, isDemo));
                index++;
            }

            // Initialize the queue
            m_ProcessQueue = new Queue<IProcess>();

            // Create the IndexingTokenSource
            m_IndexingTokenSource = new CancellationTokenSource();

            this.m_MhlController = new MhlController(m_IndexingTokenSource, source.CommonPath, SettingProvider.Instance.HedgeXsdFolder);                        
            
            m_MhlController.ProgressChanged += MhlController_ProgressChanged;
        }

        /// <summary>
        /// Add an ignore filter for FilterRuleExtension
        /// </summary>
        private void AddIgnoreMhlFilter()
        {
            // Two cases. With no extension rule, a new NotEquals rule for ".mhl" is appended. With
            // extension rules but none listing ".mhl" (case-insensitive), ".mhl" is appended to
            // the first extension rule found.
            if (!SourceNode.WorkFlow.FilterRules.Any(fr => fr is FilterRuleExtension))
            {
                // Enumerable.Repeat with count 1 appends one rule and builds a new array. The
                // array is assigned back to the workflow, so everything sharing
                // SourceNode.WorkFlow sees the filter.
                SourceNode.WorkFlow.FilterRules = SourceNode.WorkFlow.FilterRules.Concat(Enumerable.Repeat(new FilterRuleExtension
                {
                    ComparisonType = FilterRuleComparisonType.NotEquals,
                    Extensions = new[] { ".mhl" }
                }, 1)).ToArray();
            }
            else if (!SourceNode.WorkFlow.FilterRules.Any(fr => fr is FilterRuleExtension && ((FilterRuleExtension)fr).Extensions.Any(ext => ext.Equals(".mhl", StringComparison.InvariantCultureIgnoreCase))))
            {
                ((FilterRuleExtension)SourceNode.WorkFlow.FilterRules.First(fr => fr is FilterRuleExtension)).Extensions =
                    ((FilterRuleExtension)SourceNode.WorkFlow.FilterRules.First(fr => fr is FilterRuleExtension)).Extensions.Concat(new[] { ".mhl" }).ToArray();
            }
        }

        /// <summary>
        /// Method to run a TransferJob
        /// </summary>
        public bool Start()
        {
            // The same lock guards the state check in Execute, so Start and Execute cannot both
            // act on one state change.
            lock (m_Lock)
            {
                // Only IDLE or FINISHED can be started. A call during STARTED, INDEXING or
                // TRANSFERRING returns false and changes nothing.
                if (this.m_State.In(new[] { State.IDLE, State.FINISHED }))
                {
                    this.m_State = State.STARTED;

                    QueuingType queueing = SettingProvider.Instance.GetSetting("Queuing").GetValue<QueuingType>();

                    // With AlwaysQueue, statuses stay None. Execute then moves none of them to
                    // Indexing, so those transfers are left out of the run.
                    if (queueing != QueuingType.AlwaysQueue)
                    {
                        // Only transfers with status None are promoted; transfers already in any
                        // other status keep it.
                        Transfers.Where(stj => stj.Status == JobStatus.None).ToList().ForEach(stj => stj.Status = JobStatus.Transferring);
                    }

                    return true;
                }

                return false;
            }
        }

        /// <inherit/>
        public void Cancel(int index)
        {
            // Job-wide teardown (stopping indexing, detaching from and disposing the MHL
            // controller) runs only when every transfer reports Canceled. An empty Transfers list
            // also passes this check.
            if (Transfers.All(transfer => transfer.Status == JobStatus.Canceled))
            {
                this.m_IndexingTokenSource?.Cancel();
                this.m_MhlController.ProgressChanged -= MhlController_ProgressChanged;
                this.m_MhlController.Dispose();
            }

            if (m_RunningTransfers != null)
            {
                // The manager numbers transfers by their position in m_RunningTransfers, not in
                // Transfers. For example, with Transfers [A,B,C] and running [A,C], Cancel(2)
                // becomes manager index 1. A transfer that is not running gets -1 and is skipped.
                var runningTransferIndex = m_RunningTransfers.IndexOf(Transfers[index]);
                if (runningTransferIndex >= 0)
                {
                    // Null-conditional, because no manager exists until the first run reaches
                    // ExecuteProcessQueue.
                    this.m_TransferManager?.Cancel(runningTransferIndex);
                }
            }

        }

        /// <summary>
        /// Method being called by the ThreadPool to run a Job
        /// </summary>
        public async void Execute(object stateInfo)
        {
            // As async void, this cannot be awaited by its caller: control returns at the first
            // await, while indexing continues.
            bool success = false;
            lock (m_Lock)
            {
                // Only a job in STARTED moves to INDEXING, so a second concurrent call for the
                // same start is logged and ignored.
                if (this.m_State == State.STARTED)
                {
                    this.m_State = State.INDEXING;
                    success = true;
                }
                else
                {
                    m_Logger.Debug("Transfer from '" + SourceNode.CalculatedLabel + "' is already started");
                }
            }

            if (success)
            {
                // Local time, used only to report the run's duration, indexing included.
                m_StartedAt = DateTime.Now;

                // Only set the transfers which are not marked as "Queued" or "Waiting"
                Transfers.Where(stj => stj.Status == JobStatus.Transferring).ToList().ForEach(stj => stj.Status = JobStatus.Indexing);

                // Parameters are refreshed for each run. The queue that follows is rebuilt only
                // when empty, so a queue left from an earlier run is reused without indexing
                // again.
                FileCopyParameters = IOLogic.GetCurrentIOParameters();

                // Fill the queue if it's not already done
                if (m_ProcessQueue.Count == 0)
                    await FillQueueAndCalculateSizeToCopy();

                // FINISHED at this point means the indexing was cancelled, because
                // FillQueueAndCalculateSizeToCopy sets it in that case.
                if (this.m_State != State.FINISHED)
                {
                    #region Free Space Check
                    // Transfers cancelled with an error description that still have items in
                    // ProcessList are reported as out of space. Transfers cancelled as already
                    // transferred have an empty ProcessList and get no alert.
                    if (Transfers.Any(stj => stj.Status == JobStatus.Canceled && !string.IsNullOrWhiteSpace(stj.GetErrorDescription())))
                    {
                        foreach (Transfer transfer in Transfers.Where(stj => stj.Status == JobStatus.Canceled && stj.ProcessList.Count > 0))
                        {
                            // The foreach variable is new for each iteration, so each alert's
                            // button opens its own transfer's drive.
                            Action buttonAction = () => { FileFolderHelper.ShowFileOrFolderInExplorer(transfer.DestinationNode.Drive.DriveLetter); };
                            LANRINIAAlertProvider.Instance.ShowAlert(this, "Failed to start transfer.", string.Format("{0} ({1}) is almost full. Clear some space to continue.", transfer.DestinationNode.Drive.VolumeName, transfer.DestinationNode.Drive.DriveLetter), new Tuple<string, bool, System.Action>("Show in Explorer", false, buttonAction), new Tuple<string, bool, System.Action>("Ok", true, null));
                        }
                    }
                    #endregion Free Space Check

                    // The run continues unless every transfer was cancelled with an error
                    // description.
                    if (!Transfers.All(stj => stj.Status == JobStatus.Canceled && !string.IsNullOrWhiteSpace(stj.GetErrorDescription())))
                    {
                        // A queue holding only the folder entry for the first source path means
                        // indexing found nothing else to copy.
                        if (m_ProcessQueue.Count == 1 && m_ProcessQueue.Peek() is ProcessFolder && (m_ProcessQueue.Peek() as ProcessFolder).DirectoryInformation.Path == SourceNode.Paths[0])
                        {
                            // All transfers are cancelled at once, and the alert's Ok action
                            // cancels them again.
                            Transfers.ForEach(stj => stj.Cancel());
                            LANRINIAAlertProvider.Instance.ShowAlert(this, "Failed to start transfer.", string.Format("The source '{0}' seems to be empty.", SourceNode.DisplayLabel), new Tuple<string, bool, System.Action>("Ok", true, () => { Transfers.ForEach(stj => stj.Cancel()); }));
                        }
                        else
                        {
                            m_Logger.Info(string.Format("Executing Transfer from '{0}' with {1} items to {2} destinations.", SourceNode.CalculatedLabel, m_ProcessQueue.Count, Transfers.Count));

                            // Set outside the lock; Start cannot interfere here because it accepts
                            // only IDLE or FINISHED.
                            this.m_State = State.TRANSFERRING;

                            this.m_RunningTransfers = new List<ITransfer>();

                            // Only transfers still in Indexing take part. Their order here fixes
                            // the indexes used by the manager and by the result handlers.
                            Transfers.Where(stj => stj.Status == JobStatus.Indexing).ToList().ForEach(stj =>
                            {
                                // We need to set StartedAt before any calculation for a correct progressbar
                                stj.StartProcessing();

                                this.m_RunningTransfers.Add(stj);
                            });

                            // Execute the queue
                            m_TransferTokenSource = new CancellationTokenSource();

                            // Uses the token source created just before, so each run gets a new
                            // one that its own manager receives.
                            ExecuteProcessQueue();

                            // The duration is measured from m_StartedAt, so indexing time is
                            // included.
                            m_Logger.Info(string.Format("Finished executing Transfer from '{0}' to {1} destinations in {2} (total size was {3})", SourceNode.CalculatedLabel, Transfers.Count, Utilities.Formatting.DurationFormatting.ToFormattedString(DateTime.Now - m_StartedAt), ByteFormatting.FormatAsExplorerFileSize(TotalBytesToProcess)));
                        }
                    }
                }
            }
        }

        private void ExecuteProcessQueue()
        {
            // Checkpoint off selects CopyAllFilesCreateMissingDestinationFolders, which is the
            // fast-lane path. AlwaysRecopyAllFiles selects DestinationsVerifySameTime. Otherwise,
            // more than one running transfer or any network destination selects ExceptNetwork, and
            // a single local destination selects SourceDestinationVerifySameTime. For example, two
            // local drives with checkpoint on in another mode give ExceptNetwork.
            this.m_TransferType = SourceNode.WorkFlow.CheckpointEnabled
                ? (SourceNode.WorkFlow.CheckpointMode == CheckpointMode.AlwaysRecopyAllFiles
                    ? TransferType.CopyAllFilesVerifyAllFilesDestinationsVerifySameTime
                    : (m_RunningTransfers.Count > 1 || m_RunningTransfers.Any(transfer => transfer.DestinationNode.Drive.StorageType == System.IO.DriveType.Network) ? TransferType.CopyAllFilesVerifyAllFilesDestinationsVerifySameTimeExceptNetwork : TransferType.CopyAllFilesVerifyAllFilesSourceDestinationVerifySameTime))
                : TransferType.CopyAllFilesCreateMissingDestinationFolders;

            var transferInformationList = new List<DestinationTransferInformation>();

            int transferIndex = 0;

            foreach (Transfer transfer in m_RunningTransfers)
            {
                // -1 is passed in every mode except Free.
                long bytesRemaining = -1;

                if (m_HedgeMode == HedgeMode.Free)
                {
                    // 1 GB BYTES - BYTES 
                    bytesRemaining = Math.Max(1073741824 - transfer.TotalBytesToSkip, 0);
                }

                transfer.TransferType = m_TransferType;

                // transferIndex++ numbers the entries 0 to n-1, matching positions in
                // m_RunningTransfers. The result arrays and fatal-exception indexes depend on this
                // match.
                transferInformationList.Add(new DestinationTransferInformation(transfer.ProcessList, transfer.TotalBytesToProcess, bytesRemaining, transfer.WriteProgress, transfer.VerificationProgress, transferIndex++, transfer.SourceNode.WorkFlow.SortIntoFoldersIsUsed));
            }

            // The source queue from indexing is handed to the manager as the list of items to
            // read.
            var sourceTransferInformation = new SourceReadInformation(m_ProcessQueue, TotalBytesToProcess, SourceNode.Drive.WriteProtected, null);

            // A new result queue for each run, passed by ref to the manager, which enqueues
            // results; the handlers below dequeue them.
            this.m_ResultQueue = new NotifyingConcurrentQueue<Tuple<IProcess, IThreadProcessResult[]>>();

            if (m_TransferType == TransferType.CopyAllFilesCreateMissingDestinationFolders)
            {
                m_TransferManager = new FastLaneManager(sourceTransferInformation, transferInformationList, m_TransferTokenSource, FileCopyParameters, ref m_ResultQueue);
                m_TransferManager.FatalExceptionOnProcessor += FatalExceptionOnFastLaneProcessor;
                m_ResultQueue.ItemEnqueued += FastLaneManager_ResultQueue_ItemEnqueued;
            }
            else
            {
                // Only the multitrack path sets a verification speed, sized to each transfer's
                // byte total.
                m_RunningTransfers.ForEach(transfer => transfer.VerificationSpeed = new Speed(transfer.TotalBytesToProcess));
                m_TransferManager = new MultiTrackManager(sourceTransferInformation, transferInformationList, m_TransferTokenSource, FileCopyParameters, ref m_ResultQueue, m_TransferType, SourceNode.WorkFlow.LegacyChecksums);
                m_TransferManager.FatalExceptionOnProcessor += FatalExceptionOnFastLaneProcessor;
                m_ResultQueue.ItemEnqueued += MultiTrackManager_ResultQueue_ItemEnqueued;
            }
            m_TransferManager.Execute();

            // Set once the manager's Execute returns, however the individual transfers ended.
            this.m_State = State.FINISHED;

            Parallel.ForEach(m_RunningTransfers, transfer => transfer.Finish(null));

            // A transfer set to Transferring during the run starts another round. Start moves
            // FINISHED to STARTED and Execute runs again, unawaited. The queue is only rebuilt if
            // it is empty.
            if (Transfers.Any(transfer => transfer.Status == JobStatus.Transferring))
            {
                Start();
                Execute(null);
            }
        }

        /// <summary>
        /// index is a position in m_RunningTransfers. The failure is stored as a result with the
        /// flag true, that transfer is finished, and listeners are notified.
        /// </summary>
        void FatalExceptionOnFastLaneProcessor(object sender, int index, IProcessFailure failure)
        {
            m_RunningTransfers[index].AddProcessResult(failure, true);
            m_RunningTransfers[index].Finish(null);

            InvokeExecutionEvent();
        }

        /// <summary>
        /// Each dequeued item yields one result per running transfer, where null means nothing for
        /// that destination. A transfer finishes once its result count equals its ProcessList
        /// count; with 10 items, the 10th result finishes it.
        /// </summary>
        void MultiTrackManager_ResultQueue_ItemEnqueued(object sender)
        {
            bool transferFinished = false;

            if (m_ResultQueue.TryDequeue(out Tuple<IProcess, IThreadProcessResult[]> result))
            {
                // The count of legacy checksums is passed along with the transfer type to turn the
                // raw thread results into per-destination results.
                IProcessResult[] results = IOLogic.ProcessMultiTrackIThreadProcessResults(result, m_TransferType, SourceNode.WorkFlow.LegacyChecksums.Count);
                for (int i = 0; i < m_RunningTransfers.Count; i++)
                {
                    var processResult = results[i];
                    if (processResult != null)
                    {
                        m_RunningTransfers[i].AddProcessResult(processResult);
                        if (m_RunningTransfers[i].ProcessList.Count == m_RunningTransfers[i].ProcessResultsCount)
                        {
                            m_RunningTransfers[i].Finish(null);
                            transferFinished = true;
                        }
                    }
                }
            }

            if (transferFinished)
            {
                // The check runs over all Transfers, not only the running ones. A cancelled
                // transfer with an empty ProcessList counts as complete because 0 equals 0.
                if (Transfers.All(transfer => transfer.ProcessList.Count == transfer.ProcessResultsCount))
                {
                    this.m_State = State.FINISHED;
                }

                // Listeners are notified only when at least one transfer finished on this item,
                // not for every result.
                InvokeExecutionEvent();
            }
        }

        /// <summary>
        /// Follows the same per-destination dispatch and finish rules as the multitrack handler,
        /// but converts results with the fast-lane routine, which needs no transfer type.
        /// </summary>
        void FastLaneManager_ResultQueue_ItemEnqueued(object sender)
        {
            bool transferFinished = false;

            if (m_ResultQueue.TryDequeue(out Tuple<IProcess, IThreadProcessResult[]> result))
            {
                IProcessResult[] results = IOLogic.ProcessFastLaneIThreadProcessResults(result);
                for (int i = 0; i < m_RunningTransfers.Count; i++)
                {
                    var processResult = results[i];
                    if (processResult != null)
                    {
                        m_RunningTransfers[i].AddProcessResult(processResult);
                        if (m_RunningTransfers[i].ProcessList.Count == m_RunningTransfers[i].ProcessResultsCount)
                        {
                            m_RunningTransfers[i].Finish(null);
                            transferFinished = true;
                        }
                    }
                }
            }

            if (transferFinished)
            {
                if (Transfers.All(transfer => transfer.ProcessList.Count == transfer.ProcessResultsCount))
                {
                    this.m_State = State.FINISHED;
                }

                InvokeExecutionEvent();
            }
        }

        private async Task FillQueueAndCalculateSizeToCopy()
        {
            ProcessListWithSize indexResult = null;

            try
            {
                // Paths.Length above 1 adds the item count to the log text; a single path logs
                // only the common path.
                m_Logger.Info("Started indexing of " + (SourceNode.Paths.Length > 1 ? String.Format("{0} items in ", SourceNode.Paths.Length) : "") + SourceNode.CommonPath);

                // Building the queue
                indexResult = await Task.Run(() =>
                {
                    // The walk runs on a pool thread and feeds m_MhlController while it goes.
                    // Cancelling m_IndexingTokenSource stops it.
                    return IOLogic.BuildFileAndFolderQueue(SourceNode, m_IndexingTokenSource.Token, m_MhlController);
                });

                // it's OK to do this concurrently, but only after everything else above finished
                if (!m_IndexingTokenSource.IsCancellationRequested)
                {
                    // Runs only after indexing finished without cancellation, so the MHL data is
                    // complete before FileHashes is read below.
                    m_MhlController.FinalizeMhlProcessing();
                }
            }
            catch (Exception ex)
            {
                // indexResult stays null here, so no byte total is set and the queue keeps its
                // previous contents.
                m_Logger.Debug("Exception during indexing of " + (SourceNode.Paths.Length > 1 ? String.Format("{0} items in ", SourceNode.Paths.Length) : "") + SourceNode.CommonPath);
                // Every transfer is finished with the inner exception, or with the thrown one when
                // it has none.
                Transfers.ForEach(stj => stj.Finish(ex.InnerException ?? ex));
            }

            // The user hit cancel while indexing
            if (m_IndexingTokenSource.IsCancellationRequested)
            {
                // Execute checks this state right after the await and stops there.
                this.m_State = State.FINISHED;
            }
            else if (indexResult != null)
            { 
                // This source-wide total is what Execute logs and what the manager receives.
                this.TotalBytesToProcess = indexResult.TotalSizeToProcess;

                // With checkpoints on, hashes already recorded in MHL files are added to the
                // process list, in the configured hash type.
                if (this.SourceNode.WorkFlow.CheckpointEnabled && m_MhlController.FileHashes.Count > 0)
                {
                    IOLogic.EnhanceProcessListWithExistingHashTypes(m_MhlController.FileHashes, indexResult.ProcessList, FileCopyParameters.HashType);
                }

                // Index the destinations
                IndexDestinations(indexResult.ProcessList);

                // Remove all processes which are already fully processed
                if (Transfers.Any(stj => stj.ProcessList.Count != indexResult.ProcessList.Count))
                {
                    // A transfer with an empty ProcessList has nothing left to copy, so it is
                    // shown at 100% and cancelled with a reason.
                    Transfers.Where(stj => stj.ProcessList.Count == 0).ToList().ForEach(stj =>
                    {
                        stj.CopyProgress = 100;
                        stj.ValidationProgress = 100;
                        stj.Cancel("already transferred");
                    });

                    // Keeps only files and folders whose ProcessCount is above zero, and then
                    // sorts them again.
                    indexResult.ProcessList = indexResult.ProcessList.Where(process => (process is ProcessFile && (process as ProcessFile).ProcessCount > 0) || (process is ProcessFolder && (process as ProcessFolder).ProcessCount > 0)).ToList();

                    indexResult.ProcessList.Sort(IOLogic.CompareProcesses);
                }

                #region Disk Space Check

                // Transfers that need more bytes than their drive has available are cancelled;
                // those already cancelled are left alone. Execute's free-space alert reports them.
                Transfers.Where(stj => stj.TotalBytesToProcess > stj.DestinationNode.Drive.BytesAvailable && stj.Status != JobStatus.Canceled).ToList().ForEach(stj => stj.Cancel("does not fit"));

                #endregion

                // Set only when indexing succeeded without cancellation; otherwise the existing
                // queue stays.
                m_ProcessQueue = new Queue<IProcess>(indexResult.ProcessList);
            }
        }

        private void MhlController_ProgressChanged(object Sender, int TotalManifests, string Manifest, int FileCount, string Error, bool Finished)
        {
        }

        /// <summary>
        /// Indexes the destinations of all transfers
        /// </summary>
        /// <param name="processList">The indexed processes of the source</param>
        private void IndexDestinations(List<IProcess> processList)
        {
            // All destinations are indexed in parallel over the same processList. The flag is true
            // when the rename pattern lacks the original file name.
            Parallel.ForEach(Transfers, transfer =>
            {
                transfer.IndexDestination(processList, !SourceNode.WorkFlow.OriginalFileNameInRenamePattern);
            });
        }

        /// <summary>
        /// Invokes the ExecutionEvent
        /// </summary>
        private void InvokeExecutionEvent()
        {
            // Raises nothing when there are no subscribers; the args carry no data.
            ExecutionEvent?.Invoke(this, new JobExecutionEventArgs());
        }

        public HashSet<string> GetAscMhlScopesOnSource()
        {
            // When the controller has no scopes, a new empty set is returned on each call.
            return this.m_MhlController.Scopes ?? new HashSet<string>();
        }
    }
}
