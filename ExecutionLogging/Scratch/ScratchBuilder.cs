/*
 * Writes an XML insert file, built from a ScratchModel, into a watch folder set in the settings;
 * it lists each copied file whose extension is on a configured list. The constructor reads the
 * project, group and timeline names once, filling their variables from the source node.
 * WriteReport sets m_ScratchFilename first, and BuildXmlReport then reads it for the report name,
 * so the two must run in that order. Each slot gets the destination path, the main hash and the
 * merged review values.
 */
using IBusinessLogic.Entities.Hash;
using IBusinessLogic.Entities.Nodes;
using LongPath;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using IBusinessLogic.Entities.Scratch;
using Utilities.FileSystem;
using Utilities.Formatting;
using Utilities.Collection;
using Utilities.Dictionary;
using System.Xml;
using ExecutionLogging.Interfaces;
using Utilities.XML;
using IBusinessLogic.Entities.WorkFlow;
using Path = LongPath.Path;

namespace ExecutionLogging.Scratch
{
    class ScratchBuilder : LogBuilderBase
    {
        private string m_Project;
        private string m_Group;
        private string m_Timeline;
        private string m_ScratchFilename;
        private string m_ScratchHashType;

        private string[] m_Extensions;
        public ScratchBuilder(
            Resources.Types.LicenseState LicenseState, 
            Resources.Types.HedgeMode hedgeMode, 
            IBusinessLogic.Entities.Nodes.SourceNode sourceNode, 
            IBusinessLogic.Entities.Nodes.DestinationNode destinationNode) : base(LicenseState, hedgeMode, sourceNode, destinationNode)
        {
            m_Project = BrateNix.SettingProvider.Instance.GetSetting("Scratch").GetValue<string>("Project").ReplaceVariables(sourceNode.WorkFlow,sourceNode.CalculatedLabel,sourceNode.StandardLabel,sourceNode.CreationTime);
            m_Group = BrateNix.SettingProvider.Instance.GetSetting("Scratch").GetValue<string>("Group").ReplaceVariables(sourceNode.WorkFlow, sourceNode.CalculatedLabel, sourceNode.StandardLabel,sourceNode.CreationTime);
            m_Timeline = BrateNix.SettingProvider.Instance.GetSetting("Scratch").GetValue<string>("Timeline").ReplaceVariables(sourceNode.WorkFlow, sourceNode.CalculatedLabel, sourceNode.StandardLabel,sourceNode.CreationTime);
            // The lower-cased enum name, e.g. "xxhash64" for xxHash64, is the hash type label
            // written into each slot.
            m_ScratchHashType = m_HashType.ToString().ToLowerInvariant();
            m_Extensions = BrateNix.SettingProvider.Instance.GetSetting("Scratch").GetValue<string>("Extensions").Split(';');

            // Entries are lower-cased and trimmed, e.g. "MOV; .mxf" gives "mov" and ".mxf".
            for (var i = 0; i < m_Extensions.Length; i++)
                m_Extensions[i] = m_Extensions[i].ToLowerInvariant().Trim();
        }

        /// <summary>
        /// Returns the built file name even when the watch folder is missing or the save fails. A
        /// DirectoryNotFoundException is logged and an XmlException ignored; other exceptions
        /// propagate to the caller.
        /// </summary>
        public override string WriteReport(
            ProcessReport report,
            string finaldestinationRootFolder,
            bool writeToDestinationFolder,
            HashSet<string> mhlScopes = null)
        {
            if (report == null) throw new ArgumentNullException("The provided report is null");

            var watchFolder = BrateNix.SettingProvider.Instance.GetSetting("Scratch").GetValue<string>("WatchFolder");

            m_ScratchFilename = FilenameFormatting.EnsureValidFileName(
                watchFolder,
                BuildFileName("Hedge_insert", ".xml"));

            m_Logger.DebugFormat("Writing Scratch " + m_ScratchFilename);
            try
            {
                // The integrations log folder is created first because BuildXmlReport points the
                // model's log file into it.
                FileFolderHelper.CreateFolderIfNotExists(ExecutionLog.IntegrationsLogFolder);
                var report_model = BuildXmlReport(report, finaldestinationRootFolder);
                try
                {
                    XmlUtils.Save(report_model, m_ScratchFilename);
                }
                catch (XmlException)
                {
                }
            }
            catch (DirectoryNotFoundException)
            {
                m_Logger.Error("Scratch xml could not be created because " + watchFolder + " does not exist.");
            }

            return m_ScratchFilename;
        }

