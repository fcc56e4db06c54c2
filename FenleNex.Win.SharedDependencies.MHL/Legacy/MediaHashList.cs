using System.Collections.Generic;
using System.Xml.Serialization;
using FenleNex.Win.SharedDependencies.MHL.Interfaces;

namespace FenleNex.Win.SharedDependencies.MHL.Legacy
{
    /// <summary>
    /// A media hash list in the MHL 1.1 layout: a hashlist element with version "1.1", the
    /// creatorinfo, and one hash element per file. The hedgedetails and sourceinfo elements are the
    /// product's own additions. All members are created by the constructor; Creator and HedgeDetails
    /// may be set to null, and are then left out.
    /// </summary>
    [XmlRoot("hashlist")]
    public class MediaHashList : IMhlType
    {
        [XmlAttribute("version")]
        public string Version { get; set; }

        [XmlElement("creatorinfo")]
        public Creator Creator { get; set; }

        [XmlElement("hedgedetails")]
        public HedgeDetails HedgeDetails { get; set; }

        [XmlElement("sourceinfo")]
        public SourceInfo SourceInfo { get; set; }

        [XmlElement("hash")]
        public List<Hash> Hashes { get; set; }

        [XmlIgnore]
        public string MhlVersion => Version;

        public MediaHashList()
        {
            Version = "1.1";
            Creator = new Creator();
            HedgeDetails = new HedgeDetails();
            SourceInfo = new SourceInfo();
            Hashes = new List<Hash>();
        }

        /// <summary>
        /// The sourceinfo element is written only when it holds a preset name or a field.
        /// </summary>
        public bool ShouldSerializeSourceInfo()
        {
            return SourceInfo != null && (!string.IsNullOrEmpty(SourceInfo.PresetName) || SourceInfo.Fields.Count > 0);
        }
    }
}
