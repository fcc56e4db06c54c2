/*
 * Gathers the outcome of one copy run from a source node to a destination node into one
 * ProcessReport, then hands that report to each report builder when the run ends. The constructor
 * picks the builders: transfer, MHL and warning builders every time, and a scratch builder only
 * when the scratch settings allow it for this destination. Callers call Commence first, then the
 * Log methods while files are handled, then Finish. The Log methods add entries to the report's
 * lists and set its status, and GetWarningLog reads the warning log name that Finish stored.
 */
#region Namespaces

using System;
using ExecutionLogging.Interfaces;
using Resources.Types;
using IBusinessLogic.Entities.Hash;
using ExecutionLogging.TXT;
using ExecutionLogging.Scratch;
using ExecutionLogging.MHL;
using BrateNix;
using IBusinessLogic.Entities.Nodes;
using log4net;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LongPath;
using Utilities.FileSystem;

#endregion

namespace ExecutionLogging
{
    public class ExecutionLog : IExecutionLog
    {
        #region Fields & Properties

        /// <summary>
        /// One logger for the type, taken from the declaring type of the running method by
        /// reflection.
        /// </summary>
        private static readonly ILog
            m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Static, so every ExecutionLog instance shares it and Finish calls from different
        /// instances run one at a time; the Log methods do not take it.
        /// </summary>
        private static readonly object m_Lock = new object();
        private readonly ProcessReport m_ProcessReport;
        /// <summary>
        /// Finish walks this list in the order the constructor adds to it: transfer, MHL, warning,
        /// then scratch if it was added.
        /// </summary>
        private readonly List<IReportBuilder> m_ReportImplementations = new List<IReportBuilder>();
        /// <summary>
        /// Set only inside Finish, so GetWarningLog returns null until Finish has run.
        /// </summary>
        private string m_WarningLogFileName;
        public static string TransferLogFolder
        {
            get
            {
                return Path.Combine(SettingProvider.Instance.HedgeApplicationDataFolder, "Transfer Logs");
            }
        }
        /// <summary>
        /// Each read uses the current local time, so a run that crosses midnight can get two
        /// different folders, while the report's own timestamps are in UTC.
        /// </summary>
        public static string TransferLogDayFolder
        {
            get
            {
                DateTime now = DateTime.Now;
                // D4 and D2 zero-pad year, month and day to four, two and two digits, so the
                // folder names sort by date.
                return Path.Combine(TransferLogFolder, string.Format("{0:D4}-{1:D2}-{2:D2}", now.Year, now.Month, now.Day));
            }
        }
        public static string WarningLogFolder
        {
            get
            {
                return Path.Combine(SettingProvider.Instance.HedgeApplicationDataFolder, "Warning Logs");
            }
        }
        public static string WarningLogDayFolder
        {
            get
            {
                DateTime now = DateTime.Now;
                return Path.Combine(WarningLogFolder, string.Format("{0:D4}-{1:D2}-{2:D2}", now.Year, now.Month, now.Day));
            }
        }
        public static string IntegrationsLogFolder
        {
            get
            {
                return Path.Combine(SettingProvider.Instance.HedgeApplicationDataFolder, "Integrations Logs");
            }
        }

        public string DestinationFolder { get; set; }

        #endregion

        #region Constructors
        #endregion

        #region Public Methods

