/*
 * A folder in the report with its path and clips. Both constructors create an empty Media list, so
 * clips can be added straight away. Path and media are always serialized.
 */
using System.Collections.Generic;
using MediaEngine.Codecs;
using MediaEngine.Interfaces;
using Newtonsoft.Json;

namespace MediaEngine.Reports {
    public class Folder:IFolder {

        [JsonProperty( "path")]
        public string Path { get; set; }
        public bool ShouldSerializePath() { return true; }

        [JsonProperty("media")]
        public List<IClip> Media { get; set; }
        public bool ShouldSerializeMedia() { return true; }

        public Folder() {

            Media = new List<IClip>();
        }
        public Folder(string path)
            : this() {
            Path = path;
        }
    }
}
