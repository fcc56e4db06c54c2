using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using BrateNix;
using IBusinessLogic.Entities.Nodes;
using log4net;
using Resources.Types;
using Utilities.Formatting;
using Path = LongPath.Path;

namespace ExecutionLogging.Interfaces
{
    /// <summary>
    /// What the report builders share: the licence, the hash settings of the source's workflow, the
    /// labels of source and destination, the version line and the naming of report files.
    /// </summary>
    abstract class LogBuilderBase : IReportBuilder
    {
        protected static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected readonly LicenseState m_LicenseState;
        protected readonly HedgeMode m_HedgeMode;
        protected readonly HashTypeEnum m_HashType;

        /// <summary>
        /// The extra checksums, in the order of HashValues.LegacyChecksums; never null.
        /// </summary>
        protected readonly IList<HashTypeEnum> m_LegacyChecksums;

        protected readonly string m_SourceLabel;
        protected readonly string m_DestinationLabel;

        protected LogBuilderBase(LicenseState licenseState, HedgeMode hedgeMode, SourceNode sourceNode, DestinationNode destinationNode)
        {
            m_LicenseState = licenseState;
            m_HedgeMode = hedgeMode;
            m_HashType = sourceNode.WorkFlow.HashType;
            m_LegacyChecksums = sourceNode.WorkFlow.LegacyChecksums ?? new List<HashTypeEnum>();
            m_SourceLabel = sourceNode.DisplayLabel;
            m_DestinationLabel = destinationNode.CalculatedLabel;
        }

        /// <summary>
        /// The first line of each report: the application and its version, e.g. "Name 20.3 (12)".
        /// </summary>
        protected string VersionInfo
        {
            get
            {
                Version version = SettingProvider.Instance.ApplicationVersion;
                return string.Format("{0} {1} ({2})", typeof(LogBuilderBase).Assembly.GetName().Name, version.ToFriendlyString(), version.Revision);
            }
        }

        public abstract string WriteReport(ProcessReport report, string finaldestinationRootFolder, bool writeToDestinationFolder, HashSet<string> mhlScopes = null);

        /// <summary>
        /// Name layout: title, source label, destination label and the local time to the second,
        /// e.g. "Log - A001 - Backup - 2024-01-01 12.00.00.txt". Characters no file name may hold
        /// are removed; with the ForceUnderscores setting each run of other characters than letters
        /// and digits becomes one underscore.
        /// </summary>
        public virtual string BuildFileName(string title, string fileExtension)
        {
            var builder = new StringBuilder(title);
            builder.AppendFormat("{0} - {1} - {2:yyyy-MM-dd HH.mm.ss}", m_SourceLabel, m_DestinationLabel, DateTime.Now);

            foreach (char invalidFileNameChar in Path.GetInvalidFileNameChars())
                builder.Replace(invalidFileNameChar.ToString(), string.Empty);

            if (SettingProvider.Instance.GetSetting("ForceUnderscores").GetValue<bool>())
            {
                return new Regex("[^a-zA-Z0-9]+").Replace(builder.ToString(), "_") + fileExtension;
            }

            return builder.Append(fileExtension).ToString();
        }
    }
}
