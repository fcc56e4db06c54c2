/*
 * Keeps the engine's lists of drives and drive nodes in step with the disks attached to the
 * machine, and starts transfer plans built from those nodes. LoadDrives scans the ready drives,
 * routes each one through AddNewOrUpdateDrive, and then starts a DriveDetectorThread whose add,
 * change and remove events feed the same routine or the removal handler. A new drive becomes a
 * node in Unused, Sources or Destinations, chosen by settings, pending auto-mapped paths, recent
 * sources and a search pattern. Node list changes go through the WPF dispatcher when an
 * Application exists. Transfer builds a plan, records its jobs and keeps the plan so repair jobs
 * can later be attached to it.
 */
using EventLogging;
using EventLogging.Interfaces;
using BrateNix;
using IBusinessLogic.Entities.Nodes;
using IBusinessLogic.Entities.Plan;
using Resources.Types;
using Sentry;
using Sentry.Protocol;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using Utilities.ExtendedClasses;
using Utilities.FileSystem;
using Directory = LongPath.Directory;
using Path = LongPath.Path;

namespace BusinessLogic.Implementation
{
    internal class LANRINIAEngine : LANRINIAEngineBase
    {
        /// <summary>
        /// Replaced on every LoadDrives; its events arrive on WMI threads.
        /// </summary>
        private DriveDetectorThread m_DriveDetectorThread;
        /// <summary>
        /// Serialises only the scheduling in LoadDrives; when a dispatcher exists, the load itself
        /// runs later, outside this lock.
        /// </summary>
        private object m_Lock = new object();
        /// <summary>
        /// Guards lookup, insertion and removal in m_ConnectedPhysicalDrives, so two events for the
        /// same letter can't both add a drive.
        /// </summary>
        private readonly object m_DriveLock = new object();

        public LANRINIAEngine()
        {
            m_ConnectedPhysicalDrives = new List<Drive>();
        }

        /// <summary>
        /// Added and changed events share one path with isNew true: a known letter only gets its
        /// label and free space refreshed, while an unknown letter is added in full, so a change
        /// event for an unlisted letter creates the drive. Exceptions are only logged, so the
        /// watcher thread goes on.
        /// </summary>
        private void M_DriveDetectorThread_DriveAdded(object sender, string driveLetter, string volumeLabel,
            DriveType type, long totalSize, long totalFreeSpace)
        {
            try
            {
                AddNewOrUpdateDrive(driveLetter, volumeLabel, type, totalSize, totalFreeSpace, true);
            }
            catch (Exception ex)
            {
                m_Logger.Debug($"Exception on adding or updating new Drive: {ex.Message}");
            }
        }

        private void M_DriveDetectorThread_DriveChanged(object sender, string driveLetter, string volumeLabel,
            DriveType type, long totalSize, long totalFreeSpace)
        {
            try
            {
                AddNewOrUpdateDrive(driveLetter, volumeLabel, type, totalSize, totalFreeSpace, true);
            }
            catch (Exception ex)
            {
                m_Logger.Debug($"Exception on adding or updating new Drive: {ex.Message}");
            }
        }

