using Newtonsoft.Json;
using Utilities.Json;

namespace IBusinessLogic.Entities.Preset
{
    /// <summary>
    /// The current copy preset format (version 1.0 and later), kept as a JSON array of presets in
    /// "*.hedge" files. Version 0 files are read as <see cref="Preset_V0"/> and upgraded by
    /// <see cref="PresetHelper"/>; the keys shared with version 0 keep their names.
    /// </summary>
    public class Preset : PresetVersion
    {
        /// <summary>
        /// Presets written by this class carry version 1.0, so they are read back in this format
        /// and not upgraded again.
        /// </summary>
        [JsonProperty(PropertyName = "version", Order = -2, DefaultValueHandling = DefaultValueHandling.Populate)]
        [System.ComponentModel.DefaultValue("1.0")]
        public override string Version { get; set; } = "1.0";

        /// <summary>
        /// To be used internally hence should be ignored
        /// </summary>
        [JsonIgnore]
        public string FileName { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        /// <summary>
        /// The two file filter lists are omitted when null, which is different from an empty array
        /// that is still written.
        /// </summary>
        [JsonProperty(PropertyName = "doNotCopyFiles", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(NoFormattingConverter))]
        public string[] DoNotCopyFiles { get; set; }

        [JsonProperty(PropertyName = "copyOnlyfiles", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(NoFormattingConverter))]
        public string[] CopyOnlyfiles { get; set; }

        [JsonProperty(PropertyName = "renamePattern")]
        public string RenamePattern { get; set; }

        [JsonProperty(PropertyName = "folderPattern")]
        public string FolderPattern { get; set; }

        [JsonProperty(PropertyName = "labelPattern")]
        public string LabelPattern { get; set; }

        /// <summary>
        /// Stored under the JSON key "counter", not under the property's own name.
        /// </summary>
        [JsonProperty(PropertyName = "counter", NullValueHandling = NullValueHandling.Ignore)]
        public string SourceCounter { get; set; }

        /// <summary>
        /// Plain bools are always written, so a missing key reads as false.
        /// </summary>
        [JsonProperty(PropertyName = "flattenFolders")]
        public bool FlattenFolders { get; set; }

        [JsonProperty(PropertyName = "ignoreEmptyFolders")]
        public bool IgnoreEmptyFolders { get; set; }

        /// <summary>
        /// Typed as object, so any JSON shape is accepted and written back without a fixed
        /// structure. An array of names becomes part of the workflow's block list.
        /// </summary>
        [JsonProperty(PropertyName = "ignoreBundles")]
        [JsonConverter(typeof(NoFormattingConverter))]
        public object IgnoreBundles { get; set; }

        /// <summary>
        /// The variables written into the metadata sidecar of each copied file.
        /// </summary>
        [JsonProperty(PropertyName = "iconikSidecarElements")]
        [JsonConverter(typeof(NoFormattingConverter))]
        public string[] IconikSidecarElements { get; set; }

        /// <summary>
        /// Search patterns of the destinations that get metadata sidecars; none means all.
        /// </summary>
        [JsonProperty(PropertyName = "iconikSidecarDestinations", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(NoFormattingConverter))]
        public string[] IconikSidecarDestinations { get; set; }

        /// <summary>
        /// Extensions of the files that get metadata sidecars; none means all.
        /// </summary>
        [JsonProperty(PropertyName = "iconikSidecarExtensions", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(NoFormattingConverter))]
        public string[] IconikSidecarExtensions { get; set; }

        [JsonProperty(PropertyName = "sanatizePatterns")]
        [JsonConverter(typeof(NoFormattingConverter))]
        public string[] SanatizePatterns { get; set; }

        /// <summary>
        /// The inputs asked once per source; omitted when null.
        /// </summary>
        [JsonProperty(PropertyName = "sourceReviewElements", NullValueHandling = NullValueHandling.Ignore)]
        public ReviewElement[] SourceReviewElements { get; set; }

        /// <summary>
        /// The inputs asked once per clip; omitted when null.
        /// </summary>
        [JsonProperty(PropertyName = "clipReviewElements", NullValueHandling = NullValueHandling.Ignore)]
        public ReviewElement[] ClipReviewElements { get; set; }
    }
}
