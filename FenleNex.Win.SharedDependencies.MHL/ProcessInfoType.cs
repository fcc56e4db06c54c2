using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace FenleNex.Win.SharedDependencies.MHL
{
    [Serializable()]
    [DesignerCategoryAttribute("code")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(Namespace = "urn:ASC:MHL:v2.0")]
    public class ProcessInfoType
    {
        public ProcessType process { get; set; }

        public RootDirectoryHashType roothash { get; set; }

        [XmlArrayItem("pattern", IsNullable = false)]
        public string[] ignore { get; set; }
    }
}
