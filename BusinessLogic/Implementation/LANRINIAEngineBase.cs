using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using BrateNix;
using Connect;
using IBusinessLogic.Engine;
using IBusinessLogic.Entities.Job;
using IBusinessLogic.Entities.Job.JobEventArgs;
using IBusinessLogic.Entities.Nodes;
using IBusinessLogic.Entities.Plan;
using IBusinessLogic.Entities.Process;
using IBusinessLogic.Entities.Review;
using IBusinessLogic.Entities.TransferStartFailureInformation;
using IBusinessLogic.Entities.WorkFlow;
using IBusinessLogic.Exceptions;
using log4net;
using Resources.Types;
using Utilities.Collection;
using Utilities.ExtendedClasses;
using Utilities.FileSystem;
using Utilities.Guids;

namespace BusinessLogic.Implementation
{
    /// <summary>
    /// The engine without its drive detection: the node lists, drops, the pairs of sources and
    /// destinations still to transfer, and the jobs of the plans, which it starts on the thread
    /// pool, follows to their end and reports to Connect. A pair (source, destination) is
    /// transferred once; its id is <see cref="GuidHelper.CombineGuids"/> of the two node ids.
    /// </summary>
    internal abstract class LANRINIAEngineBase : ISFIEngine
    {
        protected static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Constants

        /// <summary>
        /// Separates the disks kept in the setting HideDisks.
        /// </summary>
        private const char HIDDEN_DISKS_SEPARATOR = '|';

        /// <summary>
        /// How long CancelAllJobs waits for the cancelled jobs to end.
        /// </summary>
        private static readonly TimeSpan CANCEL_ALL_JOBS_TIMEOUT = TimeSpan.FromMinutes(1);

        #endregion

        #region Variables

        /// <summary>
        /// The drives connected now: those the detection found and those of dropped paths.
        /// </summary>
        protected List<Drive> m_ConnectedPhysicalDrives;

        /// <summary>
        /// Paths asked for as source or destination before their drive was there; the drive takes
        /// them when it comes.
        /// </summary>
        protected List<string> m_AutoMappedSourcePaths = new List<string>();

        protected List<string> m_AutoMappedDestinationPaths = new List<string>();

        /// <summary>
        /// The plans whose jobs this engine runs; locked while read or changed.
        /// </summary>
        protected readonly List<IPlan> m_ActivePlans = new List<IPlan>();

        private readonly object m_JobLock = new object();

        private readonly object m_StateLock = new object();

        /// <summary>
        /// The pairs already handed to a plan.
        /// </summary>
        private readonly HashSet<Guid> m_TransferredPairs = new HashSet<Guid>();

        /// <summary>
        /// The transfer groups and repair jobs started, or taken out of the queue to be cancelled.
        /// </summary>
        private readonly HashSet<object> m_StartedJobs = new HashSet<object>();

        /// <summary>
        /// The transfers whose end has been handled.
        /// </summary>
        private readonly HashSet<ITransfer> m_EndedTransfers = new HashSet<ITransfer>();

        private bool m_DrivesLoaded;

        private bool m_TransferPossible;

        private int m_NewTransfersCount;

        private int m_FirstNewTransferIndex;

        private int m_FirstActiveTransferIndex;

        private EngineState m_EngineState;

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        public event UserAlertEventHandler UserAlertEvent;

        #endregion

        #region Constructors

        protected LANRINIAEngineBase()
        {
            Creation = DateTime.Now;
            m_ConnectedPhysicalDrives = new List<Drive>();
            Unused = new AsyncObservableCollection<Node>();
            Sources = new AsyncObservableCollection<Node>();
            Destinations = new AsyncObservableCollection<Node>();
            TransferReviews = new AsyncObservableCollection<Node>();
            ClipReviews = new AsyncObservableCollection<Node>();
            Transfers = new AsyncObservableCollection<ITransfer>();
            Transfers.CollectionChanged += (sender, e) => NotifyPropertyChanged(nameof(TransfersInInstanceCount));
        }

        #endregion

        #region Properties

        public DateTime Creation { get; }

