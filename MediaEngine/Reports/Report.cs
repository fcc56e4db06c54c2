/*
 * Top-level report object holding a name, description, project information, summary and the list
 * of folders. The constructor creates the project information, the summary and an empty folder
 * list, so callers can fill them without null checks.
 */
using System;
using System.Collections.Generic;
using MediaEngine.Codecs;
using MediaEngine.Interfaces;
using Newtonsoft.Json;

namespace MediaEngine.Reports {
    [Serializable]
    public class Report:IReport {
        [JsonProperty( "version")]
        public long Version { get { return 3; } }

        [JsonProperty( "reportName")]
        public string ReportName { get; set; }
        public bool ShouldSerializeReportName() { return true; }

        [JsonProperty( "reportDescription")]
        public string ReportDescription { get; set; }
        public bool ShouldSerializeReportDescription() { return true; }

        [JsonProperty( "projectInformation")]
        public IProjectInformation ProjectInformation { get; set; }

        [JsonProperty( "summary")]
        public IReportSummary Summary { get; set; }

        [JsonProperty("folders")]
        public List<IFolder> Folders { get; set; }

        public Report() {
            ProjectInformation = new ProjectInformation();
            Summary = new ReportSummary();
            Folders = new List<IFolder>();

        }
    }
}