        private void M_DriveDetectorThread_DriveRemoved(object sender, string driveLetter)
        {
            var action = new Action(delegate
            {
                var countRemoved = 0;

                // The nodes are gathered before they are removed, so they can still be disposed
                // after they have left all three lists.
                var nodesForDisposal = new List<Node>();
                nodesForDisposal.AddRange(Unused.Where(node => node.Drive.DriveLetter == driveLetter));
                nodesForDisposal.AddRange(Sources.Where(node => node.Drive.DriveLetter == driveLetter));
                nodesForDisposal.AddRange(Destinations.Where(node => node.Drive.DriveLetter == driveLetter));

                if (Unused.RemoveWhere(node => node.Drive.DriveLetter == driveLetter))
                {
                    countRemoved++;
                }

                if (Sources.RemoveWhere(node => node.Drive.DriveLetter == driveLetter))
                {
                    countRemoved++;
                }

                if (Destinations.RemoveWhere(node => node.Drive.DriveLetter == driveLetter))
                {
                    countRemoved++;
                }

                lock (m_DriveLock)
                {
                    // The lock is shared with AddNewOrUpdateDrive, so a removal can't interleave
                    // with an add for the same letter.
                    var connectedDriveToRemove = m_ConnectedPhysicalDrives.FirstOrDefault(disk => disk.DriveLetter == driveLetter);

                    if (connectedDriveToRemove != null)
                    {
                        // The removal event is sent only when a Drive with that letter was
                        // recorded; List.Remove with null then returns false.
                        SendDiskRemovedEvent(connectedDriveToRemove);
                    }

                    if (m_ConnectedPhysicalDrives.Remove(connectedDriveToRemove))
                    {
                        countRemoved++;
                    }
                }

                // The count only gates the log line: a letter with a node in Sources and a
                // recorded drive gives 2 and is logged, and an unknown letter gives 0 and is not.
                if (countRemoved > 0) m_Logger.Debug("Drive Removed: Letter = " + driveLetter);

                // Nodes are disposed last, once they are out of every list and the drive record is
                // gone.
                for (var i = 0; i < nodesForDisposal.Count; i++)
                {
                    nodesForDisposal[i].Dispose();
                    nodesForDisposal[i] = null;
                }
            });

            // Without a WPF Application, the removal runs at once on the watcher's thread.
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.BeginInvoke(action);
            }
            else
            {
                action.Invoke();
            }
        }