        public AsyncObservableCollection<Node> Unused { get; }

        public AsyncObservableCollection<Node> Sources { get; }

        public AsyncObservableCollection<Node> Destinations { get; }

        /// <summary>
        /// Sources whose source review still needs input; they stay in Sources too.
        /// </summary>
        public AsyncObservableCollection<Node> TransferReviews { get; }

        /// <summary>
        /// Sources whose clip review has not been done; they stay in Sources too.
        /// </summary>
        public AsyncObservableCollection<Node> ClipReviews { get; }

        public AsyncObservableCollection<ITransfer> Transfers { get; }

        public int TransfersInInstanceCount => Transfers.Count;

        public bool DrivesLoaded
        {
            get => m_DrivesLoaded;
            protected set => SetValue(ref m_DrivesLoaded, value);
        }

        public bool TransferPossible
        {
            get => m_TransferPossible;
            private set => SetValue(ref m_TransferPossible, value);
        }

        /// <summary>
        /// The pairs of a source and a destination not transferred yet.
        /// </summary>
        public int NewTransfersCount
        {
            get => m_NewTransfersCount;
            private set => SetValue(ref m_NewTransfersCount, value);
        }

        public int FirstNewTransferIndex
        {
            get => m_FirstNewTransferIndex;
            protected set => SetValue(ref m_FirstNewTransferIndex, value);
        }

        /// <summary>
        /// The index in Transfers of the first transfer that has not ended, Transfers.Count when
        /// all have.
        /// </summary>
        public int FirstActiveTransferIndex
        {
            get => m_FirstActiveTransferIndex;
            private set => SetValue(ref m_FirstActiveTransferIndex, value);
        }

        public EngineState EngineState
        {
            get => m_EngineState;
            private set => SetValue(ref m_EngineState, value);
        }

        public bool HasNewDrives
        {
            get
            {
                lock (m_ConnectedPhysicalDrives)
                {
                    return m_ConnectedPhysicalDrives.Any(drive => drive.IsNewDrive);
                }
            }
        }

        #endregion

        #region Abstract

        public abstract void LoadDrives(bool clearDrives);

        public abstract void Transfer(List<Guid> startList = null);

        protected abstract void CreateAndAddRepairJob(IVerificationJob verificationJob, IProcessResult verificationResult);

        protected abstract void EjectSource(Drive drive);

        #endregion

        #region Drops

        /// <summary>
        /// Moves the dropped node into the list, or makes a node of the dropped paths there. A
        /// source gets a copy of the selected preset's workflow, then the label when one is given.
        /// </summary>
        /// <exception cref="InvalidNodeException">The drop is refused; Reason tells why.</exception>
        /// <exception cref="ArgumentException">The list is not one of the engine's.</exception>
        public Node HandleDroppedNode(AsyncObservableCollection<Node> nodeList, Node droppedNode, string[] stringlist, string label = null)
        {
            NodeLocation location = LocationOf(nodeList);
            Node node = droppedNode;

            if (node != null)
            {
                CheckDroppedNode(location, node);
                RemoveFromLists(node);
                node.Location = location;
            }
            else
            {
                Drive drive = CheckDroppedPaths(location, stringlist, true);
                node = new Node(drive, location, stringlist);
                node.PropertyChanged += Node_PropertyChanged;
                node.Disposed += Node_Disposed;
            }

            if (location == NodeLocation.SOURCES)
            {
                GiveWorkFlow(node);
            }

            if (label != null)
            {
                node.CustomLabel = label;
            }

            nodeList.Add(node);
            m_Logger.Debug($"Dropped {node.DisplayLabel} in {location}");
            SetTransferPossibleAndNewTransfersCount();
            return node;
        }

        /// <summary>
        /// Whether HandleDroppedNode would take the drop; never throws.
        /// </summary>
        public bool IsDropAllowed(AsyncObservableCollection<Node> nodeList, Node draggedNode, string[] stringlist)
        {
            try
            {
                NodeLocation location = LocationOf(nodeList);
                if (draggedNode != null)
                {
                    CheckDroppedNode(location, draggedNode);
                    return !nodeList.Contains(draggedNode);
                }

                CheckDroppedPaths(location, stringlist, false);
                return true;
            }
            catch (Exception ex)
            {
                m_Logger.Debug($"Drop refused: {(ex as InvalidNodeException)?.Reason.ToString() ?? ex.Message}");
                return false;
            }
        }