        public ExecutionLog(LicenseState licenseState, HedgeMode hedgeMode, SourceNode sourceNode,
            DestinationNode destinationNode, bool legacyMhl)
        {
            m_ProcessReport = new ProcessReport(sourceNode, destinationNode);

            // The destination folder is made before any builder is constructed, with the path
            // first made absolute through DirectoryInfo.
            Utilities.FileSystem.FileFolderHelper.CreateFolderIfNotExists(new DirectoryInfo(destinationNode.Path).FullName);

            m_ReportImplementations.Add(new TransferLogBuilder(licenseState, hedgeMode, sourceNode, destinationNode));

            m_ReportImplementations.Add(new MhlLogBuilder(licenseState, hedgeMode, legacyMhl, sourceNode, destinationNode));

            m_ReportImplementations.Add(new WarningLogBuilder(licenseState, hedgeMode, sourceNode, destinationNode));

            var scratchSettings = SettingProvider.Instance.GetSetting("Scratch");
            // Scratch is added only when all three checks pass: the feature is enabled, the
            // install location is non-null and exists as a file, and the destination qualifies.
            if (scratchSettings.GetValue<bool>("Enabled"))
            {
                var scratchInstallLocation = scratchSettings.GetValue<string>("InstallLocation");
                if (scratchInstallLocation != null && File.Exists(scratchInstallLocation))
                {
                    var scratchDestinations = scratchSettings.GetValue<string>("Destinations");
                    // With no Destinations pattern, only the destination with Index 0 qualifies.
                    // With a pattern, the destination qualifies when FileFolderHelper matches it
                    // against the path, drive letter and volume name. For example, an empty
                    // pattern and Index 1 adds no scratch builder.
                    if ((string.IsNullOrEmpty(scratchDestinations) && destinationNode.Index == 0) || 
                            FileFolderHelper.MatchesSearchPattern(destinationNode.Path, destinationNode.Drive.DriveLetter, destinationNode.Drive.VolumeName, scratchDestinations))
                    {
                        m_ReportImplementations.Add(new ScratchBuilder(licenseState, hedgeMode, sourceNode, destinationNode));
                    }
                }
            }

        }
        public void Commence()
        {
            // Stored in UTC and later compared with Finished, which is also set in UTC.
            m_ProcessReport.Started = DateTime.UtcNow;
            m_Logger.DebugFormat($"Commence Called {m_ProcessReport.Started}");
        }

        public string Finish(string destinationRootFolder, HashSet<string> ascmhlScopes, bool transferLimited)
        {
            var transferLogFileName = string.Empty;

            // Held across the whole write so that status edits and report writing cannot
            // interleave with another instance's Finish.
            lock (m_Lock)
            {
                m_ProcessReport.Finished = DateTime.UtcNow;
                m_Logger.DebugFormat($"Finish Called {m_ProcessReport.Finished}");

                // Only a plain SUCCESS becomes SUCCESS_LIMITED. FAILED, WARNINGS, CANCELED and
                // NONE pass through unchanged even when the transfer was limited.
                if (m_ProcessReport.Status == ReportStatus.SUCCESS && transferLimited)
                {
                    m_ProcessReport.Status = ReportStatus.SUCCESS_LIMITED;
                }

                foreach (var report in m_ReportImplementations)
                {
                    if (report is TransferLogBuilder)
                    {
                        // Its return value becomes the method's result. If no transfer builder
                        // were in the list, the result would stay an empty string.
                        transferLogFileName = report.WriteReport(m_ProcessReport, destinationRootFolder, SettingProvider.Instance.GetSetting("LogEnabled").GetValue<bool>(), null);
                    }
                    else if (report is WarningLogBuilder)
                    {
                        // The warning builder always gets false and null scopes instead of the
                        // LogEnabled setting and ascmhlScopes, and its returned name is kept for
                        // GetWarningLog.
                        m_WarningLogFileName = report.WriteReport(m_ProcessReport, destinationRootFolder, false, null);
                    }
                    else
                    {
                        // MHL and scratch builders get the LogEnabled setting and the ascmhl
                        // scopes.
                        report.WriteReport(m_ProcessReport, destinationRootFolder, SettingProvider.Instance.GetSetting("LogEnabled").GetValue<bool>(), ascmhlScopes);
                    }
                }
            }
            return transferLogFileName;
        }

        /// <summary>
        /// Records a success with no error message and leaves the report status as it is.
        /// </summary>
        public void LogFileExecutionSuccess(string sourceFileName, bool hidden, DateTime creationTimeUtc, DateTime lastWriteTimeUtc,
                                            string destinationFileName, long bytesProcessed, HashValues hashValues, bool Retry = false)
        {
            LogSucces(sourceFileName, hidden, creationTimeUtc, lastWriteTimeUtc, destinationFileName, bytesProcessed, hashValues, null, Retry);
        }