        private void AddNewOrUpdateDrive(string driveLetter, string volumeLabel, DriveType type, long totalSize, long totalFreeSpace, bool isNew = false)
        {
            // An empty or null label becomes "UNTITLED" both in the log line and for
            // search-pattern matching.
            if (string.IsNullOrEmpty(volumeLabel))
                volumeLabel = "UNTITLED";
            lock (m_DriveLock)
            {
                var matchingExitingDrives = m_ConnectedPhysicalDrives.FirstOrDefault(drive => drive.DriveLetter == driveLetter);

                // For a known letter, only the label and free space are refreshed, and network
                // drives keep their values; size and type are not updated and no node is made.
                if (matchingExitingDrives != null)
                {
                    if (matchingExitingDrives.StorageType != DriveType.Network)
                    {
                        matchingExitingDrives.VolumeName = volumeLabel;
                        matchingExitingDrives.BytesAvailable = totalFreeSpace;
                    }
                    return;
                }

                var newDrive = new Drive(driveLetter, isNew);
                // A hidden disk is neither recorded nor logged, and no event is sent for it.
                if (IsHiddenDisk(newDrive))
                    return;
                string[] driveSelectionPaths = null;
                Node newNode = null;

                if (isNew)
                    m_Logger.Debug(string.Format(
                        "Disk Added: Letter = {0}, Name = {1}, Size= {2}, AvailableSpace = {3}, Type = {4}, FileSystem = {5}, Model = {6}",
                        driveLetter, volumeLabel, totalSize, totalFreeSpace, newDrive.StorageType,
                        newDrive.ExtendedInformation.FileSystem, newDrive.ExtendedInformation.DiskModel));
                else
                    m_Logger.Debug(string.Format(
                        "Disk Loaded: Letter = {0}, Name = {1}, Size= {2}, AvailableSpace = {3}, Type = {4}, FileSystem = {5}, Model = {6}",
                        driveLetter, volumeLabel, totalSize, totalFreeSpace, newDrive.StorageType,
                        newDrive.ExtendedInformation.FileSystem, newDrive.ExtendedInformation.DiskModel));

                SendDiskAddedEvent(newDrive);

                // Unused is the default, and a start with autostart arguments skips every
                // auto-routing rule below.
                AsyncObservableCollection<Node> nodelist = Unused;

                if (!SettingProvider.Instance.StartedWithAutostartArguments)
                {
                    // The RDX auto-drop setting is checked first and wins over mapped paths and
                    // every other rule.
                    if (newDrive.Vendor == DriveVendor.RDX && SettingProvider.Instance.GetSetting("RDX").GetValue<bool>("AutoDropEnabled"))
                    {
                        if (SettingProvider.Instance.GetSetting("RDX").GetValue<RDXAutoDropType>("AutoDropType") == RDXAutoDropType.SOURCE)
                        {
                            nodelist = Sources;
                        }
                        else
                        {
                            nodelist = Destinations;
                        }
                    }
                    else if (m_AutoMappedSourcePaths.Count > 0 &&
                        m_AutoMappedSourcePaths.Any(path => path.StartsWith(newDrive.DriveLetter)))
                    {
                        driveSelectionPaths = m_AutoMappedSourcePaths.Where(path => path.StartsWith(newDrive.DriveLetter))
                            .ToArray();
                        // The matched paths are consumed, so they apply only to this insertion of
                        // the drive.
                        m_AutoMappedSourcePaths.RemoveAll(path => path.StartsWith(newDrive.DriveLetter));
                        nodelist = Sources;
                    }
                    else if (m_AutoMappedDestinationPaths.Count > 0 &&
                             m_AutoMappedDestinationPaths.Any(path => path.StartsWith(newDrive.DriveLetter)))
                    {
                        driveSelectionPaths = m_AutoMappedDestinationPaths.Where(path => path.StartsWith(newDrive.DriveLetter))
                            .ToArray();
                        m_AutoMappedDestinationPaths.RemoveAll(path => path.StartsWith(newDrive.DriveLetter));
                        nodelist = Destinations;
                    }
                    else
                    {
                        // Auto destination needs both the global setting and the drive's own flag.
                        if (SettingProvider.Instance.GetSetting("AutoDestinationEnabled").GetValue<bool>() &&
                            newDrive.HedgeEnabled.AutoDestinationEnabled)
                        {
                            // If the saved path no longer exists on the drive, the selection stays
                            // null and the whole drive is used.
                            if (!string.IsNullOrEmpty(newDrive.HedgeEnabled.SelectedPath) &&
                                FileFolderHelper.FileOrFolderExists(Path.Combine(newDrive.Name,
                                    newDrive.HedgeEnabled.SelectedPath)))
                            {
                                driveSelectionPaths = new[]
                                {
                                    Path.Combine(newDrive.Name, newDrive.HedgeEnabled.SelectedPath)
                                };
                            }

                            nodelist = Destinations;
                        }
                        // The source rules run only when the drive did not become a destination.
                        if (nodelist != Destinations)
                        {
                            if (SettingProvider.Instance.GetSetting("AutoSource").GetValue<bool>("RecentEnabled"))
                            {
                                // The first recent source folder that exists on this drive wins,
                                // and the loop stops there.
                                foreach (var source in SettingProvider.Instance.RecentSources)
                                {
                                    if (Directory.Exists($@"{newDrive.DriveLetter}\{source}"))
                                    {
                                        driveSelectionPaths = new[] { $@"{newDrive.DriveLetter}\{source}" };
                                        nodelist = Sources;
                                        break;
                                    }
                                }
                            }

                            // The search pattern is tried only when no recent source matched.
                            if (nodelist != Sources && SettingProvider.Instance.GetSetting("AutoSource").GetValue<bool>("Enabled"))
                            {
                                string matchingPath = string.Empty;

                                if (FileFolderHelper.PathMatchesSearchPattern(driveLetter, volumeLabel, SettingProvider.Instance.GetSetting("AutoSource").GetValue<string>("SearchPattern"), ref matchingPath))
                                {
                                    // A match on the drive root itself leaves the selection null,
                                    // so the whole drive becomes the source.
                                    if (matchingPath != driveLetter)
                                    {
                                        driveSelectionPaths = new[] { matchingPath };
                                    }

                                    nodelist = Sources;
                                }
                            }

                        }
                    }
                }

                // nodelist always holds one of the three lists, so exactly one branch sets
                // newNode.
                if (nodelist == Unused)
                    newNode = new Node(newDrive, NodeLocation.UNUSED, driveSelectionPaths);
                else if (nodelist == Sources)
                    newNode = new Node(newDrive, NodeLocation.SOURCES, driveSelectionPaths);
                else if (nodelist == Destinations)
                    newNode = new Node(newDrive, NodeLocation.DESTINATIONS, driveSelectionPaths);

                newNode.PropertyChanged += Node_PropertyChanged;
                newNode.Disposed += Node_Disposed;

                // The drive is added to m_ConnectedPhysicalDrives under m_DriveLock, so the same
                // letter is known at once, and under the list's own lock, which its readers take;
                // its node is added to the list on the dispatcher.
                lock (m_ConnectedPhysicalDrives)
                {
                    m_ConnectedPhysicalDrives.Add(newDrive);
                }
                var addNewDrive = new Action<AsyncObservableCollection<Node>>(delegate (AsyncObservableCollection<Node> addToNodeList)
                {
                    addToNodeList.Add(newNode);
                });

                if (Application.Current != null)
                {
                    // BeginInvoke does not wait on the UI thread while m_DriveLock is held.
                    Application.Current.Dispatcher.BeginInvoke(addNewDrive, nodelist);
                }
                else
                {
                    addNewDrive(nodelist);
                }

                // The HFS alert is skipped once the user has opted out; the passed action records
                // that opt-out in the settings.
                if (newDrive.ExtendedInformation.FileSystem.StartsWith("HFS", StringComparison.InvariantCultureIgnoreCase) && !SettingProvider.Instance.GetSetting("AlertOptOut").GetValue<bool>("HFS"))
                {
                    var method = new Action(() => { SettingProvider.Instance.GetSetting("AlertOptOut").SetValue(true, "HFS"); });
                    OnUserAlertEvent($"HFS file system detected on {newNode.DisplayLabel}", "HFS volumes are not natively supported by Windows. Check your HFS driver if you have transfer issues.", null, new Tuple<bool, Action>(false, method));
                }
            }
        }