        private NodeLocation LocationOf(AsyncObservableCollection<Node> nodeList)
        {
            if (ReferenceEquals(nodeList, Sources))
                return NodeLocation.SOURCES;
            if (ReferenceEquals(nodeList, Destinations))
                return NodeLocation.DESTINATIONS;
            if (ReferenceEquals(nodeList, Unused))
                return NodeLocation.UNUSED;

            throw new ArgumentException("The list is not one of the engine's node lists.", nameof(nodeList));
        }

        /// <summary>
        /// A node may always go back to Unused. As source or destination its selection must still
        /// be there; a destination must be a disk or folders on a drive that can be written.
        /// </summary>
        private static void CheckDroppedNode(NodeLocation location, Node node)
        {
            if (location == NodeLocation.UNUSED)
                return;

            if (node.Paths != null && !node.Paths.All(FileFolderHelper.FileOrFolderExists))
                throw new InvalidNodeException(InvalidReasonType.PATH_DOES_NOT_EXIST, node.DisplayLabel);

            if (location == NodeLocation.DESTINATIONS)
            {
                if (node.NodeType.In(NodeType.FILE, NodeType.FILECOLLECTION, NodeType.MIXEDCOLLECTION))
                    throw new InvalidNodeException(InvalidReasonType.FILE_AS_DESTINATION, node.DisplayLabel);

                if (node.Drive.WriteProtected)
                    throw new InvalidNodeException(InvalidReasonType.DRIVE_IS_WRITE_PROTECTED, node.Drive.VolumeName);
            }
        }

