/*
 * Holds clip review fields, serialized as repeated clipinfofield elements. The list starts empty
 * so fields can be added straight away.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace FenleNex.Win.SharedDependencies.MHL
{
    public class ClipInfo
    {
        [XmlElement("clipinfofield")]
        public List<ClipInfoField> Fields { get; set; }

        public ClipInfo()
        {
            Fields = new List<ClipInfoField>();
        }
    }
}
