/*
 * Totals for a report: clip count, set of clip types, frames, duration and size. The constructor
 * creates ClipTypes as a HashSet, which keeps each type only once however often it is added.
 */
using System;
using System.Collections.Generic;
using MediaEngine.Interfaces;
using Newtonsoft.Json;

namespace MediaEngine.Reports {
    [Serializable]
    public class ReportSummary:IReportSummary {

        [JsonProperty( "clipCount")]
        public long ClipCount { get; set; }
        public bool ShouldSerializeClipCount() { return true; }

        /// <summary>
        /// Has no ShouldSerialize method, so it is written by default, as an empty array when no
        /// types were added.
        /// </summary>
        [JsonProperty( "clipTypes")]
        public HashSet<string> ClipTypes { get; set; }

        [JsonProperty( "frames")]
        public long Frames { get; set; }
        public bool ShouldSerializeFrames() { return true; }

        [JsonProperty( "duration")]
        public double Duration { get; set; }
        public bool ShouldSerializeDuration() { return true; }

        [JsonProperty( "size")]
        public long Size { get; set; }
        public bool ShouldSerializeSize() { return true; }

        public ReportSummary() {

            ClipTypes = new HashSet<string>();
        }

    }
}
