using System;
using Newtonsoft.Json;

namespace IBusinessLogic.Entities.Preset
{
    /// <summary>
    /// <see cref="PresetVersion"/> is the class which is represented in the generic copy preset json.
    /// It acts as a base class for all types of the copy preset.
    /// Through overridable properties, versioning is maintained.
    /// </summary>
    public class PresetVersion
    {
        /// <summary>
        /// Can be overridden by child classes and used for maintaining versioning
        /// </summary>
        [JsonProperty(PropertyName = "version", Order = -2, DefaultValueHandling = DefaultValueHandling.Populate)]
        [System.ComponentModel.DefaultValue("0.0")]
        public virtual string Version { get; set; }
    }

}
