using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Utilities.Json;
using Resources.Types;

namespace IBusinessLogic.Entities.Preset
{
    /// <summary>
    /// One review input as described in a preset; the enum members are written as their names
    /// rather than numbers.
    /// </summary>
    public class ReviewElement
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "defaultValue")]
        public string DefaultValue { get; set; }

        [JsonProperty(PropertyName = "type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ReviewElementType? Type { get; set; }

        /// <summary>
        /// Left out of the JSON when null, so presets without options keep no "options" key.
        /// </summary>
        [JsonProperty(PropertyName = "options", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(NoFormattingConverter))]
        public ReviewOption[] Options { get; set; }

        [JsonProperty(PropertyName = "autoIncrement", NullValueHandling = NullValueHandling.Ignore)]
        public bool? AutoIncrement { get; set; }

        [JsonProperty(PropertyName = "value", NullValueHandling = NullValueHandling.Ignore)]
        public string Value { get; set; }

        [JsonProperty(PropertyName = "persistency", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public PersistenceType? Persistency { get; set; }
    }

    public class ReviewOption
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// The copy preset v0.0 is the base i.e. first preset version which is provided
    /// There are <see cref="SourceReviewParameters"/> and <see cref="ClipReviewParameters"/> which are feature extensions
    /// in the same preset version but did not break backwards compatibility
    /// </summary>
    public class Preset_V0 : PresetVersion
    {
        /// <summary>
        /// To be used internally hence should be ignored
        /// </summary>
        [JsonIgnore]
        public string FileName { get; set; }


        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Hide preset name to external services call
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializeName()
        {
            // Name, description, ignored bundles and sidecar names are written only when the
            // preset has source or clip review parameters; with both null these four keys are
            // dropped from the output.
            return this.SourceReviewParameters != null || this.ClipReviewParameters != null;
        }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Hide preset description to external services call
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializeDescription()
        {
            return this.SourceReviewParameters != null || this.ClipReviewParameters != null;
        }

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
        /// Plain bools are always written, so a missing key in older JSON reads as false.
        /// </summary>
        [JsonProperty(PropertyName = "flattenFolders")]
        public bool FlattenFolders { get; set; }

        [JsonProperty(PropertyName = "ignoreEmptyFolders")]
        public bool IgnoreEmptyFolders { get; set; }

        /// <summary>
        /// Typed as object, so any JSON shape is accepted and written back without a fixed
        /// structure.
        /// </summary>
        [JsonProperty(PropertyName = "ignoreBundles")]
        [JsonConverter(typeof(NoFormattingConverter))]
        public object IgnoreBundles { get; set; }

        /// <summary>
        /// Hide ignored bundles to external services call
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializeIgnoreBundles()
        {
            return this.SourceReviewParameters != null || this.ClipReviewParameters != null;
        }
        
        [JsonProperty(PropertyName = "iconikSidecarParameterNames")]
        [JsonConverter(typeof(NoFormattingConverter))]
        public string[] IconikSidecarParameterNames { get; set; }

        /// <summary>
        /// Hide sidecar parameter names to external services call
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializeIconikSidecarParameterNames()
        {
            return this.SourceReviewParameters != null || this.ClipReviewParameters != null;
        }

        /// <summary>
        /// Having either review array present also turns on the conditional keys above.
        /// </summary>
        [JsonProperty(PropertyName = "sourceReviewParameters", NullValueHandling = NullValueHandling.Ignore)]
        public ReviewParameter[] SourceReviewParameters { get; set; }

        [JsonProperty(PropertyName = "clipReviewParameters", NullValueHandling = NullValueHandling.Ignore)]
        public ReviewParameter[] ClipReviewParameters { get; set; }
    }

    /// <summary>
    /// Represents single review parameter of the preset
    /// </summary>
    public class ReviewParameter
    {
        /// <summary>
        /// Name of the parameter
        /// </summary>
        [JsonProperty(PropertyName = "parameterName")]
        public string ParameterName { get; set; }

        /// <summary>
        /// Default value of the parameter
        /// </summary>
        [JsonProperty(PropertyName = "defaultValue")]
        public string DefaultValue { get; set; }

        /// <summary>
        /// Type of the parameter
        /// </summary>
        [JsonProperty(PropertyName = "parameterType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ReviewElementType? ParameterType { get; set; }

        /// <summary>
        /// Labels of the available options
        /// </summary>
        [JsonProperty(PropertyName = "optionLabels", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(NoFormattingConverter))]
        public string[] OptionLabels { get; set; }

        /// <summary>
        /// Whether the number is incremented automatically
        /// </summary>
        [JsonProperty(PropertyName = "autoIncrement", NullValueHandling = NullValueHandling.Ignore)]
        public bool? AutoIncrement { get; set; }

        /// <summary>
        /// Omitted when null, so only parameters that carry a value write a "value" key.
        /// </summary>
        [JsonProperty(PropertyName = "value", NullValueHandling = NullValueHandling.Ignore)]
        public string Value { get; set; }

        /// <summary>
        /// Persistence type of the parameter
        /// </summary>
        [JsonProperty(PropertyName = "persistenceType", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public PersistenceType? PersistenceType { get; set; }
    }
}
