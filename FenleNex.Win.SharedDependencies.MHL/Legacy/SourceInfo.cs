using System.Collections.Generic;
using System.Xml.Serialization;

namespace FenleNex.Win.SharedDependencies.MHL.Legacy
{
    /// <summary>
    /// The preset name and the source review fields of the transfer. The list starts empty and is
    /// never null after construction.
    /// </summary>
    public class SourceInfo
    {
        [XmlElement("presetname")]
        public string PresetName { get; set; }

        [XmlElement("sourceinfofield")]
        public List<SourceInfoField> Fields { get; set; }

        public SourceInfo()
        {
            Fields = new List<SourceInfoField>();
        }
    }
}
