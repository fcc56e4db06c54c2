/*
 * Writes a plain-text transfer log for a ProcessReport into the day's transfer log folder, then
 * can copy it into the destination and into an extra folder taken from settings. WriteReport
 * drives the run: it writes the header, numbers every file across all lists, writes a status line
 * whose index lists print those numbers, and then writes one block per file for each non-empty
 * section through BuildProcessedFileLog. Numbering must come before the status line and the file
 * blocks, because both print file.Index. Errors while writing or copying are logged and not
 * rethrown, so the returned path comes back even when the log was not fully written.
 */
using System;
using System.Text;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Resources.Types;
using ExecutionLogging.Interfaces;
using Utilities.Enums;
using Utilities.Formatting;
using Utilities.FileSystem;
using BrateNix;
using IBusinessLogic.Entities.Nodes;
using LongPath;
using Path = LongPath.Path;
using FileInfo = LongPath.FileInfo;

namespace ExecutionLogging.TXT
{
    /// <summary>
    /// The report builder for TXT reports based on ProcessReport object
    /// </summary>
    internal class TransferLogBuilder : LogBuilderBase
    {
        /// <summary>
        /// Passes everything to the base class, which holds the license state and mode that
        /// BuildHeader reads to choose a banner.
        /// </summary>
        public TransferLogBuilder(LicenseState LicenseState, HedgeMode hedgeMode, SourceNode sourceNode, DestinationNode destinationNode)
            : base(LicenseState, hedgeMode, sourceNode, destinationNode)
        {
        }
        /// <summary>
        /// Writes the report.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <param name="finaldestinationRootFolder"></param>
        /// <param name="writeToDestinationFolder">True if option to write to destination folder</param>
        /// <param name="mhlScopes">the scopes used in the mhl-report</param>
        /// <returns>Report file name (and filepath)</returns>
        /// <exception cref="ArgumentNullException">If report is null</exception>
        public override string WriteReport(ProcessReport report, string finaldestinationRootFolder, bool writeToDestinationFolder, HashSet<string> mhlScopes = null)
        {
            // This is the only exception that leaves WriteReport; any later failure is caught by
            // the handler below.
            if (report == null)
            {
                throw new ArgumentNullException("The provided report is null");
            }

            // The name comes from BuildFileName with this prefix and extension, then is made valid
            // within the day folder; CopyToFolder calls BuildFileName again for its copies rather
            // than reusing this path.
            string reportFileName = FilenameFormatting.EnsureValidFileName(ExecutionLog.TransferLogDayFolder, BuildFileName("Hedge Log - ", ".txt"));
            m_Logger.DebugFormat("Writing report " + reportFileName);

            // One try covers writing and both copies, so a failure anywhere is only logged, and
            // the method still returns reportFileName.
            try
            {
                // The folder has to exist before StreamWriter opens the path, which creates the
                // file or overwrites an existing one.
                FileFolderHelper.CreateFolderIfNotExists(ExecutionLog.TransferLogDayFolder);
                using (StreamWriter sw = new StreamWriter(reportFileName))
                {
                    // Header
                    sw.Write(BuildHeader(report, finaldestinationRootFolder));

                    // Must run before the status switch, since the index lists read file.Index.
                    // Numbering follows files, skipped, hidden, skipped hidden, filtered, while
                    // sections are written as files, hidden, skipped, skipped hidden, filtered.
                    // With 3 files, 1 skipped and 2 hidden, files get #1 to #3, the skipped one #4
                    // and the hidden ones #5 and #6.
                    ApplyFileIndexing(report);

                    // Status
                    switch (report.Status)
                    {
                        // For a failed run the indexes of failed files follow the status, as in
                        // "Status: <description> (#2, #5)", and then the message of the latest
                        // fatal error goes on its own line when there is one.
                        case ReportStatus.FAILED:
                            sw.WriteLine("Status: " + EnumHelper.GetEnumDescription(report.Status) + BuildFailedIndex(report.Files, report.HiddenFiles));
                            string fatalError = GetFatalError(report.Files, report.HiddenFiles);
                            if (!string.IsNullOrEmpty(fatalError))
                            {
                                sw.WriteLine(fatalError);
                            }
                            break;
                        // For warnings each of the two index lines is written only when it is not
                        // empty, so a warning status can stand alone.
                        case ReportStatus.WARNINGS:
                            sw.WriteLine("Status: " + EnumHelper.GetEnumDescription(report.Status));
                            string verificationFailures = BuildWarningIndexForVerificationFailures(report.Files, report.HiddenFiles);
                            if (!string.IsNullOrEmpty(verificationFailures))
                            {
                                sw.WriteLine(verificationFailures);
                            }
                            string notCopied = BuildWarningIndexForNotCopiedFiles(report.Files, report.HiddenFiles, report.SkippedFiles, report.SkippedHiddenFiles);
                            if (!string.IsNullOrEmpty(notCopied))
                            {
                                sw.WriteLine(notCopied);
                            }
                            break;
                        default:
                            sw.WriteLine("Status: " + EnumHelper.GetEnumDescription(report.Status));
                            break;
                    }

                    // One label per legacy checksum type, padded to 13 characters so the values
                    // line up; a three-character description gives "XXX hash:" of 9 characters
                    // plus 4 spaces. PadRight does not truncate, so longer labels push their value
                    // right. Label i is later paired with value i of each file.
                    string[] legacyChecksums = m_LegacyChecksums.Select(lchs => (EnumHelper.GetEnumDescription(lchs) + " hash:").PadRight(13)).ToArray();

                    // Files
                    if (report.Files.Count() > 0)
                    {
                        sw.Write(BuildHeader("-- Transferred files --"));
                        foreach (ProcessedFile processedFile in report.Files)
                        {
                            // Review values are looked up by the source file name; the variable
                            // stays null when there is no dictionary or no entry, and no review
                            // block is written then.
                            Dictionary<string, string> clipReviewValues = null;
                            if (report.ClipReviewValues != null)
                            {
                                report.ClipReviewValues.TryGetValue(processedFile.FileNameSource, out clipReviewValues);
                            }
                            sw.Write(BuildProcessedFileLog(report.CommonSourcePath, finaldestinationRootFolder, processedFile, legacyChecksums, clipReviewValues));
                        }
                    }

                    // HiddenFiles
                    if (report.HiddenFiles.Count() > 0)
                    {
                        sw.Write(BuildHeader("-- Transferred hidden files --"));
                        foreach (ProcessedFile processedHiddenFile in report.HiddenFiles)
                        {
                            // Hidden files are never given review values.
                            sw.Write(BuildProcessedFileLog(report.CommonSourcePath, finaldestinationRootFolder, processedHiddenFile, legacyChecksums, null));
                        }
                    }

                    // Skipped files
                    if (report.SkippedFiles.Count() > 0)
                    {
                        sw.Write(BuildHeader("-- Skipped items --"));
                        foreach (ProcessedFile skippedProcessedFile in report.SkippedFiles)
                        {
                            // Passing skipped as true leaves out the hash lines for these entries.
                            sw.Write(BuildProcessedFileLog(report.CommonSourcePath, finaldestinationRootFolder, skippedProcessedFile, legacyChecksums, null, true));
                        }
                    }

                    // Skipped hidden files
                    if (report.SkippedHiddenFiles.Count() > 0)
                    {
                        sw.Write(BuildHeader("-- Skipped hidden items --"));
                        foreach (ProcessedFile skippedProcessedHiddenFile in report.SkippedHiddenFiles)
                        {
                            sw.Write(BuildProcessedFileLog(report.CommonSourcePath, finaldestinationRootFolder, skippedProcessedHiddenFile, legacyChecksums, null, true));
                        }
                    }

                    // Filtered files
                    if (report.FilteredFiles.Count() > 0)
                    {
                        sw.Write(BuildHeader("-- Filtered files --"));
                        foreach (ProcessedFile filteredProcessedFile in report.FilteredFiles)
                        {
                            // Filtered files are also written as skipped, so no hashes appear for
                            // them.
                            sw.Write(BuildProcessedFileLog(report.CommonSourcePath, finaldestinationRootFolder, filteredProcessedFile, legacyChecksums, null, true));
                        }
                    }
                }

                // The copy goes into a "Transfer Logs" subfolder of the report's destination; it
                // runs after the using block has closed the writer, so the file is complete.
                if (writeToDestinationFolder)
                {
                    CopyToFolder(Path.Combine(report.Destination, "Transfer Logs"), reportFileName);
                }

                // An empty or whitespace setting means no extra copy is made.
                var extraLogLocation = BrateNix.SettingProvider.Instance.GetSetting("ExtraLogLocation").GetValue<string>();

                if (!string.IsNullOrWhiteSpace(extraLogLocation))
                {
                    CopyToFolder(extraLogLocation, reportFileName);
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("Exception occurred in WriteReport, Message: " + ex.Message);
            }

            return reportFileName;
        }

        /// <summary>
        /// Creates the target folder and copies the finished log under a name built again from the
        /// same prefix and made valid within that folder. Its own try/catch means a failed copy to
        /// one location does not stop the copy to the other.
        /// </summary>
        private void CopyToFolder(string destination, string reportFilename)
        {
            try
            {
                FileFolderHelper.CreateFolderIfNotExists(destination);
                FileInfo reportFileInfo = new FileInfo(reportFilename);
                reportFileInfo.CopyTo(FilenameFormatting.EnsureValidFileName(destination, BuildFileName("Hedge Log - ", ".txt")));
            }
            catch (Exception ex)
            {
                m_Logger.Error("Exception occurred in CopyToDestinationFolder, Message: " + ex.Message);
            }
        }

        #region Building

        /// <summary>
        /// Builds header of the report.
        /// </summary>
        /// <param name="report">The report</param>
        /// <returns>Built header</returns>
        private string BuildHeader(ProcessReport report, string finaldestinationRootFolder)
        {
            // Suffix such as " (2 hidden)" added to the transferred total when hidden files were
            // transferred.
            string transferStats = string.Empty;
            if (report.HiddenFiles.Count() > 0)
                transferStats = string.Format(" ({0} hidden)", report.HiddenFiles.Count());

            // Same suffix for the already-on-destination total, driven by the separate hidden
            // skipped count.
            string skippedStats = string.Empty;
            if (report.SkippedExistingHiddenFileCount > 0)
                skippedStats = string.Format(" ({0} hidden)",
                    report.SkippedExistingHiddenFileCount);
            // Header starts with the base class VersionInfo, followed by two line breaks.
            var header = new StringBuilder(VersionInfo);

            header.AppendLine();
            header.AppendLine();

            // The trial banner wins over the free-mode banner; at most one banner is written.
            if (m_LicenseState == LicenseState.Trial)
            {
                header.AppendLine("-------------------------------------------------");
                header.AppendLine(" CREATED WITH HEDGE TRIAL");
                header.AppendLine(" Get a license: https://shop.example/store/license");
                header.AppendLine("-------------------------------------------------");
                header.AppendLine();
            }
            else if (m_HedgeMode == HedgeMode.HedgeFree)
            {
                header.AppendLine("-------------------------------------------------");
                header.AppendLine(" CREATED WITH 1 GB MODE");
                header.AppendLine(" Get a license: https://shop.example/store/license");
                header.AppendLine("-------------------------------------------------");
                header.AppendLine();
            }

            // A single source goes on one line; otherwise a list follows, each entry with the
            // source volume. With zero sources only "Sources:" is written.
            if (report.Sources.Length == 1)
            {
                header.AppendLine("Source: " + report.SourceVolume + " " + report.Sources[0]);
            }
            else
            {
                header.AppendLine("Sources:");
                foreach (string Source in report.Sources)
                {
                    header.AppendLine("- " + report.SourceVolume + " " + Source);
                }
            }

            // The destination shown is the final root folder passed in, prefixed by the
            // destination volume.
            header.AppendLine("Destination: " + report.DestinationVolume + " " + finaldestinationRootFolder);

            header.AppendLine();

            // The blank line after the preset block is added only when a preset name exists, so
            // review fields printed without a preset are not followed by a blank line.
            if (!string.IsNullOrEmpty(report.PresetName))
            {
                header.AppendLine("Preset: " + report.PresetName);
            }

            if (report.SourceReviewFields != null)
            {
                report.SourceReviewFields.ToList().ForEach(srf =>
                {
                    header.AppendLine(srf.Key + ": " + srf.Value);
                });
            }

            if (!string.IsNullOrEmpty(report.PresetName))
            {
                header.AppendLine();
            }

            // Times are converted to local time before printing.
            header.AppendLine(string.Format("Started: {0}", report.Started.ToLocalTime()));
            header.AppendLine(string.Format("Finished: {0}", report.Finished.ToLocalTime()));
            // Duration is rounded to one decimal, so 12.345 seconds prints as 12.3.
            header.AppendLine(string.Format("Duration: {0} seconds", Math.Round(report.Duration.TotalSeconds, 1)));
            header.AppendLine();

            header.AppendLine(string.Format("Total Files Transferred: {0}{1}", report.TransferredFileCount, transferStats)); //File Count
            header.AppendLine(string.Format("Total Size: {0} ({1} Bytes)", ByteFormatting.FormatAsExplorerFileSize(report.TotalNumberOfBytesTransferred), report.TotalNumberOfBytesTransferred)); //Filesize
            header.AppendLine("Hash type: " + EnumHelper.GetEnumDescription(report.HashType));
            // The checkpoint mode description is shown only when checkpoints are enabled;
            // otherwise "Off".
            header.AppendLine("Checkpoint mode: " + (report.CheckpointEnabled ? EnumHelper.GetEnumDescription(report.CheckpointMode) : "Off"));

            header.AppendLine();

            // The already-on-destination block is written only when some files were skipped as
            // existing.
            if (report.SkippedExistingCount > 0)
            {
                header.AppendLine(string.Format("Total Files already on Destination: {0}{1}", report.SkippedExistingCount, skippedStats)); //File Count
                header.AppendLine(string.Format("Total Size: {0} ({1} Bytes)", ByteFormatting.FormatAsExplorerFileSize(report.TotalNumberOfBytesSkipped), report.TotalNumberOfBytesSkipped)); //Filesize
                header.AppendLine();
            }

            if (report.FilteredFiles.Count > 0)
            {
                header.AppendLine(string.Format("Total Files Filtered: {0}", report.FilteredFiles.Count));
                header.AppendLine();
            }

            return header.ToString();
        }

        /// <summary>
        /// Section title preceded by a blank line, used for every file section.
        /// </summary>
        private string BuildHeader(string headerToBuild)
        {
            StringBuilder header = new StringBuilder();
            header.AppendLine();
            header.AppendLine(headerToBuild);
            return header.ToString();
        }

        /// <summary>
        /// Builds a processed file log.
        /// </summary>
        /// <param name="commonSourcePath">Common source path is cut off from processed file path</param>
        /// <param name="file">Processed file</param>
        /// <param name="legacyChecksums">Checksums</param>
        /// <param name="clipReviewValues">Clip reviews (subclips) and metadata to save in file for each item</param>
        /// <param name="skipped">Set if skipped</param>
        /// <returns>Built processed file log</returns>
        private string BuildProcessedFileLog(string commonSourcePath, string finaldestinationRootFolder, ProcessedFile file, string[] legacyChecksums, Dictionary<string, string> clipReviewValues, bool skipped = false)
        {
            StringBuilder fileLog = new StringBuilder();

            string processedFileName;

            try
            {
                // Takes the file name from the source path; Path.GetFileName can throw
                // ArgumentException, and the fallback then takes the text after the last
                // separator.
                processedFileName = !string.IsNullOrEmpty(file.FileNameSource) ? Path.GetFileName(file.FileNameSource) : string.Empty;
            }
            catch (ArgumentException)
            {
                // For "A\B\c.mov" the last separator is at 3, so Substring(4, 9 - 3 - 1) gives
                // "c.mov"; with no separator LastIndexOf is -1 and the whole string is kept.
                processedFileName = file.FileNameSource.Substring(file.FileNameSource.LastIndexOf(Path.DirectorySeparatorChar) + 1, file.FileNameSource.Length - file.FileNameSource.LastIndexOf(Path.DirectorySeparatorChar) - 1);
            }

            fileLog.AppendLine();
            fileLog.AppendLine(string.Format("#{0}: {1}", file.Index, processedFileName));

            // The path is shown relative: the destination path minus the root folder when
            // FullPathName is set, else the source path minus the common source path. Replace
            // removes every occurrence, not only a leading one.
            if (string.IsNullOrEmpty(file.FullPathName))
            {
                fileLog.AppendLine("Path: " + file.FileNameSource.Replace(commonSourcePath, string.Empty));
            }
            else
            {
                fileLog.AppendLine("Path: " + file.FullPathName.Replace(finaldestinationRootFolder, string.Empty));
            }

            fileLog.AppendLine(string.Format("Size: {0} bytes", file.FileSize));

            // Hashes are written only for files that were not skipped and have no error message.
            if (!skipped && string.IsNullOrEmpty(file.ErrorMessage))
            {
                if (!string.IsNullOrEmpty(file.HashValues.CopyReadHash))
                {
                    fileLog.AppendLine("Source hash: " + file.HashValues.CopyReadHash);
                }

                // The verification destination hash is preferred; the copy write hash is used only
                // when it is null.
                string finalHash = file.HashValues.VerificationDestinationHash ?? file.HashValues.CopyWriteHash; //If verification was enabled the file hash is VDH

                if (!string.IsNullOrEmpty(finalHash))
                {
                    fileLog.AppendLine("Copy hash:   " + finalHash);
                }

                // The loop bound is the number of labels and reads the file's values by the same
                // index, so label i is paired with value i.
                if (file.HashValues.LegacyChecksums?.Length > 0)
                {
                    for (int i = 0; i < legacyChecksums.Length; i++)
                    {
                        fileLog.AppendLine(legacyChecksums[i] + file.HashValues.LegacyChecksums[i]);
                    }
                }
            }
            if (!string.IsNullOrEmpty(file.ErrorMessage))
            {
                // Trailing newline characters are trimmed so AppendLine does not add an extra
                // blank line.
                fileLog.AppendLine(file.ErrorMessage.TrimEnd(Environment.NewLine.ToCharArray()));
            }

            // Review values form their own block after a blank line, one "key: value" line each.
            if (clipReviewValues != null)
            {
                fileLog.AppendLine();
                foreach (KeyValuePair<string, string> kvp in clipReviewValues)
                {
                    fileLog.AppendLine(kvp.Key + ": " + kvp.Value);
                }
            }

            return fileLog.ToString();
        }

        /// <summary>
        /// Get last fatal error reason
        /// </summary>
        /// <param name="processedFiles">Processed files</param>
        /// <param name="processedHiddenFiles">Processed hidden files</param>
        /// <returns>String with reason if fatal error occured, else empty string</returns>
        private string GetFatalError(IList<ProcessedFile> processedFiles, IList<ProcessedFile> processedHiddenFiles)
        {
            // Takes the last failed entry from each list, then returns the trimmed message of
            // whichever has the later ProcessDate. Last() throws when no entry failed; the empty
            // catch turns that into nothing added. If only a visible file failed, its message is
            // returned; if neither list has a failure, the result is empty.
            List<ProcessedFile> processedFilesWithFatalError = new List<ProcessedFile>();

            if (processedFiles.Count > 0)
            {
                try
                {
                    processedFilesWithFatalError.Add(
                        processedFiles.Where(file => file.FailureReason.HasValue).Last());
                }
                catch { }
            }

            if (processedHiddenFiles.Count > 0)
            {
                try
                {
                    processedFilesWithFatalError.Add(
                        processedHiddenFiles.Where(file => file.FailureReason.HasValue).Last());
                }
                catch { }
            }

            if (processedFilesWithFatalError.Count > 0)
            {
                return processedFilesWithFatalError
                    .OrderBy(file => file.ProcessDate).Last().ErrorMessage.Trim();
            }

            return string.Empty;
        }

        /// <summary>
        /// Apply incrementing index to every file
        /// </summary>
        private static void ApplyFileIndexing(ProcessReport report)
        {
            // Numbers start at 1 and continue across all five lists without restarting, so every
            // index in the log is unique.
            int index = 1;
            foreach (ProcessedFile file in report.Files)
            {
                file.Index = index++;
            }

            foreach (ProcessedFile file in report.SkippedFiles)
            {
                file.Index = index++;
            }

            foreach (ProcessedFile file in report.HiddenFiles)
            {
                file.Index = index++;
            }

            foreach (ProcessedFile file in report.SkippedHiddenFiles)
            {
                file.Index = index++;
            }

            foreach (ProcessedFile file in report.FilteredFiles)
            {
                file.Index = index++;
            }
        }

        /// <summary>
        /// Build string containing indexes of failed files
        /// </summary>
        /// <param name="processedFiles">Processed files</param>
        /// <param name="processedHiddenFiles">Processed hidden files</param>
        /// <returns>string containing indexes of failed files</returns>
        private string BuildFailedIndex(IList<ProcessedFile> processedFiles, IList<ProcessedFile> processedHiddenFiles)
        {
            // Each failed file adds "#n, "; trimming commas and spaces from both ends then leaves
            // the list. Failures #2 and #5 give "#2, #5, ", trimmed to "#2, #5" and returned as "
            // (#2, #5)". With no failures the result is empty.
            string retVal = string.Empty;

            foreach (ProcessedFile file in processedFiles.Where(file => file.FailureReason.HasValue))
            {
                retVal += string.Format("#{0}, ", file.Index);
            }

            foreach (ProcessedFile file in processedHiddenFiles.Where(file => file.FailureReason.HasValue))
            {
                retVal += string.Format("#{0}, ", file.Index);
            }

            retVal = retVal.Trim(new char[] { ',', ' ' });

            if (!string.IsNullOrEmpty(retVal))
            {
                retVal = " (" + retVal + ")";
            }

            return retVal;
        }

        /// <summary>
        /// Build string containing indexes of verification failure warning files
        /// </summary>
        /// <param name="processedFiles">Processed files</param>
        /// <param name="processedHiddenFiles">Processed hidden files</param>
        /// <returns>string containing indexes of verification failure warning files</returns>
        private string BuildWarningIndexForVerificationFailures(IList<ProcessedFile> processedFiles, IList<ProcessedFile> processedHiddenFiles)
        {
            // Same pattern as BuildFailedIndex for copy verification failures, giving for example
            // "Verification failed (#3)", or an empty string when none failed.
            string retVal = string.Empty;

            foreach (ProcessedFile file in processedFiles.Where(file => file.IsCopyVerificationFailure))
            {
                retVal += string.Format("#{0}, ", file.Index);
            }

            foreach (ProcessedFile file in processedHiddenFiles.Where(file => file.IsCopyVerificationFailure))
            {
                retVal += string.Format("#{0}, ", file.Index);
            }

            retVal = retVal.Trim(new char[] { ',', ' ' });

            if (!string.IsNullOrEmpty(retVal))
            {
                retVal = "Verification failed (" + retVal + ")";
            }

            return retVal;
        }

        /// <summary>
        /// Build string containing indexes of non copied files (Destination does not exist, was fully filtered etc.)
        /// </summary>
        /// <param name="processedFiles">Processed files</param>
        /// <param name="processedHiddenFiles">Processed hidden files</param>
        /// <returns>string containing indexes of non copied files</returns>
        private string BuildWarningIndexForNotCopiedFiles(IList<ProcessedFile> processedFiles, IList<ProcessedFile> processedHiddenFiles, IList<ProcessedFile> skippedFiles, IList<ProcessedFile> skippedHiddenFiles)
        {
            // Collects entries marked as not copied from the transferred lists, plus skipped
            // entries that carry a failure reason, and returns for example "Could not copy (#4,
            // #6)".
            string retVal = string.Empty;

            foreach (ProcessedFile file in processedFiles.Where(file => file.IsNotCopied))
            {
                retVal += string.Format("#{0}, ", file.Index);
            }

            foreach (ProcessedFile file in processedHiddenFiles.Where(file => file.IsNotCopied))
            {
                retVal += string.Format("#{0}, ", file.Index);
            }

            foreach (ProcessedFile file in skippedFiles.Where(file => file.FailureReason.HasValue))
            {
                retVal += string.Format("#{0}, ", file.Index);
            }

            foreach (ProcessedFile file in skippedHiddenFiles.Where(file => file.FailureReason.HasValue))
            {
                retVal += string.Format("#{0}, ", file.Index);
            }

            retVal = retVal.Trim(new char[] { ',', ' ' });

            if (!string.IsNullOrEmpty(retVal))
            {
                retVal = "Could not copy (" + retVal + ")";
            }

            return retVal;
        }

        #endregion
    }
}
