using System;
using System.Xml.Serialization;
using FenleNex.Win.SharedDependencies.MHL.Interfaces;

namespace FenleNex.Win.SharedDependencies.MHL.Legacy
{
    /// <summary>
    /// One hash element of an MHL 1.1 file. The path is relative to the folder of the list, with
    /// forward slashes. Xx64Hash is written as xxhash64 (little-endian hex) and Xx64HashBE as
    /// xxhash64be (big-endian hex, the canonical xxHash64 form); a null hash is left out.
    /// </summary>
    public class Hash : IHashType
    {
        [XmlElement("file")]
        public string FileIncludingDirectoryPath { get; set; }

        [XmlElement("size")]
        public long Size { get; set; }

        [XmlElement("lastmodificationdate")]
        public DateTime LastModificationDate { get; set; }

        [XmlElement("md5")]
        public string Md5Hash { get; set; }

        [XmlElement("sha1")]
        public string Sha1Hash { get; set; }

        [XmlElement("xxhash64")]
        public string Xx64Hash { get; set; }

        [XmlElement("xxhash64be")]
        public string Xx64HashBE { get; set; }

        /// <summary>
        /// DateTime.MinValue when the file has none; readers then fall back to the list's date.
        /// </summary>
        [XmlElement("hashdate")]
        public DateTime HashDate { get; set; }

        [XmlElement("clipinfo")]
        public ClipInfo ClipInfo { get; set; }

        public Hash()
        {
            ClipInfo = new ClipInfo();
        }

        public bool ShouldSerializeHashDate()
        {
            return HashDate > DateTime.MinValue;
        }

        public bool ShouldSerializeClipInfo()
        {
            return ClipInfo != null && ClipInfo.Fields.Count > 0;
        }
    }
}
