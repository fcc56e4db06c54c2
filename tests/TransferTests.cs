using BrateNix;
using ExecutionLogging;
using ExecutionLogic.Process;
using IBusinessLogic.Entities.Process;
using IBusinessLogic.Entities.Job;
using IBusinessLogic.Entities.Job.JobEventArgs;
using IBusinessLogic.Entities.Nodes;
using IBusinessLogic.Entities.WorkFlow;
using Microsoft.Win32;
using Resources.Types;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests
{
    public class TransferTests : IDisposable
    {
        private readonly string m_Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "TransferTests-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly string m_Source;
        private readonly Drive m_Drive;
        private readonly List<string> m_Events = new List<string>();
        private readonly HedgeMode m_HedgeMode = SettingProvider.Instance.HedgeMode;
        private readonly LicenseType m_LicenseType = SettingProvider.Instance.LicenseType;
        private readonly HashTypeEnum m_HashType = SettingProvider.Instance.GetSetting("Hashing").GetValue<HashTypeEnum>("HashType");

        public TransferTests()
        {
            m_Source = Directory.CreateDirectory(Path.Combine(m_Root, "CARD", "A001")).FullName;
            Directory.CreateDirectory(Path.Combine(m_Source, "CLIPS"));
            File.WriteAllText(Path.Combine(m_Source, "C001.MOV"), "clip one");
            File.WriteAllBytes(Path.Combine(m_Source, "CLIPS", "C002.MOV"), Enumerable.Range(0, 3000000).Select(i => (byte)(i * 7)).ToArray());
            m_Drive = new Drive(Path.GetPathRoot(m_Root), false);
            Mixpanel.MixpanelClient.Tracked += Tracked;
        }

        public void Dispose()
        {
            Mixpanel.MixpanelClient.Tracked -= Tracked;
            SettingProvider.Instance.GetSetting("Hashing").SetValue(m_HashType, "HashType");
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Hedge", true))
            {
                foreach (string name in new[] { "CheckpointEnabled", "CheckpointMode", "HashingHashType", "SidecarMHL", "IconikEnabled", "LogEnabled", "MHL", "Queuing", "MixPanelIdentifier", "IconikEnabled" })
                {
                    key?.DeleteValue(name, false);
                }
            }
            SettingProvider.Instance.HedgeMode = m_HedgeMode;
            SettingProvider.Instance.LicenseType = m_LicenseType;
            foreach (string folder in new[] { ExecutionLog.TransferLogFolder, ExecutionLog.WarningLogFolder })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            Directory.Delete(m_Root, true);
        }

        private void Tracked(Mixpanel.MixpanelClient client, string name, object properties)
        {
            lock (m_Events)
            {
                m_Events.Add(name);
            }
        }

        #region Helpers

        private string Destination(string name)
        {
            return Directory.CreateDirectory(Path.Combine(m_Root, name)).FullName;
        }

        /// <summary>
        /// The plan of the card folder to the destinations, as the engine builds it.
        /// </summary>
        private ExecutionLogic.Plan.Plan NewPlan(params string[] destinations)
        {
            var source = new Node(m_Drive, NodeLocation.SOURCES, new[] { m_Source }) { WorkFlow = new WorkFlowCopy { Name = "Day" } };
            var destinationNodes = destinations.Select((destination, index) => new DestinationNode(new Node(m_Drive, NodeLocation.DESTINATIONS, new[] { destination }), index)).ToArray();
            return new ExecutionLogic.Plan.Plan(new List<Tuple<SourceNode, DestinationNode[]>> { Tuple.Create(new SourceNode(source), destinationNodes) });
        }

        /// <summary>
        /// Starts the plan's transfers as the engine does and waits until each has ended.
        /// </summary>
        private static List<ITransfer> Run(ExecutionLogic.Plan.Plan plan, Action<ITransfer> whileRunning = null)
        {
            List<ITransfer> transfers = plan.Jobs.Cast<ITransfer>().ToList();
            var ended = new ManualResetEventSlim();
            transfers.ForEach(transfer => transfer.ExecutionEvent += (sender, eventArgs) =>
            {
                if (transfers.All(t => t.EndTime != null))
                {
                    ended.Set();
                }
            });
            foreach (ITransferGroup group in transfers.Select(transfer => transfer.TransferGroup).Distinct())
            {
                group.Start();
                ThreadPool.QueueUserWorkItem(group.Execute);
            }
            whileRunning?.Invoke(transfers[0]);
            Assert.True(ended.Wait(TimeSpan.FromSeconds(20)), "the transfers did not end: " + string.Join("; ", transfers.Select(t => t.Status + " " + t.ProcessList.Count + "/" + t.ProcessResultsCount + " " + t.GetErrorDescription())));
            return transfers;
        }

        /// <summary>
        /// Writes the ASC MHL of an earlier transfer into the card folder, with the card's hashes or the ones given.
        /// </summary>
        private void WriteAscMhl(Dictionary<string, string> hashes = null)
        {
            var card = new Node(m_Drive, NodeLocation.SOURCES, new[] { m_Source }) { WorkFlow = new WorkFlowCopy { Name = "Day", HashType = HashTypeEnum.xxHash64BE } };
            var log = new ExecutionLog(LicenseState.LICENSED, HedgeMode.FULL, new SourceNode(card), new DestinationNode(new Node(m_Drive, NodeLocation.DESTINATIONS, new[] { m_Source }), 0), false);
            log.Commence();
            foreach (string file in Directory.GetFiles(m_Source, "*.MOV", SearchOption.AllDirectories))
            {
                string hash = hashes != null && hashes.ContainsKey(Path.GetFileName(file)) ? hashes[Path.GetFileName(file)] : Hash(file, HashTypeEnum.xxHash64BE);
                var info = new FileInfo(file);
                log.LogFileExecutionSuccess(file, false, info.CreationTimeUtc, info.LastWriteTimeUtc, file, info.Length, new IBusinessLogic.Entities.Hash.HashValues
                {
                    CopyReadHash = hash, CopyWriteHash = hash, VerificationSourceHash = hash, VerificationDestinationHash = hash
                });
            }
            File.Delete(log.Finish(m_Source, new HashSet<string>(), false));
        }

        private static string Hash(string file, HashTypeEnum hashType)
        {
            using (var algorithm = IOLogic.GetHashAlgoritm(hashType))
            {
                return BitConverter.ToString(algorithm.ComputeHash(File.ReadAllBytes(file))).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// The transfer log of the transfer to this destination, the first or a later one.
        /// </summary>
        private static string TransferLog(ITransfer transfer, int run = 0)
        {
            return Directory.GetFiles(ExecutionLog.TransferLogDayFolder).Select(File.ReadAllText).Where(log => log.Contains(transfer.FinalDestinationRoot)).OrderBy(log => log.Contains("Skipped items")).ElementAt(run);
        }

        #endregion

        [Fact]
        public void FolderTreeGoesToTwoDestinationsWithLogsAndHashLists()
        {
            List<ITransfer> transfers = Run(NewPlan(Destination("Backup1"), Destination("Backup2")));

            foreach (ITransfer transfer in transfers)
            {
                Assert.Equal(JobStatus.Completed, transfer.Status);
                Assert.Equal(Path.Combine(transfer.DestinationNode.Path, "A001"), transfer.FinalDestinationRoot);
                Assert.Equal(File.ReadAllBytes(Path.Combine(m_Source, "C001.MOV")), File.ReadAllBytes(Path.Combine(transfer.FinalDestinationRoot, "C001.MOV")));
                Assert.Equal(File.ReadAllBytes(Path.Combine(m_Source, "CLIPS", "C002.MOV")), File.ReadAllBytes(Path.Combine(transfer.FinalDestinationRoot, "CLIPS", "C002.MOV")));
                Assert.Contains("Status: Completed", TransferLog(transfer));
                // Without a licence the hash list is the legacy MHL file.
                Assert.Contains("C002.MOV", File.ReadAllText(Directory.GetFiles(transfer.FinalDestinationRoot, "*.mhl").Single()));
                Assert.True(transfer.TransferLogAvailable);
            }
            Assert.Equal(2, m_Events.Count(name => name == "CopyOperationCompleted"));
        }
    

        [Fact]
        public void HashListHoldsTheRealMd5OfEachFile()
        {
            SettingProvider.Instance.GetSetting("Hashing").SetValue(HashTypeEnum.MD5, "HashType");

            ITransfer transfer = Run(NewPlan(Destination("Backup1"))).Single();

            string mhl = File.ReadAllText(Directory.GetFiles(transfer.FinalDestinationRoot, "*.mhl").Single());
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                string digest = BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(Path.Combine(m_Source, "CLIPS", "C002.MOV")))).Replace("-", string.Empty);
                Assert.Contains("<md5>" + digest + "</md5>", mhl, StringComparison.OrdinalIgnoreCase);
            }
        }

        [Fact]
        public void FreeTransferWithXxHash128EndsCompletedThoughItsLegacyHashListCannotHoldTheType()
        {
            SettingProvider.Instance.GetSetting("Hashing").SetValue(HashTypeEnum.XXHASH_128BITS, "HashType");
            SettingProvider.Instance.HedgeMode = HedgeMode.Free;

            ITransfer transfer = Run(NewPlan(Destination("Backup1"))).Single();

            Assert.Equal(JobStatus.Completed, transfer.Status);
            Assert.Contains("Status: Completed", TransferLog(transfer));
        }

        [Fact]
        public void AscMhlOfAPlainCopyHoldsTheWrittenHashOfEachFile()
        {
            SettingProvider.Instance.LicenseType = LicenseType.Trial;

            ITransfer transfer = Run(NewPlan(Destination("Backup1"))).Single();

            string manifest = File.ReadAllText(Directory.GetFiles(Path.Combine(transfer.FinalDestinationRoot, "ascmhl"), "*.mhl").Single());
            foreach (string file in new[] { "C001.MOV", Path.Combine("CLIPS", "C002.MOV") })
            {
                Assert.Contains(">" + Hash(Path.Combine(m_Source, file), HashTypeEnum.xxHash64BE) + "<", manifest, StringComparison.OrdinalIgnoreCase);
            }
        }

        [Fact]
        public void CheckpointHashesTheSourceAgainstItsAscMhlAndWarnsOfModifiedFiles()
        {
            WriteAscMhl();
            File.WriteAllText(Path.Combine(m_Source, "C001.MOV"), "clip one, changed since");
            File.SetLastWriteTimeUtc(Path.Combine(m_Source, "C001.MOV"), DateTime.UtcNow.AddMinutes(5));
            SettingProvider.Instance.GetSetting("Checkpoint").SetValue(true, "Enabled");

            ITransfer transfer = Run(NewPlan(Destination("Backup1"))).Single();

            Assert.Equal(JobStatus.CompletedWithWarnings, transfer.Status);
            Assert.Equal(File.ReadAllBytes(Path.Combine(m_Source, "CLIPS", "C002.MOV")), File.ReadAllBytes(Path.Combine(transfer.FinalDestinationRoot, "CLIPS", "C002.MOV")));
            Assert.Equal("clip one, changed since", File.ReadAllText(Path.Combine(transfer.FinalDestinationRoot, "C001.MOV")));
            string warningLog = File.ReadAllText(Directory.GetFiles(ExecutionLog.WarningLogDayFolder).Single());
            Assert.Contains("C001.MOV", warningLog);
            Assert.DoesNotContain("C002.MOV", warningLog);
        }

        [Fact]
        public void CheckpointFailsAnUnchangedFileWhoseHashDiffersFromTheAscMhl()
        {
            WriteAscMhl(new Dictionary<string, string> { { "C002.MOV", "0123456789ABCDEF" } });
            SettingProvider.Instance.GetSetting("Checkpoint").SetValue(true, "Enabled");

            ITransfer transfer = Run(NewPlan(Destination("Backup1"))).Single();

            Assert.Equal(JobStatus.Error, transfer.Status);
            Assert.Equal(TransferJobFailureReason.VERIFICATIONFAILED, transfer.FailureReason);
            Assert.Contains("Status: Failed (#2)" + Environment.NewLine + "Failed verification - Inconsistent Source read detected. (MHL checksum mismatch)", TransferLog(transfer));
        }
    
        [Fact]
        public void CopiesCompleteWithReadOrWriteHashingOff()
        {
            foreach (string hashing in new[] { "ReadHashing", "WriteHashing" })
            {
                SettingProvider.Instance.GetSetting("Hashing").SetValue(false, hashing);
                try
                {
                    ITransfer transfer = Run(NewPlan(Destination(hashing))).Single();

                    Assert.Equal(JobStatus.Completed, transfer.Status);
                    Assert.Equal(File.ReadAllBytes(Path.Combine(m_Source, "CLIPS", "C002.MOV")), File.ReadAllBytes(Path.Combine(transfer.FinalDestinationRoot, "CLIPS", "C002.MOV")));
                }
                finally
                {
                    SettingProvider.Instance.GetSetting("Hashing").SetValue(true, hashing);
                }
            }
        }

        [Fact]
        public void SecondTransferToTheSameDestinationSkipsTheIdenticalFiles()
        {
            string backup = Destination("Backup1");
            Run(NewPlan(backup));
            File.WriteAllText(Path.Combine(m_Source, "C003.MOV"), "clip three");

            ITransfer transfer = Run(NewPlan(backup)).Single();

            Assert.Equal(JobStatus.Completed, transfer.Status);
            Assert.Equal(3000008, transfer.TotalBytesToSkip);
            Assert.Equal("clip three", File.ReadAllText(Path.Combine(transfer.FinalDestinationRoot, "C003.MOV")));
            Assert.False(File.Exists(Path.Combine(transfer.FinalDestinationRoot, "C001 (2).MOV")));
            string log = TransferLog(transfer, 1);
            Assert.Contains("Total Files Transferred: 1", log);
            Assert.Contains("-- Skipped items --", log);
            Assert.Contains("/CLIPS/C002.MOV", log.Substring(log.IndexOf("-- Skipped items --")));
        }

        [Fact]
        public void FreeModeStopsAtTheCapAndEndsLimited()
        {
            using (var sparse = new FileStream(Path.Combine(m_Source, "CLIPS", "C004.MOV"), FileMode.Create))
            {
                sparse.SetLength(1200L * 1024 * 1024);
            }
            SettingProvider.Instance.HedgeMode = HedgeMode.Free;

            ITransfer transfer = Run(NewPlan(Destination("Backup1"))).Single();

            Assert.Equal(JobStatus.CompletedLimited, transfer.Status);
            Assert.Contains("Status: Completed (limited)", TransferLog(transfer));
            Assert.False(File.Exists(Path.Combine(transfer.FinalDestinationRoot, "CLIPS", "C004.MOV")));
        }

        [Fact]
        public void SidecarsAreWrittenBesideEachCopiedFile()
        {
            SettingProvider.Instance.GetSetting("Sidecar").SetValue(true, "MHL");
            SettingProvider.Instance.GetSetting("LogEnabled").SetValue(true);
            SettingProvider.Instance.GetSetting("Iconik").SetValue(true, "Enabled");

            ITransfer transfer = Run(NewPlan(Destination("Backup1"))).Single();

            string copy = Path.Combine(transfer.FinalDestinationRoot, "CLIPS", "C002.MOV");
            for (int i = 0; i < 100 && !(File.Exists(copy + ".mhl") && File.Exists(Path.ChangeExtension(copy, ".json"))); i++)
            {
                Thread.Sleep(50);
            }
            Assert.Contains(Hash(copy, HashTypeEnum.xxHash64BE), File.ReadAllText(copy + ".mhl"), StringComparison.OrdinalIgnoreCase);
            Assert.Contains("A001", File.ReadAllText(Path.ChangeExtension(copy, ".json")));
        }

        [Fact]
        public void TransferCanceledWhileCopyingEndsCanceled()
        {
            using (var sparse = new FileStream(Path.Combine(m_Source, "CLIPS", "C004.MOV"), FileMode.Create))
            {
                sparse.SetLength(3000L * 1024 * 1024);
            }

            ITransfer transfer = Run(NewPlan(Destination("Backup1")), running =>
            {
                for (int i = 0; i < 400 && running.CurrentBytesTransferred == 0; i++)
                {
                    Thread.Sleep(25);
                }
                running.Cancel();
            }).Single();

            Assert.Equal(JobStatus.Canceled, transfer.Status);
            Assert.Contains("Status: Canceled", TransferLog(transfer));
        }

        /// <summary>
        /// Starts a verification or repair job on the thread pool and waits until its status is the one asked for.
        /// </summary>
        private static void RunJob(IJob job, JobStatus until)
        {
            Assert.True(job.Start());
            ThreadPool.QueueUserWorkItem(job.Execute);
            for (int i = 0; i < 400 && job.Status != until; i++)
            {
                Thread.Sleep(25);
            }
            Assert.Equal(until, job.Status);
        }

        [Fact]
        public void VerificationFindsAnAlteredCopyAndTheRepairRewritesItFromTheSource()
        {
            ExecutionLogic.Plan.Plan plan = NewPlan(Destination("Backup1"), Destination("Backup2"));
            ITransfer transfer = Run(plan)[0];
            string copy = Path.Combine(transfer.FinalDestinationRoot, "CLIPS", "C002.MOV");
            DateTime written = File.GetLastWriteTimeUtc(copy);
            using (var stream = new FileStream(copy, FileMode.Open))
            {
                stream.Position = 1000;
                stream.WriteByte(0);
            }
            File.SetLastWriteTimeUtc(copy, written);

            IVerificationJob verification = plan.CreateVerificationJob(transfer);
            var failures = new List<IProcessResult>();
            verification.ExecutionEvent += (sender, eventArgs) =>
            {
                if (eventArgs is VerificationFailedEventArgs failed)
                {
                    failures.Add(failed.VerificationResult);
                }
            };
            RunJob(verification, JobStatus.Finished);

            IProcessResult failure = Assert.Single(failures);
            Assert.Equal(copy, failure.Source);
            byte[] altered = File.ReadAllBytes(copy);
            IRepairJob canceled = plan.CreateRepairJob(verification, failure);
            canceled.DetermineSourceToRepairFrom(new List<Drive> { m_Drive });
            Assert.True(canceled.Start());
            canceled.Cancel();
            canceled.Execute(null);
            Assert.Equal(JobStatus.Canceled, canceled.Status);
            Assert.Equal(altered, File.ReadAllBytes(copy));

            IRepairJob repair = plan.CreateRepairJob(verification, failure);
            repair.DetermineSourceToRepairFrom(new List<Drive> { m_Drive });
            RunJob(repair, JobStatus.Finished);
            Assert.Equal(File.ReadAllBytes(Path.Combine(m_Source, "CLIPS", "C002.MOV")), File.ReadAllBytes(copy));
        }

        [Fact]
        public void VerificationCanceledBeforeItRunsEndsCanceled()
        {
            ExecutionLogic.Plan.Plan plan = NewPlan(Destination("Backup1"));
            IVerificationJob verification = plan.CreateVerificationJob(Run(plan).Single());
            var ended = new List<JobStatus>();
            verification.ExecutionEvent += (sender, eventArgs) => ended.Add(verification.Status);

            Assert.True(verification.Start());
            verification.Cancel();
            verification.Execute(null);

            Assert.Equal(JobStatus.Cancelled, verification.Status);
            Assert.Equal(JobStatus.Cancelled, Assert.Single(ended));
        }

        [Fact]
        public void CheckpointThatRecopiesAllFilesRunsWithLegacyChecksumsInTheWorkflow()
        {
            SettingProvider.Instance.GetSetting("Checkpoint").SetValue(true, "Enabled");
            SettingProvider.Instance.GetSetting("Checkpoint").SetValue(CheckpointMode.AlwaysRecopyAllFiles, "Mode");
            var source = new Node(m_Drive, NodeLocation.SOURCES, new[] { m_Source }) { WorkFlow = new WorkFlowCopy { Name = "Day", LegacyChecksums = new List<HashTypeEnum> { HashTypeEnum.MD5 } } };
            var destination = new DestinationNode(new Node(m_Drive, NodeLocation.DESTINATIONS, new[] { Destination("Backup1") }), 0);

            ITransfer transfer = Run(new ExecutionLogic.Plan.Plan(new List<Tuple<SourceNode, DestinationNode[]>> { Tuple.Create(new SourceNode(source), new[] { destination }) })).Single();

            Assert.Equal(JobStatus.Completed, transfer.Status);
            Assert.Equal(File.ReadAllBytes(Path.Combine(m_Source, "CLIPS", "C002.MOV")), File.ReadAllBytes(Path.Combine(transfer.FinalDestinationRoot, "CLIPS", "C002.MOV")));
        }

        [Fact]
        public void PreSizedFilesWrittenWithoutWriteCacheKeepTheirSize()
        {
            SettingProvider.Instance.GetSetting("IOParameters").SetValue(false, "WriteCache");
            SettingProvider.Instance.GetSetting("IOParameters").SetValue(true, "FileLength");
            try
            {
                foreach (bool checkpoint in new[] { false, true })
                {
                    SettingProvider.Instance.GetSetting("Checkpoint").SetValue(checkpoint, "Enabled");

                    ITransfer transfer = Run(NewPlan(Destination("Backup" + checkpoint))).Single();

                    Assert.Equal(File.ReadAllBytes(Path.Combine(m_Source, "CLIPS", "C002.MOV")), File.ReadAllBytes(Path.Combine(transfer.FinalDestinationRoot, "CLIPS", "C002.MOV")));
                }
            }
            finally
            {
                SettingProvider.Instance.GetSetting("IOParameters").SetValue(true, "WriteCache");
                SettingProvider.Instance.GetSetting("IOParameters").SetValue(false, "FileLength");
            }
        }

        [Fact]
        public void RepairReplacesTheCopyThoughATempFileOfAnEarlierRepairIsLeft()
        {
            ExecutionLogic.Plan.Plan plan = NewPlan(Destination("Backup1"));
            ITransfer transfer = Run(plan)[0];
            string copy = Path.Combine(transfer.FinalDestinationRoot, "CLIPS", "C002.MOV");
            DateTime written = File.GetLastWriteTimeUtc(copy);
            using (var stream = new FileStream(copy, FileMode.Open))
            {
                stream.Position = 1000;
                stream.WriteByte(0);
            }
            File.SetLastWriteTimeUtc(copy, written);
            File.WriteAllText(copy + ".tmp", "left by a repair that was cut short");

            IVerificationJob verification = plan.CreateVerificationJob(transfer);
            var failures = new List<IProcessResult>();
            verification.ExecutionEvent += (sender, eventArgs) =>
            {
                if (eventArgs is VerificationFailedEventArgs failed)
                {
                    failures.Add(failed.VerificationResult);
                }
            };
            RunJob(verification, JobStatus.Finished);
            IRepairJob repair = plan.CreateRepairJob(verification, Assert.Single(failures));
            repair.DetermineSourceToRepairFrom(new List<Drive> { m_Drive });
            RunJob(repair, JobStatus.Finished);

            Assert.Equal(File.ReadAllBytes(Path.Combine(m_Source, "CLIPS", "C002.MOV")), File.ReadAllBytes(copy));
        }
}
}
