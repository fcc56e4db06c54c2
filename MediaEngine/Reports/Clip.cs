/*
 * Represents one media clip in the report and fixes its JSON form. Most properties have a
 * ShouldSerialize method returning true, so they are written even when null or zero, while
 * PathToProcess, AudioFileName and IndexedCodec are kept out of the JSON. The constructor creates
 * a new identifier along with the stills list, camera details and extended metadata, so codec
 * mappings and AddStill can write to them at once.
 */
using System;
using System.Collections.Generic;
using MediaEngine.Interfaces;
using Newtonsoft.Json;
using Utilities.Json;

namespace MediaEngine.Reports {
    [Serializable]
    public class Clip:IClip  {

        [JsonProperty( "id")]
        [JsonConverter(typeof(GuidToStringConverter))]
        public Guid Identifier { get; set; }
        public bool ShouldSerializeIdentifier() { return true; }

        [JsonProperty("clipName")]
        public string ClipName { get; set; }
        public bool ShouldSerializeClipName() { return true; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }
        public bool ShouldSerializeFileName() { return true; }

        [JsonIgnore]
        public string PathToProcess { get => IndexedCodec.GetPathToProcess(FileName); }
        public bool ShouldSerializePathToProcess() { return false; }

        [JsonProperty( "size")]
        public long Size { get; set; }
        public bool ShouldSerializeSize() { return true; }

        /// <summary>
        /// Has no ShouldSerialize method, so Json.NET writes it by default.
        /// </summary>
        [JsonProperty( "creationDate")]
        public DateTime CreationDate { get; set; }

        [JsonProperty("kind")]
        public string Kind { get; set; }
        public bool ShouldSerializeKind() { return true; }

        [JsonProperty("codec")]
        public string Codec { get; set; }
        public bool ShouldSerializeCodec() { return true; }

        [JsonProperty("bitRate")]
        public long BitRate { get; set; }
        public bool ShouldSerializeBitRate() { return true; }

        [JsonProperty("horizontalResolution")]
        public long HorizontalResolution { get; set; }
        public bool ShouldSerializeHorizontalResolution() { return true; }

        [JsonProperty("verticalResolution")]
        public long VerticalResolution { get; set; }
        public bool ShouldSerializeVerticalResolution() { return true; }

        [JsonProperty("aspectRatio")]
        public string AspectRatio { get; set; }
        public bool ShouldSerializeAspectRatio() { return true; }

        [JsonProperty("fps")]
        public double FPS { get; set; }
        public bool ShouldSerializeFPS() { return true; }

        [JsonProperty("frameCount")]
        public long FrameCount { get; set; }
        public bool ShouldSerializeFrameCount() { return true; }

        [JsonProperty("duration")]
        public double Duration { get; set; }
        public bool ShouldSerializeDuration() { return true; }

        [JsonProperty("audioStreamCount")]
        public long AudioStreamCount { get; set; }
        public bool ShouldSerializeAudioStreamCount() { return true; }

        [JsonProperty("cameraInfo")]
        public ICameraMetaData CameraMetaData { get; set; }

        [JsonProperty("stills")]
        public List<string> Stills { get; set; }

        /// <summary>
        /// Codec mappings replace this whole dictionary with the one from the input metadata rather
        /// than merging into it.
        /// </summary>
        [JsonProperty( "extendedMetadata" )]
        public Dictionary<string,object> ExtendedMetadata { get; set; }

        [JsonIgnore]
        public string AudioFileName { get; set; }

        [JsonIgnore]
        public ICodec IndexedCodec { get; set; }

        public Clip() {

            // Each new Clip gets a fresh Guid, written to the JSON as "id".
            Identifier = Guid.NewGuid();

            AudioStreamCount = 0;

            Stills = new List<string>();

            CameraMetaData = new CameraMetaData();
            ExtendedMetadata = new Dictionary<string,object>();
        }

        public void AddStill(string still) {

            // Appends without checking for duplicates or null.
            Stills.Add(still);
        }
    }
}
