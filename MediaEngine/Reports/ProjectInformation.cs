/*
 * Project details shown in the report: name, logo, director, DOP, DIT and notes. Every
 * ShouldSerialize method returns true, so all six fields are written to the JSON even when null.
 * Nothing here sets them, so they start out null.
 */
using System;
using MediaEngine.Interfaces;
using Newtonsoft.Json;

namespace MediaEngine.Reports {
    [Serializable]
    public class ProjectInformation:IProjectInformation {

        [JsonProperty( "projectName")]
        public string ProjectName { get; set; }
        public bool ShouldSerializeProjectName() { return true; }

        [JsonProperty( "projectLogo")]
        public string ProjectLogo { get; set; }
        public bool ShouldSerializeProjectLogo() { return true; }

        [JsonProperty( "director")]
        public string Director { get; set; }
        public bool ShouldSerializeDirector() { return true; }

        [JsonProperty( "dop")]
        public string DOP { get; set; }
        public bool ShouldSerializeDOP() { return true; }

        [JsonProperty( "dit")]
        public string DIT { get; set; }
        public bool ShouldSerializeDIT() { return true; }

        [JsonProperty( "notes")]
        public string Notes { get; set; }
        public bool ShouldSerializeNotes() { return true; }
    }
}
