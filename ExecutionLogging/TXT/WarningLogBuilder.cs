/*
 * Writes a plain-text warning log of modified files, missing files and missing folders from a
 * ProcessReport, but only when at least one such entry exists. WriteReport writes a short header
 * and then one section per non-empty list. Missing folders first pass through
 * GetOnlyEmptyMissingEndPaths, so a folder is listed only when nothing else missing lies beneath
 * it. Write failures are logged and not rethrown.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using Resources.Types;
using ExecutionLogging.Interfaces;
using Utilities.Formatting;
using Utilities.FileSystem;
using IBusinessLogic.Entities.Nodes;
using LongPath;
using System.Linq;
using Path = LongPath.Path;

namespace ExecutionLogging.TXT
{
    /// <summary>
    /// The report builder for the warning log (TXT) reports based on ProcessReport object
    /// </summary>
    class WarningLogBuilder : LogBuilderBase
    {
        public WarningLogBuilder(LicenseState LicenseState, HedgeMode hedgeMode, SourceNode sourceNode, DestinationNode destinationNode)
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
        /// <returns>Report file name</returns>
        /// <exception cref="ArgumentNullException">If report is null</exception>
        public override string WriteReport(ProcessReport report, string finaldestinationRootFolder, bool writeToDestinationFolder, HashSet<string> mhlScopes = null)
        {
            // Only this exception leaves the method; file errors are caught below.
            if (report == null)
            {
                throw new ArgumentNullException("The provided report is null");
            }

            // Stays null when there is nothing to report, so callers get null instead of a path.
            string reportFileName = null;

            // The log is written only if the three lists together hold at least one entry.
            if (report.MissingFolders.Count + report.MissingFiles.Count + report.ModifiedFiles.Count > 0)
            {
                reportFileName = FilenameFormatting.EnsureValidFileName(ExecutionLog.WarningLogDayFolder, BuildFileName("Hedge Warning Log - ", ".txt"));
                m_Logger.DebugFormat("Writing report " + reportFileName);

                try
                {
                    FileFolderHelper.CreateFolderIfNotExists(ExecutionLog.WarningLogDayFolder);
                    // StreamWriter creates the file, or overwrites it when it already exists.
                    using (StreamWriter sw = new StreamWriter(reportFileName))
                    {
                        // Header
                        sw.Write(BuildHeader(report, finaldestinationRootFolder));

                        // Modified files
                        if (report.ModifiedFiles.Count > 0)
                        {
                            sw.Write(BuildHeader("Modified files:"));
                            foreach (string modifiedFile in report.ModifiedFiles)
                            {
                                sw.WriteLine("- " + modifiedFile);
                            }
                        }

                        // Missing files
                        if (report.MissingFiles.Count > 0)
                        {
                            sw.Write(BuildHeader("Missing files:"));
                            foreach (string missingFile in report.MissingFiles)
                            {
                                sw.WriteLine("- " + missingFile);
                            }
                        }

                        // Missing folders
                        List<string> missingFolders = GetOnlyEmptyMissingEndPaths(report.MissingFolders.ToList(), report.MissingFiles.ToList());
                        // After filtering this list can be empty even when report.MissingFolders
                        // was not, and then no folder section is written.
                        if (missingFolders.Count > 0)
                        {
                            sw.Write(BuildHeader("Missing folders:"));
                            foreach (string missingFolder in missingFolders)
                            {
                                sw.WriteLine("- " + missingFolder);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_Logger.Error("Exception occurred in WriteReport, Message: " + ex.Message);
                }
            }
            return reportFileName;
        }

        #region Building

        /// <summary>
        /// Builds header of the report.
        /// </summary>
        /// <param name="report">The report</param>
        /// <returns>Built header</returns>
        private string BuildHeader(ProcessReport report, string finaldestinationRootFolder)
        {
            var header = new StringBuilder(VersionInfo);
            header.AppendLine();
            header.AppendLine();

            // Unlike the transfer log, multiple sources are listed without the volume, and the
            // destination has no volume.
            if (report.Sources.Length == 1)
            {
                header.AppendLine("Source: " + report.SourceVolume + " " + report.Sources[0]);
            }
            else
            {
                header.AppendLine("Sources:");
                foreach (string Source in report.Sources)
                {
                    header.AppendLine("- " + Source);
                }
            }

            header.AppendLine("Destination: " + finaldestinationRootFolder);

            return header.ToString();
        }

        private string BuildHeader(string headerToBuild)
        {
            StringBuilder header = new StringBuilder();
            header.AppendLine();
            header.AppendLine(headerToBuild);
            return header.ToString();
        }

        /// <summary>
        /// Finds only missing folders that contain no other missing folder or file
        /// </summary>
        public static List<string> GetOnlyEmptyMissingEndPaths(List<string> missingFolders, List<string> missingFiles)
        {
            // A folder is kept only if no other missing folder or file path starts with the folder
            // plus a separator. With folders "A" and "A\B" and file "A\B\c", "A" drops because
            // "A\B" is below it, and "A\B" drops because of the file, so the result is empty. The
            // separator stops "AB" counting as inside "A", and the length check ignores a path
            // equal to "A\" itself.
            List<string> missingEmptyFolders = new List<string>();
            foreach (string folder in missingFolders)
            {
                if (!missingFolders.Exists(f => f.Length > folder.Length + 1 && f.StartsWith(folder + Path.DirectorySeparatorChar))
                    && !missingFiles.Exists(f => f.Length > folder.Length + 1 && f.StartsWith(folder + Path.DirectorySeparatorChar)))
                {
                    missingEmptyFolders.Add(folder);
                }
            }

            return missingEmptyFolders;
        }
        #endregion
    }
}