        /// <summary>
        /// Every path must exist and lie on one drive; a destination holds no file and its drive
        /// can be written. A path whose drive is not there is kept for that drive when remember is
        /// set. Gives the drive of the paths, found among the connected drives, or made for their
        /// root (and connected when remember is set).
        /// </summary>
        private Drive CheckDroppedPaths(NodeLocation location, string[] paths, bool remember)
        {
            if (paths == null || paths.Length == 0)
                throw new InvalidNodeException(InvalidReasonType.UNKNOWN, null);

            Drive drive = null;
            foreach (string path in paths)
            {
                string root = RootOf(path);
                if (!FileFolderHelper.FileOrFolderExists(path))
                {
                    if (root != null && Directory.Exists(root))
                        throw new InvalidNodeException(InvalidReasonType.PATH_DOES_NOT_EXIST, path);

                    if (remember && location == NodeLocation.SOURCES)
                        m_AutoMappedSourcePaths.Add(path);
                    else if (remember && location == NodeLocation.DESTINATIONS)
                        m_AutoMappedDestinationPaths.Add(path);

                    throw new InvalidNodeException(InvalidReasonType.DRIVE_DOES_NOT_EXIST, root ?? path);
                }

                Drive pathDrive = DriveOf(root, remember);
                if (drive != null && !string.Equals(drive.DriveLetter, pathDrive.DriveLetter, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidNodeException(InvalidReasonType.PATHS_ON_DIFFERENT_DRIVES, pathDrive.VolumeName);

                drive = pathDrive;
            }

            if (location == NodeLocation.DESTINATIONS)
            {
                string file = paths.FirstOrDefault(FileFolderHelper.IsFile);
                if (file != null)
                    throw new InvalidNodeException(InvalidReasonType.FILE_AS_DESTINATION, Path.GetFileName(file));

                if (drive.WriteProtected)
                    throw new InvalidNodeException(InvalidReasonType.DRIVE_IS_WRITE_PROTECTED, drive.VolumeName);
            }

            return drive;
        }

        /// <summary>
        /// The root of the drive the path lies on: the mount point that holds it where mounts are
        /// listed, else its path root ("E:\", "\\server\share"); null when the path has no root.
        /// </summary>
        private static string RootOf(string path)
        {
            try
            {
                string root = Drive.MountPointOf(path) ?? Path.GetPathRoot(path);
                return string.IsNullOrEmpty(root) ? null : root;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// The connected drive with this root; a root that is not among them (a share, a mounted
        /// folder) gets a drive of its own, connected when connect is set.
        /// </summary>
        private Drive DriveOf(string root, bool connect)
        {
            string driveLetter = root.TrimEnd('\\', '/');
            if (driveLetter.Length == 0)
                driveLetter = Path.DirectorySeparatorChar.ToString();

            lock (m_ConnectedPhysicalDrives)
            {
                Drive drive = m_ConnectedPhysicalDrives.FirstOrDefault(connected => string.Equals(connected.DriveLetter, driveLetter, StringComparison.OrdinalIgnoreCase));
                if (drive == null)
                {
                    drive = new Drive(root, false);
                    if (connect)
                        m_ConnectedPhysicalDrives.Add(drive);
                }
                return drive;
            }
        }

        /// <summary>
        /// A new source takes a copy of the selected preset's workflow.
        /// </summary>
        private static void GiveWorkFlow(Node node)
        {
            if (node.WorkFlow == null)
                node.WorkFlow = WorkFlowProvider.Instance.SelectedPreset?.DeepCopy() ?? new WorkFlowCopy();
        }

        private void RemoveFromLists(Node node)
        {
            foreach (AsyncObservableCollection<Node> nodeList in new[] { Unused, Sources, Destinations, TransferReviews, ClipReviews })
                nodeList.Remove(node);
        }

        protected void Node_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SetTransferPossibleAndNewTransfersCount();
        }

        /// <summary>
        /// A disposed node leaves every list.
        /// </summary>
        protected void Node_Disposed(object sender, EventArgs e)
        {
            if (sender is Node node)
            {
                node.PropertyChanged -= Node_PropertyChanged;
                node.Disposed -= Node_Disposed;
                RemoveFromLists(node);
                SetTransferPossibleAndNewTransfersCount();
            }
        }

        protected void OnUserAlertEvent(string title, string description, Tuple<string, bool, Action>[] buttons, Tuple<bool, Action> alertOptOut)
        {
            UserAlertEvent?.Invoke(this, title, description, buttons, alertOptOut);
        }

        #endregion

        #region Nodes

        /// <summary>
        /// type null resets Sources and Destinations, "Sources" or "Destinations" (any case) that
        /// list. A reset node goes back to Unused as its whole disk unless Unused already shows that
        /// disk or it is no longer connected.
        /// </summary>
        public void ResetNodes(string type = null)
        {
            var nodes = new List<Node>();
            if (type == null || type.Equals("Sources", StringComparison.OrdinalIgnoreCase))
                nodes.AddRange(Sources);
            if (type == null || type.Equals("Destinations", StringComparison.OrdinalIgnoreCase))
                nodes.AddRange(Destinations);

            foreach (Node node in nodes)
            {
                RemoveFromLists(node);
                node.Reset();

                bool connected;
                lock (m_ConnectedPhysicalDrives)
                {
                    connected = m_ConnectedPhysicalDrives.Contains(node.Drive);
                }

                if (connected && !Unused.Any(unused => unused.Drive == node.Drive))
                    Unused.Add(node);
                else
                    node.Dispose();
            }

            SetTransferPossibleAndNewTransfersCount();
        }

        /// <summary>
        /// The disk is kept by its letter (or mount root) in the setting HideDisks, and its nodes
        /// are disposed.
        /// </summary>
        public void HideDisk(Drive drive)
        {
            if (drive == null)
                return;

            List<string> hiddenDisks = HiddenDisks();
            if (!hiddenDisks.Contains(drive.DriveLetter, StringComparer.OrdinalIgnoreCase))
            {
                hiddenDisks.Add(drive.DriveLetter);
                SettingProvider.Instance.GetSetting("HideDisks").SetValue(string.Join(HIDDEN_DISKS_SEPARATOR.ToString(), hiddenDisks));
            }

            new[] { Unused, Sources, Destinations }.SelectMany(nodeList => nodeList.ToList())
                .Where(node => node.Drive == drive).ToList()
                .ForEach(node => node.Dispose());
        }

        protected bool IsHiddenDisk(Drive drive)
        {
            return HiddenDisks().Contains(drive.DriveLetter, StringComparer.OrdinalIgnoreCase);
        }

        private static List<string> HiddenDisks()
        {
            return SettingProvider.Instance.GetSetting("HideDisks").GetValue<string>()
                .Split(new[] { HIDDEN_DISKS_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        public void ResetSourcesAddedDate()
        {
            Sources.ToList().ForEach(node => node.LocationSet = new CustomDateTime());
        }

        /// <summary>
        /// Empties the folder (project folder) chosen on each destination, so the destinations are
        /// their whole disks again.
        /// </summary>
        public void EmptyProjectFolders()
        {
            Destinations.Where(node => node.Paths != null).ToList().ForEach(node => node.Paths = null);
        }

        public void EjectDisks(bool ejectSources, bool ejectDestinations, bool ejectConnectedDisks)
        {
            var drives = new List<Drive>();
            if (ejectSources)
                drives.AddRange(Sources.Select(node => node.Drive));
            if (ejectDestinations)
                drives.AddRange(Destinations.Select(node => node.Drive));
            if (ejectConnectedDisks)
            {
                lock (m_ConnectedPhysicalDrives)
                {
                    drives.AddRange(m_ConnectedPhysicalDrives);
                }
            }

            drives.Distinct().ToList().ForEach(EjectSource);
        }

        #endregion

        #region Transfers

        /// <summary>
        /// The source-destination pairs not transferred yet, each as one tree per source, for all
        /// pairs or those whose combined id is in startList. A source gets a workflow first; one
        /// that waits for a review is left out.
        /// </summary>
        protected List<Tuple<SourceNode, DestinationNode[]>> BuildNewTreeList(List<Guid> startList)
        {
            var trees = new List<Tuple<SourceNode, DestinationNode[]>>();
            List<Node> destinations = Destinations.ToList();

            foreach (Node source in Sources.ToList())
            {
                GiveWorkFlow(source);
                List<Node> pairs = destinations.Where(destination => IsNewPair(source, destination)
                    && (startList == null || startList.Contains(GuidHelper.CombineGuids(source.Identifier, destination.Identifier)))).ToList();

                if (pairs.Count == 0 || AwaitsReview(source))
                    continue;

                lock (m_JobLock)
                {
                    pairs.ForEach(destination => m_TransferredPairs.Add(GuidHelper.CombineGuids(source.Identifier, destination.Identifier)));
                }

                var sourceNode = new SourceNode(source);
                source.NotYetTransferred = false;
                pairs.ForEach(destination => destination.NotYetTransferred = false);
                trees.Add(Tuple.Create(sourceNode, pairs.Select(destination => new DestinationNode(destination, destinations.IndexOf(destination))).ToArray()));
            }

            return trees;
        }

        private bool IsNewPair(Node source, Node destination)
        {
            lock (m_JobLock)
            {
                return !m_TransferredPairs.Contains(GuidHelper.CombineGuids(source.Identifier, destination.Identifier));
            }
        }

        /// <summary>
        /// A source whose review has fields still to fill waits in TransferReviews, then one whose
        /// clip review has not been done in ClipReviews.
        /// </summary>
        private bool AwaitsReview(Node source)
        {
            if (source.WorkFlow.SourceReview?.Fields != null && source.WorkFlow.SourceReview.Fields.RequireInput())
            {
                if (!TransferReviews.Contains(source))
                    TransferReviews.Add(source);
                return true;
            }
            TransferReviews.Remove(source);

            if (source.WorkFlow.ClipReview?.Fields?.Count > 0 && source.WorkFlow.ClipReviewValues == null)
            {
                if (!ClipReviews.Contains(source))
                    ClipReviews.Add(source);
                return true;
            }
            return false;
        }

        protected void SetTransferPossibleAndNewTransfersCount()
        {
            List<Node> destinations = Destinations.ToList();
            NewTransfersCount = Sources.ToList().Sum(source => destinations.Count(destination => IsNewPair(source, destination)));
            TransferPossible = NewTransfersCount > 0;
        }

        /// <summary>
        /// Null when the new pairs can start; else why not: a source that is gone or empty, or
        /// destination folders that are gone or on write-protected drives.
        /// </summary>
        public CanNotStartTransferInformation ValidateTransferPossible()
        {
            List<Node> destinations = Destinations.ToList();
            List<Node> sources = Sources.ToList().Where(source => destinations.Any(destination => IsNewPair(source, destination))).ToList();

            foreach (Node source in sources)
            {
                bool available = source.Paths == null ? Directory.Exists(source.Drive.Name) : source.Paths.All(FileFolderHelper.FileOrFolderExists);
                if (!available)
                    return new CanNotStartTransferInformation(new List<Node> { source }, 0) { Reason = BlockingType.SOURCE_NOT_AVAILABLE };

                if (source.Paths != null && source.FilesToCopyCount == 0)
                    return new CanNotStartTransferInformation(new List<Node> { source }, 0) { Reason = BlockingType.SOURCE_IS_EMPTY };
            }

            var information = new CanNotStartTransferInformation(sources, sources.Sum(source => Math.Max(0, source.TotalBytesToCopy)));
            foreach (Node destination in destinations.Where(destination => sources.Any(source => IsNewPair(source, destination))))
            {
                if (destination.Paths != null && !Directory.Exists(destination.Paths[0]))
                    information.AddDestinationWithFalseDestinationFolder(destination);
                else if (destination.Drive.WriteProtected)
                    information.AddDestinationWithWriteProtection(destination);
            }

            return information.InvalidDestinations.Count > 0 ? information : null;
        }

        public bool TransfersInProgressOrWaitingForSourceNode(Guid Identifier)
        {
            return Transfers.ToList().Any(transfer => transfer.EndTime == null && transfer.SourceNode.Identifier == Identifier);
        }

        #endregion

        #region Jobs

        private List<IJob> AllJobs()
        {
            lock (m_ActivePlans)
            {
                return m_ActivePlans.SelectMany(plan => plan.Jobs.ToList()).ToList();
            }
        }

        private static bool HasEnded(IJob job)
        {
            if (job is ITransfer transfer)
                return transfer.EndTime != null;

            return job.Status.In(JobStatus.SUCCEEDED, JobStatus.FAILED, JobStatus.CANCELED);
        }

        /// <summary>
        /// Starts the transfer groups the setting Queuing lets run (every group; one group at a
        /// time; none with AlwaysQueue), every new verification job and every new repair job, after
        /// it chose its source among the connected drives. Each runs on the thread pool.
        /// </summary>
        protected void StartJobs()
        {
            var groupsToStart = new List<ITransferGroup>();
            var repairsToStart = new List<IRepairJob>();
            var verificationsToStart = new List<IVerificationJob>();
            lock (m_JobLock)
            {
                List<ITransfer> transfers = Transfers.ToList().Where(transfer => transfer.EndTime == null).ToList();
                List<ITransferGroup> waiting = transfers.Select(transfer => transfer.TransferGroup).Distinct().Where(group => !m_StartedJobs.Contains(group)).ToList();
                bool running = transfers.Any(transfer => m_StartedJobs.Contains(transfer.TransferGroup));

                QueuingType queuing = SettingProvider.Instance.GetSetting("Queuing").GetValue<QueuingType>();
                if (queuing == QueuingType.ALLSOURCES)
                    groupsToStart.AddRange(waiting);
                else if (queuing != QueuingType.AlwaysQueue && !running)
                    groupsToStart.AddRange(waiting.Take(1));

                repairsToStart.AddRange(AllJobs().OfType<IRepairJob>().Where(job => !m_StartedJobs.Contains(job)));
                verificationsToStart.AddRange(AllJobs().OfType<IVerificationJob>().Where(job => !m_StartedJobs.Contains(job)));
                verificationsToStart.ForEach(job => m_StartedJobs.Add(job));
                groupsToStart.ForEach(group => m_StartedJobs.Add(group));
                repairsToStart.ForEach(job => m_StartedJobs.Add(job));
            }

            foreach (ITransferGroup group in groupsToStart)
            {
                group.Transfers.ForEach(transfer => transfer.PropertyChanged += Transfer_PropertyChanged);
                if (group.Start())
                    ThreadPool.QueueUserWorkItem(group.Execute);
            }

            foreach (IVerificationJob verificationJob in verificationsToStart)
            {
                if (verificationJob.Start())
                    ThreadPool.QueueUserWorkItem(verificationJob.Execute);
            }

            foreach (IRepairJob repairJob in repairsToStart)
            {
                List<Drive> connectedDrives;
                lock (m_ConnectedPhysicalDrives)
                {
                    connectedDrives = m_ConnectedPhysicalDrives.ToList();
                }
                repairJob.DetermineSourceToRepairFrom(connectedDrives);
                if (repairJob.Start())
                    ThreadPool.QueueUserWorkItem(repairJob.Execute);
            }

            UpdateEngineState();
        }

        /// <summary>
        /// Where every job tells of its progress. A failed verification asks the plan for a repair
        /// job; an ended transfer is reported once; then the jobs that may start now are started.
        /// </summary>
        protected void Job_ExecutionEvent(object sender, JobExecutionEventArgs e)
        {
            try
            {
                if (e is VerificationFailedEventArgs verificationFailed)
                {
                    CreateAndAddRepairJob(sender as IVerificationJob, verificationFailed.VerificationResult);
                }
                else if (sender is ITransfer transfer)
                {
                    ReportToConnect(transfer);
                    bool firstEnd;
                    lock (m_JobLock)
                    {
                        firstEnd = transfer.EndTime != null && m_EndedTransfers.Add(transfer);
                    }
                    if (firstEnd)
                    {
                        TransferEnded(transfer);
                        AddVerificationJob(transfer);
                    }
                }

                StartJobs();
            }
            catch (Exception ex)
            {
                m_Logger.Error("Handling a job event failed", ex);
            }
        }

        /// <summary>
        /// The source keeps the worst outcome. Once all its transfers have ended it notifies, and
        /// with AutoEjectEnabled its drive is ejected when they all completed and no other transfer
        /// still uses the drive.
        /// </summary>
        private void TransferEnded(ITransfer transfer)
        {
            SourceNode source = transfer.SourceNode;
            if (transfer.Status == JobStatus.Completed)
                source.StateToNotify = NodeNotifyingState.COMPLETED;
            else if (transfer.Status.In(JobStatus.CompletedWithWarnings, JobStatus.CompletedLimited))
                source.StateToNotify = NodeNotifyingState.WARNINGS;
            else if (transfer.Status == JobStatus.Error)
                source.StateToNotify = NodeNotifyingState.FAILED;

            List<ITransfer> transfers = Transfers.ToList();
            List<ITransfer> ofSource = transfers.Where(other => other.SourceNode == source).ToList();
            if (ofSource.Any(other => other.EndTime == null))
                return;

            source.NotifyDone();

            if (SettingProvider.Instance.GetSetting("AutoEjectEnabled").GetValue<bool>()
                && ofSource.All(other => other.Status.In(JobStatus.Completed, JobStatus.CompletedWithWarnings, JobStatus.CompletedLimited))
                && !transfers.Any(other => other.EndTime == null && (other.SourceNode.Drive == source.Drive || other.DestinationNode.Drive == source.Drive)))
            {
                EjectSource(source.Drive);
            }
        }

        /// <summary>
        /// With the setting Hashing/Verification on, a completed copy is read back from its destination by a
        /// verification job of its plan; a file that no longer matches asks for a repair.
        /// </summary>
        private void AddVerificationJob(ITransfer transfer)
        {
            if (!transfer.Status.In(JobStatus.Completed, JobStatus.CompletedWithWarnings, JobStatus.CompletedLimited)
                || !SettingProvider.Instance.GetSetting("Hashing").GetValue<bool>("Verification"))
                return;

            lock (m_ActivePlans)
            {
                IPlan plan = m_ActivePlans.FirstOrDefault(activePlan => activePlan.Jobs.Contains(transfer));
                if (plan != null)
                    plan.CreateVerificationJob(transfer).ExecutionEvent += Job_ExecutionEvent;
            }
        }

        private void Transfer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ITransfer.CurrentFile) || e.PropertyName == nameof(ITransfer.Status))
                ReportToConnect(sender as ITransfer);
        }

        /// <summary>
        /// Hands the transfer's bytes and status to Connect when it is on. A cancel without a
        /// reason came from the user.
        /// </summary>
        private static void ReportToConnect(ITransfer transfer)
        {
            IConnectClient connect = ConnectClientProvider.Instance;
            if (connect == null || transfer == null)
                return;

            TransferStatus status = transfer.Status == JobStatus.LIMITED ? TransferStatus.COMPLETED_WITH_WARNINGS
                : transfer.Status == JobStatus.WaitingForVerify ? TransferStatus.PROCESSING
                : (TransferStatus)(int)transfer.Status;
            SourceNode source = transfer.SourceNode;
            connect.UpdateTransfer(source.ConnectIdentifier, source.NotificationName, source.SourceType, transfer.Identifier, source.WorkFlow?.CheckpointEnabled ?? false,
                transfer.CurrentBytesPreChecked, transfer.CurrentBytesTransferred, transfer.TotalBytesToProcess, status,
                transfer.Status == JobStatus.Canceled && string.IsNullOrEmpty(transfer.GetErrorDescription()));
        }

        /// <summary>
        /// Under a lock, so that a state worked out before a job ended never replaces a later one.
        /// </summary>
        private void UpdateEngineState()
        {
            lock (m_StateLock)
            {
                List<IJob> jobs = AllJobs().Where(job => !HasEnded(job) && job.Status != JobStatus.QUEUED).ToList();
                EngineState = jobs.OfType<ITransfer>().Any() ? EngineState.TRANSFER
                    : jobs.OfType<IVerificationJob>().Any() ? EngineState.VERIFICATION
                    : jobs.OfType<IRepairJob>().Any() ? EngineState.REPAIR
                    : EngineState.IDLE;

                List<ITransfer> transfers = Transfers.ToList();
                int firstActive = transfers.FindIndex(transfer => transfer.EndTime == null);
                FirstActiveTransferIndex = firstActive < 0 ? transfers.Count : firstActive;
            }
        }

        /// <summary>
        /// Cancels the transfers not started yet and drops the sources waiting for their review.
        /// </summary>
        public void CancelNewTransfers()
        {
            List<ITransfer> waiting;
            lock (m_JobLock)
            {
                waiting = Transfers.ToList().Where(transfer => transfer.EndTime == null && !m_StartedJobs.Contains(transfer.TransferGroup)).ToList();
                waiting.ForEach(transfer => m_StartedJobs.Add(transfer.TransferGroup));
            }

            waiting.ForEach(transfer => transfer.Cancel());
            TransferReviews.Clear();
            SetTransferPossibleAndNewTransfersCount();
            UpdateEngineState();
        }

        /// <summary>
        /// Cancels every job that has not ended and waits until they have (at most a minute).
        /// </summary>
        public Task CancelAllJobs()
        {
            List<IJob> jobs = AllJobs().Where(job => !HasEnded(job)).ToList();
            lock (m_JobLock)
            {
                jobs.OfType<ITransfer>().ToList().ForEach(transfer => m_StartedJobs.Add(transfer.TransferGroup));
                jobs.OfType<IRepairJob>().ToList().ForEach(job => m_StartedJobs.Add(job));
            }

            jobs.ForEach(job => job.Cancel());
            return Task.Run(() =>
            {
                SpinWait.SpinUntil(() => AllJobs().All(HasEnded), CANCEL_ALL_JOBS_TIMEOUT);
                UpdateEngineState();
            });
        }

        #endregion

        #region PropertyChanged

        private void SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                NotifyPropertyChanged(propertyName);
            }
        }

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