        public void LogFileExecutionFailure(string sourceFileName, bool hidden, DateTime creationTimeUtc, DateTime lastWriteTimeUtc,
                                            string destinationFileName, long bytesProcessed, HashValues hashValues,
                                            CopyFileFailureReason executionFailure, string errorMessage, bool Retry = false)
        {
            // The entry is added first. FAILED then overwrites any earlier status, including
            // WARNINGS and CANCELED.
            LogFailure(sourceFileName, hidden, creationTimeUtc, lastWriteTimeUtc, destinationFileName, bytesProcessed, hashValues, executionFailure, errorMessage, Retry);
            m_ProcessReport.Status = ReportStatus.FAILED;
        }

        public void LogFileExecutionWarning(string sourceFileName, bool hidden, DateTime creationTimeUtc, DateTime lastWriteTimeUtc,
                                            string destinationFileName, long bytesProcessed, HashValues hashValues,
                                            CopyFileFailureReason executionFailure, string errorMessage, bool Retry = false)
        {
            // Adds the same kind of entry as a failure, but the status change below is weaker.
            LogFailure(sourceFileName, hidden, creationTimeUtc, lastWriteTimeUtc, destinationFileName, bytesProcessed, hashValues, executionFailure, errorMessage, Retry);
            // WARNINGS replaces only NONE, so it never lowers FAILED or CANCELED.
            if (m_ProcessReport.Status == ReportStatus.NONE)
            {
                m_ProcessReport.Status = ReportStatus.WARNINGS;
            }
        }

        private void LogSucces(string sourceFileName, bool hidden, DateTime creationTimeUtc, DateTime lastWriteTimeUtc,
                                            string destinationFileName, long bytesProcessed, HashValues hashValues, string errorMessage, bool Retry = false)
        {
            // Hidden and visible files go to separate lists, and a retry only touches the list
            // that matches.
            if (hidden)
            {
                // A retry replaces the last entry in the list, on the assumption that it belongs
                // to the file being retried. For example, with 3 entries a retry removes index 2
                // and adds the new one, so the count stays 3. With an empty list nothing is
                // removed.
                if (Retry && m_ProcessReport.HiddenFiles.Count > 0)
                {
                    m_ProcessReport.HiddenFiles.RemoveAt(m_ProcessReport.HiddenFiles.Count - 1);
                }
                m_ProcessReport.HiddenFiles.Add(new ProcessedFile(sourceFileName, destinationFileName,
                                                                  bytesProcessed, creationTimeUtc, lastWriteTimeUtc, hashValues));
            }
            else
            {
                if (Retry && m_ProcessReport.Files.Count > 0)
                {
                    m_ProcessReport.Files.RemoveAt(m_ProcessReport.Files.Count - 1);
                }
                m_ProcessReport.Files.Add(new ProcessedFile(sourceFileName, destinationFileName, bytesProcessed, creationTimeUtc, lastWriteTimeUtc,
                    hashValues));
            }
        }

        /// <summary>
        /// Same retry-replacement rule as LogSucces, but the entry also carries the failure reason
        /// and the error message.
        /// </summary>
        private void LogFailure(string sourceFileName, bool hidden, DateTime creationTimeUtc, DateTime lastWriteTimeUtc,
                                            string destinationFileName, long bytesProcessed, HashValues hashValues,
                                            CopyFileFailureReason executionFailure, string errorMessage, bool Retry = false)
        {
            if (hidden)
            {
                if (Retry && m_ProcessReport.HiddenFiles.Count > 0)
                {
                    m_ProcessReport.HiddenFiles.RemoveAt(m_ProcessReport.HiddenFiles.Count - 1);
                }
                m_ProcessReport.HiddenFiles.Add(new ProcessedFile(sourceFileName, destinationFileName,
                                                                       bytesProcessed, creationTimeUtc, lastWriteTimeUtc,
                                                                       hashValues, executionFailure, errorMessage));

            }
            else
            {
                if (Retry && m_ProcessReport.Files.Count > 0)
                {
                    m_ProcessReport.Files.RemoveAt(m_ProcessReport.Files.Count - 1);
                }
                m_ProcessReport.Files.Add(new ProcessedFile(sourceFileName, destinationFileName, bytesProcessed, creationTimeUtc, lastWriteTimeUtc, hashValues,
                    executionFailure, errorMessage));
            }
        }

