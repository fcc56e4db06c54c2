using BrateNix;
using ExecutionLogging;
using FenleNex.Win.SharedDependencies.MHL;
using FenleNex.Win.SharedDependencies.MHL.XML;
using IBusinessLogic.Entities.Hash;
using IBusinessLogic.Entities.Nodes;
using IBusinessLogic.Entities.WorkFlow;
using Microsoft.Win32;
using Resources.Types;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Utilities.FileSystem;
using Utilities.Formatting;
using Xunit;
using Legacy = FenleNex.Win.SharedDependencies.MHL.Legacy;

namespace Tests
{
    public class ExecutionLoggingTests : IDisposable
    {
        // Canonical (big-endian) xxHash64 of the contents, as ASC MHL records xxh64.
        private const string ClipOne = "clip one", ClipOneXxh64 = "c45255cd6a16e42c";
        private const string ClipTwo = "clip two", ClipTwoXxh64 = "6c97bbc34a342be6";
        private const string HedgeKey = @"HKEY_CURRENT_USER\Software\Hedge";

        private static readonly string NewLine = Environment.NewLine;

        private readonly string m_Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ExecutionLoggingTests-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly string m_Source;
        private readonly string m_Destination;
        private readonly string m_FinalRoot;
        private readonly List<string> m_Logs = new List<string>();
        private readonly Drive m_Drive;

        public ExecutionLoggingTests()
        {
            m_Source = Directory.CreateDirectory(Path.Combine(m_Root, "CARD", "A001")).FullName;
            m_Destination = Path.Combine(m_Root, "Backup");
            m_FinalRoot = Directory.CreateDirectory(Path.Combine(m_Destination, "A001")).FullName;
            File.WriteAllText(Path.Combine(m_Source, "C001.MOV"), ClipOne);
            File.WriteAllText(Path.Combine(m_Source, "C002.MOV"), ClipTwo);
            File.WriteAllText(Path.Combine(m_Source, "S001.WAV"), "sound");
            File.WriteAllText(Path.Combine(m_Source, ".hidden"), "hidden");
            File.SetLastWriteTimeUtc(Path.Combine(m_Source, "C001.MOV"), new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc));
            m_Drive = new Drive(Path.GetPathRoot(m_Root), false);
        }

        public void Dispose()
        {
            m_Logs.Where(File.Exists).ToList().ForEach(File.Delete);
            foreach (string folder in m_Logs.Where(log => log != null).Select(Path.GetDirectoryName).Distinct()
                .Concat(new[] { ExecutionLog.TransferLogFolder, ExecutionLog.WarningLogFolder, ExecutionLog.IntegrationsLogFolder }))
            {
                if (Directory.Exists(folder) && !Directory.EnumerateFileSystemEntries(folder).Any())
                {
                    Directory.Delete(folder);
                }
            }
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Hedge", true))
            {
                key.DeleteValue("LogEnabled", false);
                key.DeleteValue("MHL", false);
                key.DeleteValue("ExtraLogLocation", false);
                foreach (string detail in new[] { "Enabled", "Project", "Destinations", "WatchFolder" })
                {
                    key.DeleteValue("Scratch" + detail, false);
                }
            }
            Registry.ClassesRoot.DeleteSubKeyTree("ARRIRAW", false);
            Directory.Delete(m_Root, true);
        }

        #region Helpers

        /// <summary>
        /// A run with these settings.
        /// </summary>
        private static void Settings(bool logEnabled, MHLType mhl = MHLType.ASCMHL)
        {
            SettingProvider.Instance.GetSetting("LogEnabled").SetValue(logEnabled);
            SettingProvider.Instance.GetSetting("MHL").SetValue(mhl);
        }

