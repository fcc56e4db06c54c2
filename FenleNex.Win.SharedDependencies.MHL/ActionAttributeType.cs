using System;
using System.Xml.Serialization;

namespace FenleNex.Win.SharedDependencies.MHL
{
    [Serializable()]
    [XmlTypeAttribute(Namespace = "urn:ASC:MHL:v2.0")]
    public enum ActionAttributeType
    {
        original,

        verified,

        failed,
    }
}