        /// <summary>
        /// Marks the run failed without adding any file entry.
        /// </summary>
        public void LogFailure()
        {
            m_ProcessReport.Status = ReportStatus.FAILED;
        }

        /// <summary>
        /// Sets CANCELED unconditionally. A later file failure can still replace it with FAILED.
        /// </summary>
        public void LogCanceled()
        {
            m_ProcessReport.Status = ReportStatus.CANCELED;
        }

        public void LogSkippedExisting(string sourceFileName, bool hidden, string destinationFileName, long sourceFileSize)
        {
            if (hidden)
            {
                // Skipped existing files get MinValue timestamps and empty hash values, since no
                // copy took place. The status is left unchanged.
                m_ProcessReport.SkippedHiddenFiles.Add(new ProcessedFile(sourceFileName, destinationFileName, sourceFileSize, DateTime.MinValue, DateTime.MinValue, new HashValues()));
            }
            else
            {
                m_ProcessReport.SkippedFiles.Add(new ProcessedFile(sourceFileName, destinationFileName, sourceFileSize, DateTime.MinValue, DateTime.MinValue, new HashValues()));
            }
        }

        /// <summary>
        /// Unlike LogSkippedExisting, this records a reason and a message, a size of 0 and no
        /// destination, and it can raise the status to WARNINGS.
        /// </summary>
        public void LogSkipped(string sourcePath, bool hidden, CopyFileFailureReason reason, string errorMessage)
        {
            if (hidden)
            {
                m_ProcessReport.SkippedHiddenFiles.Add(new ProcessedFile(sourcePath, string.Empty, 0, reason, errorMessage));
            }
            else
            {
                m_ProcessReport.SkippedFiles.Add(new ProcessedFile(sourcePath, string.Empty, 0, reason, errorMessage));
            }

            if (m_ProcessReport.Status == ReportStatus.NONE)
            {
                m_ProcessReport.Status = ReportStatus.WARNINGS;
            }
        }

        public void LogFilteredFile(string sourceFileName, long sourceFileSize)
        {
            // Filtered files are tagged ManuallyFiltered with an empty message and do not change
            // the status.
            m_ProcessReport.FilteredFiles.Add(new ProcessedFile(sourceFileName, string.Empty, sourceFileSize, CopyFileFailureReason.ManuallyFiltered, string.Empty));
        }

        public void LogFilteredFolder(string sourcePath)
        {
            m_ProcessReport.FilteredFolders.Add(sourcePath);
        }

        public void LogMissingFolder(string missingFolder)
        {
            m_ProcessReport.MissingFolders.Add(missingFolder);
        }

        public void LogMissingFile(string missingFile)
        {
            m_ProcessReport.MissingFiles.Add(missingFile);
        }
        public void LogModifiedFile(string modifiedFile)
        {
            m_ProcessReport.ModifiedFiles.Add(modifiedFile);
        }

        public string GetWarningLog(out int missingFolderCount, out int missingFileCount, out int modifiedFileCount)
        {
            // The folder count is the size of the list that WarningLogBuilder returns for copies
            // of the missing-folder and missing-file lists, so it can differ from
            // MissingFolders.Count. The file and modified counts are the raw list counts.
            missingFolderCount = WarningLogBuilder
                .GetOnlyEmptyMissingEndPaths(m_ProcessReport.MissingFolders.ToList(), m_ProcessReport.MissingFiles.ToList()).Count;
            missingFileCount = m_ProcessReport.MissingFiles.Count;
            modifiedFileCount = m_ProcessReport.ModifiedFiles.Count;
            return m_WarningLogFileName;
        }
        #endregion
    }
}
