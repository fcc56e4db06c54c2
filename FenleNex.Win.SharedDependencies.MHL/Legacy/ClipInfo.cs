using System.Collections.Generic;
using System.Xml.Serialization;

namespace FenleNex.Win.SharedDependencies.MHL.Legacy
{
    /// <summary>
    /// The clip review fields of one file. The list starts empty and is never null after
    /// construction.
    /// </summary>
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