        /// <summary>
        /// Builds title_timestamp_timeline_label from local time to the second and strips
        /// characters invalid in file names. When ForceUnderscores is set, each run of
        /// non-alphanumerics becomes one underscore, and the extension is added afterwards so its
        /// dot survives. E.g. "Hedge_insert" with timeline "Day 1" and label "SSD-A" becomes
        /// Hedge_insert_&lt;14 digits&gt;_Day_1_SSD_A.xml.
        /// </summary>
        public override string BuildFileName(string title, string fileExtension)
        {

            var builder = new StringBuilder(title);
            DateTime now = DateTime.Now;
            builder.Append("_" + now.ToString("yyyyMMddHHmmss"));
            builder.Append("_" + m_Timeline);
            builder.Append("_" + m_DestinationLabel);

            foreach (char invalidFileNameChar in Path.GetInvalidFileNameChars())
                builder.Replace(invalidFileNameChar.ToString(), string.Empty);

            if (BrateNix.SettingProvider.Instance.GetSetting("ForceUnderscores").GetValue<bool>())
            {
                var rgx = new Regex("[^a-zA-Z0-9]+");
                return rgx.Replace(builder.ToString(), "_") + fileExtension;
            }

            builder.Append(fileExtension);
            return builder.ToString();
        }

        private ScratchModel BuildXmlReport(
            ProcessReport report,
            string finaldestinationRootFolder)
        {
            var logFile = Path.Combine(ExecutionLog.IntegrationsLogFolder, "scratchlog.txt");
            var reportFilename = Path.GetFileNameWithoutExtension(m_ScratchFilename);

            var scratch = new ScratchModel(logFile, m_Project, reportFilename, m_Group, m_Timeline);
            // Only files whose lower-cased destination extension is found in m_Extensions are
            // listed. Their clip review values are looked up by source file name.
            foreach (var processedFile in report.Files.Where(file => Path.GetExtension(file.FileNameDestination).ToLowerInvariant().In(m_Extensions)))
            {
                Dictionary<string, string> clipReviewValues = null;
                if (report.ClipReviewValues != null)
                    report.ClipReviewValues.TryGetValue(processedFile.FileNameSource, out clipReviewValues);

                AddProcessedFileToScratchModel(scratch, processedFile, report.SourceReviewFields, clipReviewValues);
            }

            return scratch;
        }

        private void AddProcessedFileToScratchModel(
            ScratchModel scratch, 
            ProcessedFile processedFile,
            Dictionary<string, string> sourceReviewValues,
            Dictionary<string, string> clipReviewValues)
        {
            // Source and clip review values are combined with MergeLeft only when both exist;
            // otherwise whichever is non-null is passed, or null if neither is. The slot takes the
            // full destination path, the destination name without its extension, and CopyReadHash.
            if (sourceReviewValues != null && clipReviewValues != null)
            {
                sourceReviewValues = sourceReviewValues.MergeLeft(clipReviewValues);
            }

            scratch.AddSlot(processedFile.FullPathName, Path.GetFileNameWithoutExtension(processedFile.FileNameDestination), m_ScratchHashType, processedFile.HashValues.CopyReadHash, sourceReviewValues ?? clipReviewValues);
        }
    }
}