        /// <summary>
        /// The log of a transfer of the card folder to the backup folder, made as TransferJob makes
        /// it: the hash list kind follows the MHL setting (TransferJob also gives a Free licence the legacy list).
        /// </summary>
        private ExecutionLog NewLog(HashTypeEnum hashType, LicenseState licenseState = LicenseState.LICENSED, HedgeMode hedgeMode = HedgeMode.FULL)
        {
            var source = new Node(m_Drive, NodeLocation.SOURCES, new[] { m_Source }) { WorkFlow = new WorkFlowCopy { Name = "Day", HashType = hashType } };
            var destination = new Node(m_Drive, NodeLocation.DESTINATIONS, new[] { m_Destination });
            bool legacyMhl = SettingProvider.Instance.GetSetting("MHL").GetValue<MHLType>() == MHLType.Disabled;

            var log = new ExecutionLog(licenseState, hedgeMode, new SourceNode(source), new DestinationNode(destination, 0), legacyMhl);
            log.Commence();
            return log;
        }

        /// <summary>
        /// Copies the file into the final root and logs it as a transfer does after a copy that read,
        /// wrote and verified the same hash.
        /// </summary>
        private string Copy(ExecutionLog log, string name, string hash, bool hidden = false, string checkpointHash = null)
        {
            string source = Path.Combine(m_Source, name);
            string destination = Path.Combine(m_FinalRoot, name);
            File.Copy(source, destination, true);
            var info = new FileInfo(source);
            log.LogFileExecutionSuccess(source, hidden, info.CreationTimeUtc, info.LastWriteTimeUtc, destination, info.Length, new HashValues
            {
                CheckpointHash = checkpointHash,
                CopyReadHash = hash,
                CopyWriteHash = hash,
                VerificationSourceHash = hash,
                VerificationDestinationHash = hash
            });
            return destination;
        }

        private void LogFailed(ExecutionLog log, string name, CopyFileFailureReason reason, string message, bool warning)
        {
            string source = Path.Combine(m_Source, name);
            if (warning)
            {
                log.LogFileExecutionWarning(source, false, DateTime.UtcNow, DateTime.UtcNow, Path.Combine(m_FinalRoot, name), 8, new HashValues(), reason, message);
            }
            else
            {
                log.LogFileExecutionFailure(source, false, DateTime.UtcNow, DateTime.UtcNow, Path.Combine(m_FinalRoot, name), 8, new HashValues(), reason, message);
            }
        }

        /// <summary>
        /// Finishes the log and returns the text of the transfer log.
        /// </summary>
        private string Finish(ExecutionLog log, bool transferLimited = false)
        {
            string transferLog = log.Finish(m_FinalRoot, new HashSet<string>(), transferLimited);
            m_Logs.Add(transferLog);
            m_Logs.Add(log.GetWarningLog(out _, out _, out _));
            return File.ReadAllText(transferLog);
        }

        /// <summary>
        /// The ASC MHL history of the final root, read as a transfer job reads a source.
        /// </summary>
        private Dictionary<string, FenleNex.Win.SharedDependencies.MHL.Interfaces.IHashType> ReadAscMhl()
        {
            var controller = new MhlController(new CancellationTokenSource(), m_FinalRoot);
            controller.ProcessMhlHistory(Path.Combine(m_FinalRoot, "ascmhl", "ascmhl_chain.xml"));
            controller.FinalizeMhlProcessing();
            return controller.FileHashes;
        }

        private string EnableScratch(string destinations = null)
        {
            string watch = Directory.CreateDirectory(Path.Combine(m_Root, "Watch")).FullName;
            string program = Path.Combine(m_Root, "Grading.exe");
            File.WriteAllText(program, string.Empty);
            using (RegistryKey command = Registry.ClassesRoot.CreateSubKey(@"ARRIRAW\shell\open\command"))
            {
                command.SetValue(null, "\"" + program + "\" \"%1\"");
            }
            Registry.SetValue(HedgeKey, "ScratchWatchFolder", watch);
            SettingProvider.Instance.GetSetting("Scratch").SetValue(true, "Enabled");
            SettingProvider.Instance.GetSetting("Scratch").SetValue("Show", "Project");
            SettingProvider.Instance.GetSetting("Scratch").SetValue(destinations ?? string.Empty, "Destinations");
            return watch;
        }

