using System.Collections.Generic;

namespace ExecutionLogging.Interfaces
{
    /// <summary>
    /// Writes one kind of report of a finished transfer.
    /// </summary>
    interface IReportBuilder
    {
        /// <summary>
        /// Writes the report.
        /// </summary>
        /// <param name="report">What the transfer did</param>
        /// <param name="finaldestinationRootFolder">The folder the source was copied into</param>
        /// <param name="writeToDestinationFolder">True if the report also goes to the destination</param>
        /// <param name="mhlScopes">The folders below the root that keep a hash list history of their own</param>
        /// <returns>The file written, or an empty string or null when nothing was</returns>
        string WriteReport(ProcessReport report, string finaldestinationRootFolder, bool writeToDestinationFolder, HashSet<string> mhlScopes = null);
    }
}
