using System.Xml.Serialization;

namespace FenleNex.Win.SharedDependencies.MHL.Legacy
{
    /// <summary>
    /// The destination root the list was written for, and free text.
    /// </summary>
    public class HedgeDetails
    {
        [XmlElement("rootpath")]
        public string RootPath { get; set; }

        [XmlElement("information")]
        public string Information { get; set; }
    }
}