        #endregion

        #region Job: the reports of a transfer to one destination

        [Fact]
        public void TransferWritesTheTransferLogTheChosenMhlAndAWarningLog()
        {
            Settings(logEnabled: true);
            ExecutionLog log = NewLog(HashTypeEnum.xxHash64BE);
            string clip = Copy(log, "C001.MOV", ClipOneXxh64);
            string clip2 = Copy(log, "C002.MOV", ClipTwoXxh64);
            Copy(log, ".hidden", "0011223344556677", hidden: true);
            log.LogSkippedExisting(Path.Combine(m_Source, "C003.MOV"), false, Path.Combine(m_FinalRoot, "C003.MOV"), 5);
            log.LogMissingFolder(Path.Combine(m_FinalRoot, "A"));
            log.LogMissingFolder(Path.Combine(m_FinalRoot, "A", "B"));
            log.LogMissingFile(Path.Combine(m_FinalRoot, "C004.MOV"));
            log.LogModifiedFile(clip2);

            string transferLog = log.Finish(m_FinalRoot, new HashSet<string>(), false);
            string warningLog = log.GetWarningLog(out int missingFolders, out int missingFiles, out int modifiedFiles);
            m_Logs.Add(transferLog);
            m_Logs.Add(warningLog);

            Assert.Equal(ExecutionLog.TransferLogDayFolder, Path.GetDirectoryName(transferLog));
            string text = File.ReadAllText(transferLog);
            Assert.Contains("Source: " + m_Drive.VolumeName + " " + m_Source + NewLine, text);
            Assert.Contains("Preset: Day" + NewLine, text);
            Assert.Contains("Total Files Transferred: 3 (1 hidden)" + NewLine + "Total Size: 22 bytes (22 Bytes)", text);
            Assert.Contains("Hash type: xxHash64BE" + NewLine + "Checkpoint mode: Off", text);
            Assert.Contains("Total Files already on Destination: 1" + NewLine, text);
            Assert.Contains("Status: Completed" + NewLine, text);
            Assert.Contains("#1: C001.MOV" + NewLine + "Path: " + Path.DirectorySeparatorChar + "C001.MOV" + NewLine + "Size: 8 bytes" + NewLine
                + "Source hash: " + ClipOneXxh64 + NewLine + "Copy hash:   " + ClipOneXxh64, text);
            Assert.Contains("-- Transferred hidden files --" + NewLine + NewLine + "#4: .hidden", text);
            Assert.Equal(text, File.ReadAllText(Directory.GetFiles(Path.Combine(m_Destination, "Transfer Logs")).Single()));

            var hashes = ReadAscMhl();
            Assert.Equal(new[] { clip, clip2 }, hashes.Keys.OrderBy(key => key));
            Assert.Equal(ClipOneXxh64, ((HashType)hashes[clip]).xxh64.Value);
            Assert.Equal(ActionAttributeType.original, ((HashType)hashes[clip]).xxh64.action);
            Assert.Equal("transfer", XDocument.Load(Directory.GetFiles(Path.Combine(m_FinalRoot, "ascmhl"), "*.mhl").Single())
                .Descendants(XName.Get("process", "urn:ASC:MHL:v2.0")).Single().Value);
            Assert.Empty(Directory.GetFiles(m_FinalRoot, "*.mhl"));

            Assert.Equal(ExecutionLog.WarningLogDayFolder, Path.GetDirectoryName(warningLog));
            Assert.Equal(new[] { 1, 1, 1 }, new[] { missingFolders, missingFiles, modifiedFiles });
            string warnings = File.ReadAllText(warningLog);
            Assert.Contains("Modified files:" + NewLine + "- " + clip2 + NewLine, warnings);
            Assert.Contains("Missing files:" + NewLine + "- " + Path.Combine(m_FinalRoot, "C004.MOV") + NewLine, warnings);
            Assert.Contains("Missing folders:" + NewLine + "- " + Path.Combine(m_FinalRoot, "A", "B") + NewLine, warnings);
        }