        private void SendDiskAddedEvent(Drive newDrive)
        {
            // MountedAt is the local time when the event is built, and byte counts are sent as
            // doubles.
            DiskInformation diskInfo = new DiskInformation
            {
                Allowed = true,
                AvailableDiskSpace = (double) newDrive.BytesAvailable,
                DiskSize = (double) newDrive.TotalBytesSize,
                MountedAt = DateTime.Now,
                DeviceName = newDrive.Name,
                Title = newDrive.VolumeName,
                RootFilePath = newDrive.Name,
                Hidden = false,
                ProtocolName = newDrive.ExtendedInformation.DiskInterface,
                VolumeKind = newDrive.ExtendedInformation.FileSystem,
                ModelName = newDrive.ExtendedInformation.DiskModel
            };
            EventLogsProvider.Instance.DiskAdded(diskInfo);

        }

        private void SendDiskRemovedEvent(Drive drive)
        {
            // A removal carries only the label and root path.
            DiskInformation diskInfo = new DiskInformation
            {
                Title = drive.VolumeName,
                RootFilePath = drive.Name
            };
            EventLogsProvider.Instance.DiskRemoved(diskInfo);
        }

        public override void LoadDrives(bool clearDrives)
        {
            lock (m_Lock)
            {
                var loadDrivesAction = new Action<bool>(delegate(bool clear)
                {
                    // DrivesLoaded stays false while the scan and the detector restart run.
                    DrivesLoaded = false;
                    if (clear)
                    {
                        // Clearing the lists does not dispose the nodes held in them.
                        Unused.Clear();
                        Sources.Clear();
                        Destinations.Clear();
                        lock (m_DriveLock)
                        {
                            m_ConnectedPhysicalDrives.Clear();
                        }
                    }

                    // Only drives reporting IsReady are scanned, and isNew false makes them log as
                    // "Disk Loaded"; a failure on one drive is logged and the rest still load.
                    foreach (var drive in DriveInfo.GetDrives().Where(x => x.IsReady))
                    {
                        try
                        {
                            AddNewOrUpdateDrive(drive.RootDirectory.FullName, drive.VolumeLabel, drive.DriveType,
                                drive.TotalSize, drive.TotalFreeSpace, false);
                        }
                        catch (Exception excp)
                        {
                            m_Logger.Debug("Exception on adding new Drive: " + excp.Message);
                        }
                    }

                    // The detector starts after the scan, so live events update drives already
                    // recorded instead of competing with the initial load.
                    StartDriveDetectorThread();

                    DrivesLoaded = true;
                });

                if (Application.Current != null)
                {
                    // With a dispatcher, the load is queued and LoadDrives returns before any
                    // drive is added.
                    Application.Current.Dispatcher.BeginInvoke(loadDrivesAction, clearDrives);
                }
                else
                {
                    loadDrivesAction(clearDrives);
                }
            }
        }

