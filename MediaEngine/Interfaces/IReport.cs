/*
 * Describes a named report with project details, summary and folders.
 */
using System.Collections.Generic;

namespace MediaEngine.Interfaces
{
    public interface IReport
    {
        string ReportName { get; set; }
        string ReportDescription { get; set; }
        
        IProjectInformation ProjectInformation { get; set; }
        
        /// <summary>
        /// Get-only; totals change through the summary's own setters.
        /// </summary>
        IReportSummary Summary { get; }
        List<IFolder> Folders { get; set; }
    }
}