        [Fact]
        public void LegacyMhlIsReadBackWithItsHashesSizeAndDates()
        {
            Settings(logEnabled: true, mhl: MHLType.Disabled);
            ExecutionLog log = NewLog(HashTypeEnum.xxHash64);
            string clip = Copy(log, "C001.MOV", ClipOneXxh64.ConvertEndianess());
            string hidden = Copy(log, ".hidden", "0011223344556677", hidden: true);
            DateTime finished = DateTime.UtcNow;
            Finish(log);

            string mhl = Directory.GetFiles(m_FinalRoot, "*.mhl").Single();
            var controller = new MhlController(new CancellationTokenSource(), m_FinalRoot);
            controller.ProcessSingleManifest(mhl);
            controller.FinalizeMhlProcessing();

            var hash = (Legacy.Hash)controller.FileHashes[clip];
            Assert.Equal(ClipOneXxh64.ConvertEndianess(), hash.Xx64Hash);
            Assert.Equal(ClipOneXxh64, hash.Xx64HashBE);
            Assert.Equal(8, hash.Size);
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc), hash.LastModificationDate.ToUniversalTime());
            Assert.InRange(hash.HashDate.ToUniversalTime(), finished.AddMinutes(-1), finished);
            Assert.Equal("7766554433221100", ((Legacy.Hash)controller.FileHashes[hidden]).Xx64HashBE);

            var list = XmlUtils.Load<Legacy.MediaHashList>(mhl);
            Assert.Equal("1.1", list.MhlVersion);
            Assert.Equal(m_FinalRoot, list.HedgeDetails.RootPath);
            Assert.InRange(list.Creator.Finished.ToUniversalTime(), finished, DateTime.UtcNow);
            Assert.False(Directory.Exists(Path.Combine(m_FinalRoot, "ascmhl")));
        }

        [Fact]
        public void CanceledAndFailedTransfersWriteTheirStatusAndNoHashListWithoutLogging()
        {
            Settings(logEnabled: false);
            ExecutionLog canceled = NewLog(HashTypeEnum.MD5);
            Copy(canceled, "C001.MOV", "md5");
            canceled.LogCanceled();
            Assert.Contains("Status: Canceled" + NewLine, Finish(canceled));

            ExecutionLog failed = NewLog(HashTypeEnum.MD5);
            Copy(failed, "C001.MOV", "md5");
            LogFailed(failed, "C002.MOV", CopyFileFailureReason.IOERROR, "The disk is full." + NewLine, false);
            Assert.Contains("Status: Failed (#2)" + NewLine + "The disk is full." + NewLine, Finish(failed));

            Assert.False(Directory.Exists(Path.Combine(m_Destination, "Transfer Logs")));
            Assert.Empty(Directory.GetFiles(m_FinalRoot, "*.mhl"));
            Assert.False(Directory.Exists(Path.Combine(m_FinalRoot, "ascmhl")));
        }

        #endregion

        #region Job: the grading application's watch folder

        [Fact]
        public void ScratchXmlGoesToTheWatchFolderOnlyWhenTheIntegrationIsEnabled()
        {
            Settings(logEnabled: false);
            string watch = EnableScratch();
            ExecutionLog log = NewLog(HashTypeEnum.xxHash64BE);
            string clip = Copy(log, "C001.MOV", ClipOneXxh64);
            Copy(log, "S001.WAV", "0011223344556677");
            Finish(log);

            string xml = Directory.GetFiles(watch).Single();
            Assert.Matches(@"^Hedge_insert_\d{14}_A001_Backup\.xml$", Path.GetFileName(xml));
            XElement commands = XDocument.Load(xml).Root;
            Assert.Equal(Path.Combine(ExecutionLog.IntegrationsLogFolder, "scratchlog.txt"), (string)commands.Attribute("logfile"));
            XElement command = commands.Element("command");
            Assert.Equal(new[] { "insert", "Show", Path.GetFileNameWithoutExtension(xml) },
                new[] { (string)command.Attribute("action"), (string)command.Attribute("project"), (string)command.Attribute("command_id") });
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), (string)command.Descendants("group").Single().Attribute("name"));
            Assert.Equal("A001", (string)command.Descendants("construct").Single().Attribute("name"));
            XElement shot = command.Descendants("slot").Single().Descendants("shot").Single();
            Assert.Equal(new[] { clip, "C001", "xxhash64be", ClipOneXxh64 },
                new[] { shot.Element("file").Value, shot.Element("name").Value, shot.Descendants("key").Single().Value, shot.Descendants("value").Single().Value });

            SettingProvider.Instance.GetSetting("Scratch").SetValue(false, "Enabled");
            ExecutionLog disabled = NewLog(HashTypeEnum.xxHash64BE);
            Copy(disabled, "C001.MOV", ClipOneXxh64);
            Finish(disabled);
            Assert.Single(Directory.GetFiles(watch));
        }

        [Fact]
        public void ScratchXmlFollowsTheDestinationPatternAndAMissingWatchFolderIsSkipped()
        {
            Settings(logEnabled: false);
            string watch = EnableScratch("Elsewhere;Other*");
            ExecutionLog elsewhere = NewLog(HashTypeEnum.MD5);
            Copy(elsewhere, "C001.MOV", "md5");
            Finish(elsewhere);
            Assert.Empty(Directory.GetFiles(watch));

            SettingProvider.Instance.GetSetting("Scratch").SetValue("Elsewhere;Back*", "Destinations");
            ExecutionLog matching = NewLog(HashTypeEnum.MD5);
            Copy(matching, "C001.MOV", "md5");
            Finish(matching);
            Assert.Single(Directory.GetFiles(watch));

            Directory.Delete(watch, true);
            ExecutionLog missing = NewLog(HashTypeEnum.MD5);
            Copy(missing, "C001.MOV", "md5");
            Assert.Contains("Status: Completed", Finish(missing));
            Assert.False(Directory.Exists(watch));
        }

        #endregion

        #region Rules the reports rest on

        [Fact]
        public void StatusIsLimitedOrWarnsAboutUnverifiedAndUncopiedFiles()
        {
            Settings(logEnabled: false);
            ExecutionLog limited = NewLog(HashTypeEnum.MD5, LicenseState.Trial);
            Copy(limited, "C001.MOV", "md5");
            string text = Finish(limited, transferLimited: true);
            Assert.Contains("Status: Completed (limited)" + NewLine, text);
            Assert.Contains(" CREATED WITH HEDGE TRIAL" + NewLine, text);

            ExecutionLog warnings = NewLog(HashTypeEnum.MD5, hedgeMode: HedgeMode.HedgeFree);
            Copy(warnings, "C001.MOV", "md5");
            LogFailed(warnings, "C002.MOV", CopyFileFailureReason.FailedVerification, "The copy does not match.", true);
            LogFailed(warnings, "S001.WAV", CopyFileFailureReason.FileInUse, "The file is in use.", true);
            warnings.LogSkipped(Path.Combine(m_Source, "C003.MOV"), false, CopyFileFailureReason.SourceDoesNotExist, "Gone.");
            text = Finish(warnings);
            Assert.Contains(" CREATED WITH 1 GB MODE" + NewLine, text);
            Assert.Contains("Status: Completed with warnings" + NewLine + "Verification failed (#2)" + NewLine + "Could not copy (#3, #4)" + NewLine, text);
        }

        [Fact]
        public void AscMhlOfAnXxHash64TransferHoldsTheBigEndianHashMarkedOriginalOrVerified()
        {
            Settings(logEnabled: true);
            ExecutionLog log = NewLog(HashTypeEnum.xxHash64);
            string clip = Copy(log, "C001.MOV", ClipOneXxh64.ConvertEndianess());
            string clip2 = Copy(log, "C002.MOV", ClipTwoXxh64.ConvertEndianess(), checkpointHash: ClipTwoXxh64.ConvertEndianess());
            Finish(log);

            var hashes = ReadAscMhl();
            Assert.Equal(ClipOneXxh64, ((HashType)hashes[clip]).xxh64.Value);
            Assert.Equal(ActionAttributeType.original, ((HashType)hashes[clip]).xxh64.action);
            Assert.Equal(ClipTwoXxh64, ((HashType)hashes[clip2]).xxh64.Value);
            Assert.Equal(ActionAttributeType.verified, ((HashType)hashes[clip2]).xxh64.action);
        }

        [Fact]
        public void ReportFilesGetNewNamesAndTheExtraLogLocationACopy()
        {
            Settings(logEnabled: false);
            string extra = Path.Combine(m_Root, "Extra");
            SettingProvider.Instance.GetSetting("ExtraLogLocation").SetValue(extra);
            ExecutionLog first = NewLog(HashTypeEnum.MD5);
            ExecutionLog second = NewLog(HashTypeEnum.MD5);
            string firstLog = first.Finish(m_FinalRoot, new HashSet<string>(), false);
            string secondLog = second.Finish(m_FinalRoot, new HashSet<string>(), false);
            m_Logs.Add(firstLog);
            m_Logs.Add(secondLog);

            Assert.NotEqual(firstLog, secondLog);
            Assert.Equal(2, Directory.GetFiles(extra).Length);
            Assert.Null(first.GetWarningLog(out _, out _, out _));
        }

        [Fact]
        public void HelpersMatchSearchPatternsNameNewFilesAndFormatSizesAndHashes()
        {
            string separator = Path.DirectorySeparatorChar.ToString();
            string card = separator + string.Join(separator, "media", "card", "DCIM", "100");
            Assert.True(FileFolderHelper.MatchesSearchPattern(card, separator + "media" + separator + "card", "UNTITLED", @"NOPE; untitled\dcim"));
            Assert.True(FileFolderHelper.MatchesSearchPattern(card, separator, "DISK", "1?0"));
            Assert.True(FileFolderHelper.MatchesSearchPattern(@"E:\Backups\A001_C001", "E:", "RAID", "A*_*"));
            Assert.True(FileFolderHelper.MatchesSearchPattern(@"E:\Backups", "E:", "RAID", @"E:\Backups"));
            Assert.False(FileFolderHelper.MatchesSearchPattern(@"E:\Backups", "E:", "RAID", @"Backups\Day;B;;"));
            Assert.False(FileFolderHelper.MatchesSearchPattern(@"E:\Backups", "E:", "RAID", null));

            File.WriteAllText(Path.Combine(m_Root, "Log.txt"), string.Empty);
            File.WriteAllText(Path.Combine(m_Root, "Log (2).txt"), string.Empty);
            Assert.Equal(Path.Combine(m_Root, "Log (3).txt"), m_Root.EnsureValidFileName("L\0og.txt"));
            Assert.Equal(Path.Combine(m_Root, "New.txt"), FilenameFormatting.EnsureValidFileName(m_Root, "New.txt"));

            Assert.Equal("1023 bytes", ByteFormatting.FormatAsExplorerFileSize(1023));
            Assert.Equal((1.99).ToString("F2") + " KB", ByteFormatting.FormatAsExplorerFileSize(2047));
            Assert.Equal((12.3).ToString("F1") + " MB", ByteFormatting.FormatAsExplorerFileSize(12900000));
            Assert.Equal("931 GB", ByteFormatting.FormatAsExplorerFileSize(1000000000000));

            Assert.Equal("2c1b0a", "0a1b2c".ConvertEndianess());
            Assert.Null(((string)null).ConvertEndianess());
        }

        #endregion
    }
}