        /// <summary>
        /// Any previous detector is unhooked before it is disposed, so its late events can't reach
        /// this engine alongside the new one's.
        /// </summary>
        private void StartDriveDetectorThread()
        {
            if (m_DriveDetectorThread != null)
            {
                m_DriveDetectorThread.DriveAdded -= M_DriveDetectorThread_DriveAdded;
                m_DriveDetectorThread.DriveRemoved -= M_DriveDetectorThread_DriveRemoved;
                m_DriveDetectorThread.DriveChanged -= M_DriveDetectorThread_DriveChanged;
                m_DriveDetectorThread?.Dispose();
            }

            m_DriveDetectorThread = new DriveDetectorThread();
            m_DriveDetectorThread.DriveAdded += M_DriveDetectorThread_DriveAdded;
            m_DriveDetectorThread.DriveRemoved += M_DriveDetectorThread_DriveRemoved;
            m_DriveDetectorThread.DriveChanged += M_DriveDetectorThread_DriveChanged;
        }

        public override void Transfer(List<Guid> startList = null)
        {
            if (TransferPossible)
            {
                var treeList = BuildNewTreeList(startList);

                AddSourcesToConnect(treeList);

                // Set before the new jobs are appended: with 3 transfers already listed and a plan
                // of 2 jobs, the new jobs sit at 3 and 4, and the value is 3.
                FirstNewTransferIndex = Transfers.Count;

                var plan = new ExecutionLogic.Plan.Plan(treeList);

                for (var i = 0; i < plan.Jobs.Count; i++)
                {
                    // Each plan job is subscribed to Job_ExecutionEvent before it joins Transfers,
                    // so none of its events are missed once StartJobs runs.
                    var transferJob = plan.Jobs[i] as IBusinessLogic.Entities.Job.ITransfer;
                    transferJob.ExecutionEvent += Job_ExecutionEvent;
                    Transfers.Add(transferJob);
                }

                // The lock is the one CreateAndAddRepairJob takes while searching active plans.
                lock (m_ActivePlans)
                {
                    m_ActivePlans.Add(plan);
                }

                StartJobs();

                SetTransferPossibleAndNewTransfersCount();
            }
        }

        private static void AddSourcesToConnect(List<Tuple<SourceNode, DestinationNode[]>> trees)
        {
            foreach (var tree in trees)
            {
                // Nothing is sent when no Connect client instance exists.
                Connect.ConnectClientProvider.Instance?.AddSource(tree.Item1.ConnectIdentifier, tree.Item1.NotificationName, tree.Item1.SourceType);
            }
        }

        protected override void CreateAndAddRepairJob(IBusinessLogic.Entities.Job.IVerificationJob verificationJob, IBusinessLogic.Entities.Process.IProcessResult verificationResult)
        {
            lock (m_ActivePlans)
            {
                // Precondition: the verification job belongs to an active plan; otherwise First
                // throws InvalidOperationException.
                var activePlan = m_ActivePlans.First(plan => plan.Jobs.Any(job => job.Identifier == verificationJob.Identifier));
                var repairJob = activePlan.CreateRepairJob(verificationJob, verificationResult);

                // A repair job is only subscribed here; CreateRepairJob may return null, and then
                // nothing is attached.
                if (repairJob != null)
                {
                    repairJob.ExecutionEvent += Job_ExecutionEvent;
                }
            }
        }

        protected override void EjectSource(Drive drive)
        {
            if (drive.IsEjectable)
            {
                // Drives that are not ejectable are left mounted, and the returned message is not
                // used.
                drive.Eject(out var message);
            }
        }
    }
}
