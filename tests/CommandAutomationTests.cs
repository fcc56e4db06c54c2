using BrateNix;
using BusinessLogic.Engine;
using CommandAutomation;
using ExecutionLogging;
using IBusinessLogic.Engine;
using IBusinessLogic.Entities.Job;
using IBusinessLogic.Entities.Preset;
using IBusinessLogic.Entities.WorkFlow;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Microsoft.Win32;
using Resources.Types;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The arguments of the program and of a second instance, handed to the command automation as
    /// App hands them: AddCommands, ProcessCommands, Owner once the main window stands.
    /// </summary>
    public class CommandAutomationTests : IDisposable
    {
        private const string HedgeKey = @"HKEY_CURRENT_USER\Software\Hedge";
        private static readonly string[] SettingValues = { "FolderFormatPattern", "FolderFormatIncrementer", "DebugLoggingEnabled" };

        private readonly CommandAutomationProvider m_Automation = CommandAutomationProvider.Instance;
        private readonly string m_Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "CommandAutomationTests-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly LicenseType m_LicenseType = SettingProvider.Instance.LicenseType;
        private readonly Dictionary<string, object> m_Settings = SettingValues.ToDictionary(name => name, name => Registry.GetValue(HedgeKey, name, null));
        private readonly Hierarchy m_Hierarchy = (Hierarchy)LogManager.GetRepository();
        private readonly bool m_LogConfigured;
        private readonly MemoryAppender m_CallbackLog = new MemoryAppender();
        private readonly List<string> m_Files = new List<string>();

        public CommandAutomationTests()
        {
            m_LogConfigured = m_Hierarchy.Configured;
            m_Hierarchy.Configured = true;
            CallbackLogger.AddAppender(m_CallbackLog);
        }

        public void Dispose()
        {
            m_Automation.Owner = null;
            lock (Queued)
            {
                Queued.Clear();
            }
            SettingProvider.Instance.LicenseType = m_LicenseType;
            foreach (KeyValuePair<string, object> setting in m_Settings)
            {
                if (setting.Value == null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Hedge", true))
                    {
                        key?.DeleteValue(setting.Key, false);
                    }
                }
                else
                {
                    Registry.SetValue(HedgeKey, setting.Key, setting.Value);
                }
            }
            CallbackLogger.RemoveAppender(m_CallbackLog);
            m_Hierarchy.Configured = m_LogConfigured;
            m_Files.ForEach(File.Delete);
            Directory.Delete(m_Root, true);
        }

        #region Helpers

        private static Logger CallbackLogger => (Logger)LogManager.GetLogger("CallbackLogger").Logger;

        private List<Command> Queued => (List<Command>)typeof(CommandAutomationProvider).GetField("m_Commands", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_Automation);

        private IEnumerable<string> CallbackLog => m_CallbackLog.GetEvents().Select(logged => logged.RenderedMessage);

        private static string Actions(string json)
        {
            return "hedge://actions?json=" + Uri.EscapeDataString(json);
        }

        private string Folder(params string[] names)
        {
            return Directory.CreateDirectory(Path.Combine(new[] { m_Root }.Concat(names).ToArray())).FullName;
        }

        private static string Pattern => SettingProvider.Instance.GetSetting("FolderFormat").GetValue<string>("Pattern");

        #endregion

        [Fact]
        public void SingleCommandLinksBecomeTheirCommandsAndAnUnknownOneIsOnlyLogged()
        {
            m_Automation.AddCommands("hedge://setDestination?path=%2Fmedia%2FBackup%2520A");
            m_Automation.AddCommands("hedge://setSource?paths=[/media/CARD/A001,/media/CARD/A002]&label=Card%20A");
            m_Automation.AddCommands("hedge://reset?type=sources");
            m_Automation.AddCommands("hedge://setFolderFormat?format=%7BYYYY%7D%2F%7BSource%20Name%7D");
            m_Automation.AddCommands("hedge://setIncrementer?incrementer=12");
            m_Automation.AddCommands("hedge://setSomething?path=/media");

            // Without a main window the commands wait in the queue.
            Assert.Collection(Queued,
                command => Assert.Equal("/media/Backup A", Assert.IsType<SetDestination>(command).path),
                command =>
                {
                    Assert.Equal(new[] { "/media/CARD/A001", "/media/CARD/A002" }, Assert.IsType<SetSource>(command).paths);
                    Assert.Equal("Card A", ((SetSource)command).label);
                },
                command => Assert.Equal(new[] { "sources" }, Assert.IsType<Reset>(command).type),
                command => Assert.Equal("{YYYY}/{Source Name}", Assert.IsType<Setfolderformat>(command).format),
                command => Assert.Equal(12, Assert.IsType<Setincrementer>(command).incrementer));
            Assert.Contains("Arguments passed: hedge://setSomething?path=/media", CallbackLog);
        }

        [Fact]
        public void JsonActionsQueueTheirCommandsInOrder()
        {
            m_Automation.AddCommands(Actions("[{\"setSource\":{\"paths\":[\"/media/CARD\"],\"label\":\"A001\"}},{\"setDestination\":{\"path\":\"/media/Backup\"}},{\"addTransfers\":{}}]"));

            Assert.Collection(Queued,
                command =>
                {
                    Assert.Equal(new[] { "/media/CARD" }, Assert.IsType<SetSource>(command).paths);
                    Assert.Equal("A001", ((SetSource)command).label);
                },
                command => Assert.Equal("/media/Backup", Assert.IsType<SetDestination>(command).path),
                command => Assert.IsType<Addtransfers>(command));
        }

        [Fact]
        public void ALinkThatCannotBeReadLeavesTheQueuedCommandsInPlace()
        {
            m_Automation.AddCommands("hedge://setDestination?path=/media/Backup");

            m_Automation.AddCommands(Actions("[{\"setSource\":"));
            m_Automation.AddCommands("hedge://setSource?label=no%20paths");

            Assert.Equal("/media/Backup", Assert.IsType<SetDestination>(Assert.Single(Queued)).path);
        }

        [Fact]
        public void TrialApiCommandsTransferTheSourceAndFreeOnesAreRefused()
        {
            string source = Folder("CARD", "A001");
            File.WriteAllText(Path.Combine(source, "C001.MOV"), "clip one");
            File.WriteAllBytes(Path.Combine(source, "C002.MOV"), Enumerable.Range(0, 200000).Select(i => (byte)(i * 7)).ToArray());
            string backup = Folder("Backup");
            typeof(LANRINIAEngineProvider).GetField("m_LANRINIAEngine", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            WorkFlowProvider.Instance.LoadWorkFlows(null);
            ISFIEngine engine = LANRINIAEngineProvider.Instance;
            try
            {
                SettingProvider.Instance.LicenseType = LicenseType.Trial;
                m_Automation.Owner = new DependencyObject();

                m_Automation.AddCommands(Actions("[{\"setSource\":{\"paths\":[\"" + source + "\"],\"label\":\"Card A\"}},{\"setDestination\":{\"path\":\"" + backup + "\"}},{\"addTransfers\":{}}]"));
                Assert.True(m_Automation.ProcessCommands());

                Assert.True(SpinWait.SpinUntil(() => engine.Transfers.Count == 1 && engine.Transfers[0].EndTime != null && engine.EngineState == EngineState.IDLE, TimeSpan.FromSeconds(20)), "the transfer did not end");
                ITransfer transfer = engine.Transfers[0];
                Assert.Equal(JobStatus.Completed, transfer.Status);
                Assert.StartsWith(backup, transfer.FinalDestinationRoot);
                foreach (string file in Directory.GetFiles(source))
                {
                    Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(transfer.FinalDestinationRoot, Path.GetFileName(file))));
                }
                Assert.Empty(Queued);

                // With nothing new paired the command starts nothing, and nothing fails.
                m_Automation.AddCommands("hedge://addTransfers");
                Assert.True(m_Automation.ProcessCommands());
                Assert.Single(engine.Transfers);
                Assert.DoesNotContain(CallbackLog, message => message.StartsWith("Exception"));

                SettingProvider.Instance.LicenseType = LicenseType.Free;
                int sources = engine.Sources.Count;
                m_Automation.AddCommands("hedge://setSource?paths=[" + source + "]");
                m_Automation.AddCommands("hedge://addTransfers");
                Assert.True(m_Automation.ProcessCommands());

                Assert.Equal(sources, engine.Sources.Count);
                Assert.Single(engine.Transfers);
                Assert.Equal(2, CallbackLog.Count(message => message == "Contact us at hello@vendor.example to enable your API."));
                Assert.Empty(Queued);
            }
            finally
            {
                engine.CancelAllJobs().Wait();
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Hedge", true))
                {
                    key?.DeleteValue("MixPanelIdentifier", false);
                }
                foreach (string folder in new[] { ExecutionLog.TransferLogFolder, ExecutionLog.WarningLogFolder }.Where(Directory.Exists))
                {
                    Directory.Delete(folder, true);
                }
                SettingProvider.Instance.ClearRecentSources();
                SettingProvider.Instance.ClearRecentDestinations();
            }
        }

        [Fact]
        public void FolderFormatCommandsQueuedAtStartRunOnceTheMainWindowIsSet()
        {
            SettingProvider.Instance.LicenseType = LicenseType.Trial;
            m_Automation.AddCommands("hedge://setFolderFormat?format=%7BSource%20Name%7D_%7BCounter%7D");
            m_Automation.AddCommands("hedge://setIncrementer?incrementer=7");
            Assert.True(m_Automation.ProcessCommands());
            Assert.Equal(2, Queued.Count);

            m_Automation.Owner = new DependencyObject();

            Assert.Equal("{Source Name}_{Counter}", Pattern);
            Assert.Equal("007", SettingProvider.Instance.GetSetting("FolderFormat").GetValue<string>("Incrementer"));
            Assert.Empty(Queued);
        }

        [Fact]
        public void HedgeFileIsCopiedIntoThePresetsFolderAndItsPresetsLoaded()
        {
            string name = "CommandTest-" + Guid.NewGuid().ToString("N") + ".hedge";
            string file = Path.Combine(m_Root, name);
            File.WriteAllText(file, "[{\"name\":\"Imported\",\"folderPattern\":\"{Source Name}\"}]");
            string presetFolder = Path.Combine(SettingProvider.Instance.HedgeApplicationDataFolder, SettingProvider.PRESETS_FOLDERNAME);
            string copy = Path.Combine(presetFolder, name);
            m_Files.Add(copy);

            m_Automation.AddCommands(file);
            Assert.True(m_Automation.ProcessCommands());

            // The workflow list is reloaded on the UI thread, which needs WPF (followed through the code).
            Assert.True(File.Exists(copy));
            Assert.Contains("\"version\": \"1.0\"", File.ReadAllText(copy));
            Assert.Equal("{Source Name}", PresetHelper.LoadPresets(copy).Single(preset => preset.Name == "Imported").FolderPattern);
        }

        [Fact]
        public void ArgumentsOfASecondInstanceReachTheRunningOneThroughThePipe()
        {
            SettingProvider.Instance.LicenseType = LicenseType.Trial;
            m_Automation.Owner = new DependencyObject();

            var secondInstance = new Thread(() => CommandAutomationProvider.SendArgumentsToRunningInstance("hedge://setFolderFormat?format=%7BLabel%7D"));
            secondInstance.Start();
            secondInstance.Join();

            Assert.True(SpinWait.SpinUntil(() => Pattern == "{Label}", TimeSpan.FromSeconds(10)), "the running instance did not run the command");
        }

        [Fact]
        public void DebugSwitchesDebugLoggingOn()
        {
            var logFile = new MemoryAppender { Name = "RollingFileAppender", Threshold = Level.Info };
            m_Hierarchy.Root.AddAppender(logFile);
            try
            {
                m_Automation.AddCommands("hedge://DEBUG");
                Assert.True(m_Automation.ProcessCommands());

                Assert.True(SettingProvider.Instance.GetSetting("DebugLoggingEnabled").GetValue<bool>());
                Assert.Equal(Level.All, logFile.Threshold);
            }
            finally
            {
                m_Hierarchy.Root.RemoveAppender(logFile);
            }
        }

        [Fact]
        public void AHedgeFileThatIsGoneIsProcessedOnceAndLeavesTheQueue()
        {
            m_Automation.AddCommands(Path.Combine(m_Root, "Gone.hedge"));

            Assert.True(m_Automation.ProcessCommands());
            Assert.Empty(Queued);
        }

        [Fact]
        public void CopyLinkKeepsOnlyThePathWhateverTheShowFlagSays()
        {
            m_Automation.AddCommands("hedge://copyToClipboard?path=%22/media/CARD%22&showHedge=True");
            m_Automation.AddCommands("hedge://copyToClipboard?path=%22/media/CARD%22&showhedge=false");

            Assert.Equal(new[] { "/media/CARD", "/media/CARD" }, Queued.Select(command => Assert.IsType<CopyToClipboard>(command).path));
        }
    }
}
