using System.Collections.Generic;
using System.Xml.Serialization;

namespace FenleNex.Win.SharedDependencies.MHL
{
    /// <summary>
    /// Serialized as repeated sourceinfofield elements. The list starts empty and is never null after
    /// construction.
    /// </summary>
    public class SourceInfo
    {
        [XmlElement("sourceinfofield")]
        public List<SourceInfoField> Fields { get; set; }

        public SourceInfo()
        {
            Fields = new List<SourceInfoField>();
        }
    }
}
