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
    public class AuthorType
    {
        [XmlAttribute()]
        public string email { get; set; }

        [XmlAttribute()]
        public string phone { get; set; }

        [XmlAttribute()]
        public string role { get; set; }

        [XmlTextAttribute()]
        public string Value { get; set; }
    }
}
