/*
 * Builds an execution plan from source-to-destinations trees. The constructor wraps the trees in
 * one lane, reads the hashing, checkpoint and sidecar settings, and stamps them onto each source's
 * workflow. It then collects every transfer that a TransferJob produces into the job list.
 * Verification and repair jobs are added later on demand: a repair job finds the transfer that
 * wrote the broken file and gathers other copies of the same source file from sibling transfers.
 * Additions to the job list take a private lock, and the repair-source search copies the list
 * under that lock before walking it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IBusinessLogic.Entities.Job;
using IBusinessLogic.Entities.Nodes;
using IBusinessLogic.Entities.Plan;
using IBusinessLogic.Entities.Process;
using ExecutionLogic.Process;
using log4net;
using Sentry;
using BrateNix;
using Resources.Types;

// ReSharper disable ExplicitCallerInfoArgument
namespace ExecutionLogic.Plan
{
    public class Plan : IPlan, INotifyPropertyChanged
    {
        /// <summary>
        /// Guards the m_Jobs reference and every Add made to the job list.
        /// </summary>
        private readonly object m_Lock = new object();

        private DateTime m_CreationDate;

        public event PropertyChangedEventHandler PropertyChanged;

        public DateTime CreationDate
        {
            get => m_CreationDate;
            set
            {
                m_CreationDate = value;
                NotifyPropertyChanged(nameof(CreationDate));
            }
        }

        /// <summary>
        /// The constructor adds exactly one lane, built from the trees.
        /// </summary>
        private List<IBusinessLogic.Entities.Plan.ILane> m_Lanes = new List<IBusinessLogic.Entities.Plan.ILane>();

        public IReadOnlyList<IBusinessLogic.Entities.Plan.ILane> Lanes => m_Lanes;

        private List<IJob> m_Jobs;

        /// <summary>
        /// The getter returns the shared list itself, and the lock covers only reading or swapping
        /// the reference. Callers that add to the list take m_Lock themselves, as the job creation
        /// methods below do.
        /// </summary>
        public List<IJob> Jobs
        {
            get
            {
                lock (m_Lock)
                {
                    return m_Jobs;
                }
            }
            set
            {
                lock (m_Lock)
                {
                    m_Jobs = value;
                }
            }
        }

        protected void NotifyPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The lane must be added first, because CreateTransferJobsFromTrees builds jobs by
        /// iterating Lanes.
        /// </summary>
        private void CreateLanesAndJobs(List<Tuple<SourceNode, DestinationNode[]>> trees)
        {
            m_Lanes.Add(new Lane(trees));
            m_Logger.Debug("Creating jobs");
            CreateTransferJobsFromTrees();
        }

        /// <summary>
        /// A null list throws, while an empty list yields one lane and an empty Jobs list.
        /// </summary>
        public Plan(List<Tuple<SourceNode, DestinationNode[]>> trees)
        {
            if (trees == null)
            {
                throw new ArgumentNullException("trees are null");
            }
            CreateLanesAndJobs(trees);
        }

        /// <summary>
        /// Settings are read once and applied to every tree in every lane.
        /// </summary>
        private void CreateTransferJobsFromTrees()
        {
            var hashType = SettingProvider.Instance.GetSetting(Setting.SettingsGroup.Hashing).GetValue<HashTypeEnum>(Setting.SettingsValues.HashType);
            var legacyChecksums = SettingProvider.Instance.GetSetting(Setting.SettingsGroup.Checkpoint).GetValue<List<HashTypeEnum>>(Setting.SettingsValues.LegacyChecksums);
            // MHL sidecars are written only when both the sidecar MHL value and the LogEnabled
            // group value are true.
            bool createMhlSidecar = SettingProvider.Instance.GetSetting(Setting.SettingsGroup.Sidecar).GetValue<bool>(Setting.SettingsValues.MHL) && SettingProvider.Instance.GetSetting(Setting.SettingsGroup.LogEnabled).GetValue<bool>();
            var checkpointEnabled = SettingProvider.Instance.GetSetting(Setting.SettingsGroup.Checkpoint).GetValue<bool>("Enabled");
            // A search pattern is used only when checkpointing and its auto mode are both on.
            // Otherwise it is empty, which makes checkpointing apply to every tree.
            var searchPattern = checkpointEnabled && SettingProvider.Instance.GetSetting(Setting.SettingsGroup.Checkpoint).GetValue<bool>(Setting.SettingsValues.AutoEnabled) ?
                                SettingProvider.Instance.GetSetting(Setting.SettingsGroup.Checkpoint).GetValue<string>(Setting.SettingsValues.AutoEnabledSearchPattern) : String.Empty;
            var checkpointMode = SettingProvider.Instance.GetSetting(Setting.SettingsGroup.Checkpoint).GetValue<CheckpointMode>("Mode");
            var mhlType = SettingProvider.Instance.GetSetting("MHL").GetValue<MHLType>();
            List<IJob> jobs = new List<IJob>();
            foreach (var lane in Lanes)
            {
                foreach (var tree in lane.Trees)
                {
                    tree.Item1.WorkFlow.HashType = hashType;
                    // Legacy checksums are copied only for checkpoint Write mode with the ASCMHL
                    // type. In any other case the workflow keeps whatever value it already held.
                    if (checkpointEnabled && checkpointMode == CheckpointMode.Write && mhlType == MHLType.ASCMHL)
                    {
                        tree.Item1.WorkFlow.LegacyChecksums = legacyChecksums;
                    }

                    tree.Item1.WorkFlow.CreateMHLSidecars = createMhlSidecar;
                    // For example, with checkpointing on and an empty pattern, every tree is
                    // checkpointed. With a pattern set, only trees whose common path, drive letter
                    // or volume name match it get checkpointing.
                    tree.Item1.WorkFlow.CheckpointEnabled = checkpointEnabled && (string.IsNullOrEmpty(searchPattern) || Utilities.FileSystem.FileFolderHelper.MatchesSearchPattern(tree.Item1.CommonPath, tree.Item1.Drive.DriveLetter, tree.Item1.Drive.VolumeName, searchPattern));
                    tree.Item1.WorkFlow.CheckpointMode = checkpointMode;
                    // One TransferJob is built per tree, and its Transfers are flattened into the
                    // single job list.
                    var transferJob = new Job.TransferJob(tree.Item1, tree.Item2, SettingProvider.Instance.HedgeMode);
                    foreach (ITransfer t in transferJob.Transfers)
                    {
                        jobs.Add(t);
                    }
                }
            }
            // The finished list replaces Jobs in one assignment.
            Jobs = jobs;
        }


        /// <summary>
        /// The job is appended under the lock and returned so the caller can run it.
        /// </summary>
        public IVerificationJob CreateVerificationJob(ITransfer transferJob)
        {
            IVerificationJob job = new Job.VerificationJob(transferJob);
            lock (m_Lock)
            {
                Jobs.Add(job);
            }
            return job;
        }

        /// <summary>
        /// Expects a VerificationResultFailure whose Source is the failing file's path on the
        /// destination. Returns null when no transfer is found that wrote that file.
        /// </summary>
        public IRepairJob CreateRepairJob(IVerificationJob verificationJob, IProcessResult verificationresult)
        {
            IRepairJob job = null;
            VerificationResultFailure result = verificationresult as VerificationResultFailure;

            ITransfer originalTransferJob = GetTransferJobByFileNameOnDestination(result.Source);

            if (originalTransferJob != null)
            {
                List<Tuple<SourceNode, string>> repairSourcePaths = GetPossibleSourcesForRepair(originalTransferJob, result.Source);
                // Passes the source drive's write-protected flag, the candidate repair sources and
                // the verification job's VerificationAndRepairInformation.
                job = new Job.RepairJob(originalTransferJob, originalTransferJob.SourceNode.Drive.WriteProtected, repairSourcePaths, result, (verificationJob as Job.VerificationJob).VerificationAndRepairInformation);

                lock (m_Lock)
                {
                    Jobs.Add(job);
                }
            }

            return job;

        }

        /// <summary>
        /// Returns the first transfer whose FinalDestinationRoot prefixes fileName and that has a
        /// successful copy result with exactly that destination. For example, the file
        /// D:\Backup\a.mov matches a transfer rooted at D:\Backup that reports Destination
        /// D:\Backup\a.mov.
        /// </summary>
        private ITransfer GetTransferJobByFileNameOnDestination(string fileName)
        {
            try
            {
                lock (m_Lock)
                {
                    return (ITransfer)Jobs.FirstOrDefault(job =>
                        job is ITransfer &&
                        fileName.StartsWith(((ITransfer)job).FinalDestinationRoot) &&
                        ((ITransfer)job).ProcessResults.Any(result =>
                            result is CopyFileResultSucces && ((CopyFileResultSucces)result).Destination == fileName));
                }
            }
            catch (InvalidOperationException ex)
            {
                // Keys are numbered from 1, so two transfers produce "Destination 1" and
                // "Destination 2" next to "FileName".
                int i = 1;
                var dictionary = new System.Collections.Generic.Dictionary<string, string>();
                dictionary.Add("FileName", fileName);
                foreach (var dest in Jobs.Where(job => job is ITransfer).Select(t => ((ITransfer)t).FinalDestinationRoot))
                {
                    dictionary.Add($"Destination {i++}", dest);
                }
                // The lookup failure is recorded in Sentry as a breadcrumb plus the exception, and
                // the caller receives null.
                SentrySdk.AddBreadcrumb("No TransferJob found", "V&R", null, dictionary);
                SentrySdk.CaptureException(ex);
                return null;
            }
        }

        /// <summary>
        /// The first entry is always the original source file. Each further entry comes from
        /// another transfer of the same source node to a different destination that successfully
        /// copied that file. Such a copy is offered as a new SourceNode rooted at that transfer's
        /// destination.
        /// </summary>
        private List<Tuple<SourceNode, string>> GetPossibleSourcesForRepair(ITransfer originalTransferJob, string brokenFile)
        {
            List<Tuple<SourceNode, string>> repairSourcePaths = new List<Tuple<SourceNode, string>>();
            // First cannot miss here, because the caller found this transfer by a success result
            // with exactly this destination.
            var originalSource = (originalTransferJob.ProcessResults.First(result => result is CopyFileResultSucces && ((CopyFileResultSucces)result).Destination == brokenFile) as CopyFileResultSucces).Source;

            repairSourcePaths.Add(new Tuple<SourceNode, string>(originalTransferJob.SourceNode, originalSource));
            List<IJob> jobsSnapshot;
            lock (m_Lock)
            {
                // Iterating a copy keeps concurrent Add calls from disturbing the loop.
                jobsSnapshot = new List<IJob>(Jobs);
            }
            foreach (ITransfer job in jobsSnapshot.Where(job => job is ITransfer && job.SourceNode.Identifier == originalTransferJob.SourceNode.Identifier && ((ITransfer)job).DestinationNode.Identifier != originalTransferJob.DestinationNode.Identifier))
            {
                string destinationSource = null;
                // First throws when this transfer has no successful copy of the file, and that
                // transfer is then skipped.
                try
                {
                    destinationSource =
                        (job.ProcessResults.First(result => result is CopyFileResultSucces && ((CopyFileResultSucces)result).Source == originalSource) as CopyFileResultSucces).Destination;
                }
                catch
                {
                    //ignored; file not found because not copied or even failed
                }
                if (!string.IsNullOrEmpty(destinationSource))
                {
                    repairSourcePaths.Add(new Tuple<SourceNode, string>(new SourceNode(((ITransfer)job).DestinationNode, ((ITransfer)job).FinalDestinationRoot), destinationSource));
                }
            }

            return repairSourcePaths;
        }
    }
}
