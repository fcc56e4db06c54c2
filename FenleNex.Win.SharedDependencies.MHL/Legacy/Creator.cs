using System;
using System.Xml.Serialization;

namespace FenleNex.Win.SharedDependencies.MHL.Legacy
{
    /// <summary>
    /// The creatorinfo element of an MHL 1.1 file. ApplicationFullVersionName is written as the
    /// tool element.
    /// </summary>
    public class Creator
    {
        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("username")]
        public string UserName { get; set; }

        [XmlElement("hostname")]
        public string HostName { get; set; }

        [XmlElement("tool")]
        public string ApplicationFullVersionName { get; set; }

        [XmlElement("startdate")]
        public DateTime Started { get; set; }

        [XmlElement("finishdate")]
        public DateTime Finished { get; set; }
    }
}
