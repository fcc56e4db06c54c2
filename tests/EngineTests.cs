using BrateNix;
using BusinessLogic.Engine;
using BusinessLogic.Implementation;
using Connect;
using ConnectServer;
using ExecutionLogging;
using ExecutionLogic.Process;
using IBusinessLogic.Engine;
using IBusinessLogic.Entities.Job;
using IBusinessLogic.Entities.Job.JobEventArgs;
using IBusinessLogic.Entities.Nodes;
using IBusinessLogic.Entities.Plan;
using IBusinessLogic.Entities.WorkFlow;
using IBusinessLogic.Exceptions;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Resources.Types;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Utilities.ExtendedClasses;
using Utilities.FileSystem;
using Utilities.Guids;
using Xunit;

namespace Tests
{
    public class EngineTests : IDisposable
    {
        private readonly string m_Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "EngineTests-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly string m_Source;
        private readonly List<string> m_Mounts = new List<string>();
        private readonly ISFIEngine m_Engine;

        public EngineTests()
        {
            m_Source = Directory.CreateDirectory(Path.Combine(m_Root, "CARD", "A001")).FullName;
            File.WriteAllText(Path.Combine(m_Source, "C001.MOV"), "clip one");
            File.WriteAllBytes(Path.Combine(m_Source, "C002.MOV"), Enumerable.Range(0, 300000).Select(i => (byte)(i * 7)).ToArray());
            // The engine of the program, new for each test; no presets: the organize workflow.
            typeof(LANRINIAEngineProvider).GetField("m_LANRINIAEngine", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            WorkFlowProvider.Instance.LoadWorkFlows(null);
            m_Engine = LANRINIAEngineProvider.Instance;
        }

        public void Dispose()
        {
            m_Engine.CancelAllJobs().Wait();
            m_Mounts.ForEach(mount => Run("umount", mount));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Hedge", true))
            {
                foreach (string name in new[] { "Queuing", "HideDisks", "MixPanelIdentifier" })
                {
                    key?.DeleteValue(name, false);
                }
            }
            foreach (string folder in new[] { ExecutionLog.TransferLogFolder, ExecutionLog.WarningLogFolder })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            SettingProvider.Instance.ClearRecentSources();
            SettingProvider.Instance.ClearRecentDestinations();
            Directory.Delete(m_Root, true);
        }

        #region Helpers

        private string Folder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(m_Root, name)).FullName;
        }

        /// <summary>
        /// A folder of the test folder with a read-only file system mounted on it: a drive of its
        /// own that cannot be written. Needs the right to mount (root).
        /// </summary>
        private string ReadOnlyDrive(string name)
        {
            string folder = Folder(name);
            Assert.True(Run("mount", "-t tmpfs -o ro,size=1m tmpfs " + folder) == 0, "a read-only file system could not be mounted on " + folder);
            m_Mounts.Add(folder);
            return folder;
        }

        private static int Run(string program, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private static bool WaitFor(Func<bool> condition)
        {
            return SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(20));
        }

        private bool AllEnded()
        {
            return m_Engine.Transfers.All(transfer => transfer.EndTime != null) && m_Engine.EngineState == EngineState.IDLE;
        }

        private void AssertCopied(string finalDestinationRoot)
        {
            foreach (string file in Directory.GetFiles(m_Source))
            {
                Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(finalDestinationRoot, Path.GetFileName(file))));
            }
        }

        private void AssertRefused(AsyncObservableCollection<Node> nodeList, InvalidReasonType reason, params string[] paths)
        {
            Assert.False(m_Engine.IsDropAllowed(nodeList, null, paths));
            Assert.Equal(reason, Assert.Throws<InvalidNodeException>(() => m_Engine.HandleDroppedNode(nodeList, null, paths)).Reason);
        }

        #endregion

        [Fact]
        public void DroppedFolderIsTransferredToTwoDroppedFoldersAndReportedToConnect()
        {
            var verified = new List<string>();
            Action<Mixpanel.MixpanelClient, string, object> tracked = (client, name, properties) => { lock (verified) verified.Add(name); };
            Mixpanel.MixpanelClient.Tracked += tracked;
            using (var server = new ConnectApiServer())
            {
                try
                {
                    ConnectTests.Start(server.Address, true);
                    m_Engine.HandleDroppedNode(m_Engine.Sources, null, new[] { m_Source }, "Card A");
                    m_Engine.HandleDroppedNode(m_Engine.Destinations, null, new[] { Folder("Backup1") });
                    m_Engine.HandleDroppedNode(m_Engine.Destinations, null, new[] { Folder("Backup2") });
                    Assert.Null(m_Engine.ValidateTransferPossible());
                    Assert.Equal(2, m_Engine.NewTransfersCount);

                    m_Engine.Transfer();

                    Assert.True(WaitFor(() => m_Engine.Transfers.Count == 2 && AllEnded()), "the transfers did not end");
                    foreach (ITransfer transfer in m_Engine.Transfers)
                    {
                        Assert.Equal(JobStatus.Completed, transfer.Status);
                        AssertCopied(transfer.FinalDestinationRoot);
                        Assert.True(transfer.TransferLogAvailable);
                    }
                    Assert.False(m_Engine.TransferPossible);
                    Assert.Equal(2, m_Engine.FirstActiveTransferIndex);

                    string clientId = ConnectClientProvider.Instance.ClientId;
                    JObject source = null;
                    Assert.True(WaitFor(() => (source = server.GetSources(clientId).SingleOrDefault()) != null));
                    Assert.Equal("Card A", (string)source["name"]);
                    JObject completed = null;
                    Assert.True(WaitFor(() => (completed = server.GetEvents((string)source["id"]).SingleOrDefault(e => (int)e["transfer_state"] == (int)EventState.COMPLETED)) != null), "no completion reached Connect");
                    Assert.Equal(1.0, (double)completed["transfer_progress"]);
                    Assert.Equal("Completed", (string)completed["message"]);
                    // With the setting Hashing/Verification on (its default), each copy was read back by a verification job.
                    Assert.Equal(2, verified.Count(name => name == "DestinationVerifyAndRepair"));
                }
                finally
                {
                    Mixpanel.MixpanelClient.Tracked -= tracked;
                    ConnectTests.CleanUp();
                }
            }
        }
        [Fact]
        public void DropsOfAFileAsDestinationAMissingPathTwoDrivesOrAWriteProtectedDestinationAreRefused()
        {
            string readOnly = ReadOnlyDrive("ReadOnly");

            AssertRefused(m_Engine.Destinations, InvalidReasonType.FILE_AS_DESTINATION, Path.Combine(m_Source, "C001.MOV"));
            AssertRefused(m_Engine.Sources, InvalidReasonType.PATH_DOES_NOT_EXIST, Path.Combine(m_Root, "gone"));
            AssertRefused(m_Engine.Sources, InvalidReasonType.PATHS_ON_DIFFERENT_DRIVES, m_Source, readOnly);
            AssertRefused(m_Engine.Destinations, InvalidReasonType.DRIVE_IS_WRITE_PROTECTED, readOnly);

            Assert.True(m_Engine.IsDropAllowed(m_Engine.Sources, null, new[] { readOnly }));
            Assert.Empty(m_Engine.Sources);
            Assert.Empty(m_Engine.Destinations);
        }

        [Fact]
        public void SourceWaitsForItsReviewUntilTheRequiredFieldIsFilled()
        {
            string presetFolder = Path.Combine(SettingProvider.Instance.HedgeApplicationDataFolder, SettingProvider.PRESETS_FOLDERNAME);
            string preset = Path.Combine(Directory.CreateDirectory(presetFolder).FullName, "TestEngineReview.hedge");
            try
            {
                File.WriteAllText(preset, "[{\"version\":\"1.0\",\"name\":\"Review\",\"sourceReviewElements\":[{\"name\":\"Camera\"}]}]");
                WorkFlowProvider.Instance.LoadWorkFlows("Review");
                Node source = m_Engine.HandleDroppedNode(m_Engine.Sources, null, new[] { m_Source });
                m_Engine.HandleDroppedNode(m_Engine.Destinations, null, new[] { Folder("Backup") });

                m_Engine.Transfer();

                Assert.Same(source, Assert.Single(m_Engine.TransferReviews));
                Assert.Empty(m_Engine.Transfers);
                Assert.True(m_Engine.TransferPossible);

                source.WorkFlow.SourceReview.Fields.Single(field => field.Header == "Camera").SetValue("A cam");
                m_Engine.Transfer();

                Assert.Empty(m_Engine.TransferReviews);
                Assert.True(WaitFor(() => m_Engine.Transfers.Count == 1 && AllEnded()), "the transfer did not end");
                Assert.Equal(JobStatus.Completed, m_Engine.Transfers[0].Status);
                AssertCopied(m_Engine.Transfers[0].FinalDestinationRoot);
            }
            finally
            {
                File.Delete(preset);
                WorkFlowProvider.Instance.LoadWorkFlows(null);
            }
        }

        [Fact]
        public void VerificationFailureOfAJobStartsTheRepairJobOfThePlan()
        {
            m_Engine.HandleDroppedNode(m_Engine.Sources, null, new[] { m_Source });
            m_Engine.HandleDroppedNode(m_Engine.Destinations, null, new[] { Folder("Backup") });
            m_Engine.Transfer();
            Assert.True(WaitFor(() => m_Engine.Transfers.Count == 1 && AllEnded()), "the transfer did not end");
            ITransfer transfer = m_Engine.Transfers[0];
            string copy = Path.Combine(transfer.FinalDestinationRoot, "C002.MOV");
            byte[] damaged = File.ReadAllBytes(copy);
            damaged[1000] ^= 0xFF;
            File.WriteAllBytes(copy, damaged);

            // A verification job of the engine's plan finds the copy changed and tells the engine,
            // as a VerificationJob tells whoever watches it.
            IPlan plan = ((List<IPlan>)typeof(LANRINIAEngineBase).GetField("m_ActivePlans", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_Engine)).Single();
            IVerificationJob verification = plan.Jobs.OfType<IVerificationJob>().Single();
            var failure = new VerificationResultFailure(VerificationFailureReason.NoMatch) { Source = copy, Extension = ".MOV", BytesProcessed = damaged.Length };
            typeof(LANRINIAEngineBase).GetMethod("Job_ExecutionEvent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m_Engine, new object[] { verification, new VerificationFailedEventArgs(failure) });

            IRepairJob repair = plan.Jobs.OfType<IRepairJob>().SingleOrDefault();
            Assert.NotNull(repair);
            Assert.True(WaitFor(() => repair.Status == JobStatus.Finished && m_Engine.EngineState == EngineState.IDLE), "the repair did not finish: " + repair.Status);
            Assert.Equal(File.ReadAllBytes(Path.Combine(m_Source, "C002.MOV")), File.ReadAllBytes(copy));
        }

        [Fact]
        public void ResetHideAndCancelOfNewTransfersAffectOnlyWhatTheyName()
        {
            Node source = m_Engine.HandleDroppedNode(m_Engine.Sources, null, new[] { m_Source });
            m_Engine.HandleDroppedNode(m_Engine.Destinations, null, new[] { Folder("Backup") });
            m_Engine.ResetNodes("sources");
            Assert.Empty(m_Engine.Sources);
            Assert.Single(m_Engine.Destinations);
            Assert.Same(source, Assert.Single(m_Engine.Unused));
            Assert.Equal(NodeLocation.UNUSED, source.Location);

            m_Engine.HandleDroppedNode(m_Engine.Sources, null, new[] { m_Source });
            m_Engine.ResetNodes();
            Assert.Empty(m_Engine.Sources);
            Assert.Empty(m_Engine.Destinations);
            Assert.Single(m_Engine.Unused);

            m_Engine.HideDisk(source.Drive);
            Assert.Empty(m_Engine.Unused);
            Assert.Equal(source.Drive.DriveLetter, SettingProvider.Instance.GetSetting("HideDisks").GetValue<string>());

            // Queued transfers wait for their turn; canceled they end without a file copied.
            SettingProvider.Instance.GetSetting("Queuing").SetValue(QueuingType.AlwaysQueue);
            m_Engine.HandleDroppedNode(m_Engine.Sources, null, new[] { m_Source });
            string backup = Folder("Backup2");
            m_Engine.HandleDroppedNode(m_Engine.Destinations, null, new[] { backup });
            m_Engine.Transfer();
            ITransfer queued = Assert.Single(m_Engine.Transfers);
            Assert.Null(queued.EndTime);
            m_Engine.CancelNewTransfers();
            Assert.Equal(JobStatus.Canceled, queued.Status);
            Assert.NotNull(queued.EndTime);
            Assert.Empty(Directory.GetFiles(backup, "*.MOV", SearchOption.AllDirectories));
            Assert.Contains("Status: Canceled", File.ReadAllText(Directory.GetFiles(ExecutionLog.TransferLogDayFolder).Single()));
        }
        [Fact]
        public void StartListTransfersOnlyThePairsItNames()
        {
            Node source = m_Engine.HandleDroppedNode(m_Engine.Sources, null, new[] { m_Source });
            Node first = m_Engine.HandleDroppedNode(m_Engine.Destinations, null, new[] { Folder("Backup1") });
            m_Engine.HandleDroppedNode(m_Engine.Destinations, null, new[] { Folder("Backup2") });

            m_Engine.Transfer(new List<Guid> { GuidHelper.CombineGuids(source.Identifier, first.Identifier) });

            Assert.True(WaitFor(() => m_Engine.Transfers.Count == 1 && AllEnded()), "the transfer did not end");
            Assert.Equal(first.Identifier, m_Engine.Transfers[0].DestinationNode.Identifier);
            Assert.Equal(1, m_Engine.NewTransfersCount);
            Assert.True(m_Engine.TransferPossible);
        }

        [Fact]
        public void DriveMatchesAnAutoSourcePatternByItsNameOrByTheFoldersBelowItsRoot()
        {
            string drive = Folder("Card");
            string clips = Directory.CreateDirectory(Path.Combine(drive, "DCIM", "100CANON")).FullName;
            string matchingPath = null;

            Assert.True(FileFolderHelper.PathMatchesSearchPattern(drive, "UNTITLED", "NOPE;untitled", ref matchingPath));
            Assert.Equal(drive, matchingPath);
            Assert.True(FileFolderHelper.PathMatchesSearchPattern(drive, "UNTITLED", @"UNTITLED\DCIM\1*", ref matchingPath));
            Assert.Equal(clips, matchingPath);
            Assert.True(FileFolderHelper.PathMatchesSearchPattern(drive, "EOS", "dcim", ref matchingPath));
            Assert.Equal(Path.GetDirectoryName(clips), matchingPath);
            Assert.False(FileFolderHelper.PathMatchesSearchPattern(drive, "EOS", @"UNTITLED\DCIM;100CANON", ref matchingPath));
        }
    }
}
