using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using FenleNex.Win.SharedDependencies.MHL.Interfaces;

namespace FenleNex.Win.SharedDependencies.MHL
{
    [Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [DesignerCategoryAttribute("code")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(Namespace = "urn:ASC:MHL:v2.0")]
    [XmlRootAttribute("hashlist", Namespace = "urn:ASC:MHL:v2.0", IsNullable = false)]
    public class HashListType : IMhlType
    {
        public CreatorInfoType creatorinfo { get; set; }

        public ProcessInfoType processinfo { get; set; }

        [XmlArrayItem("directoryhash", typeof(DirectoryHashType), IsNullable = false)]
        [XmlArrayItem("hash", typeof(HashType), IsNullable = false)]
        public object[] hashes { get; set; }

        public SourceInfoMetadataType metadata { get; set; }

        [XmlArrayItem("hashlistreference", IsNullable = false)]
        public HashListReferenceType[] references { get; set; }

        [XmlAttribute()]
        public string version { get; set; }

        public HashListType()
        {
            this.version = "2.0";
        }

        public string MhlVersion => this.version;
    }

    [Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [DesignerCategoryAttribute("code")]
    [DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:ASC:MHL:v2.0")]
    public class CreatorInfoType
    {
        public DateTime creationdate { get; set; }

        public string hostname { get; set; }

        public ToolType tool { get; set; }

        [XmlElementAttribute("author")]
        public AuthorType[] author { get; set; }

        public string location { get; set; }

        public string comment { get; set; }
    }

    [Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [DesignerCategoryAttribute("code")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(Namespace = "urn:ASC:MHL:v2.0")]
    public class ToolType
    {
        [XmlAttribute()]
        public string version { get; set; }

        [XmlTextAttribute()]
        public string Value { get; set; }
    }

    [Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [DesignerCategoryAttribute("code")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(Namespace = "urn:ASC:MHL:v2.0")]
    public class HashListReferenceType
    {
        public string path { get; set; }

        public HashFormatType c4 { get; set; }
    }

    [Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [DesignerCategoryAttribute("code")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(Namespace = "urn:ASC:MHL:v2.0")]
    public class HashFormatType
    {
        [XmlAttribute()]
        public ActionAttributeType action { get; set; }

        [XmlIgnoreAttribute()]
        public bool actionSpecified { get; set; }

        [XmlAttribute()]
        public DateTime hashdate { get; set; }

        [XmlIgnoreAttribute()]
        public bool hashdateSpecified { get; set; }

        [XmlAttribute()]
        public string structure { get; set; }

        [XmlTextAttribute()]
        public string Value { get; set; }
    }

    [Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [DesignerCategoryAttribute("code")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(Namespace = "urn:ASC:MHL:v2.0")]
    public class MetadataType
    {
    }

    [Serializable]
    [DebuggerStepThrough]
    public class SourceInfoMetadataType : MetadataType
    {
        [XmlElement("sourceinfo")]
        public SourceInfo SourceInfo { get; set; }
    }

    [Serializable]
    [DebuggerStepThrough]
    public class ClipInfoMetadataType : MetadataType
    {
        [XmlElement("clipinfo")]
        public ClipInfo ClipInfo { get; set; }
    }

    [Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [DesignerCategoryAttribute("code")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(Namespace = "urn:ASC:MHL:v2.0")]
    public class DirectoryHashType
    {
        public DirectoryHashTypePath path { get; set; }

        public DirectoryHashFormatContainerType content { get; set; }

        public DirectoryHashFormatContainerType structure { get; set; }

        public string previousPath { get; set; }

        public MetadataType metadata { get; set; }
    }

    [Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [DesignerCategoryAttribute("code")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "urn:ASC:MHL:v2.0")]
    public class DirectoryHashTypePath
    {
        [XmlAttribute()]
        public System.DateTime creationdate { get; set; }

        [XmlIgnoreAttribute()]
        public bool creationdateSpecified { get; set; }

        [XmlAttribute()]
        public System.DateTime lastmodificationdate { get; set; }

        [XmlIgnoreAttribute()]
        public bool lastmodificationdateSpecified { get; set; }

        [XmlTextAttribute()]
        public string Value { get; set; }
    }

    [Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [DesignerCategoryAttribute("code")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(Namespace = "urn:ASC:MHL:v2.0")]
    public class DirectoryHashFormatContainerType
    {
        public HashFormatType c4 { get; set; }

        public HashFormatType md5 { get; set; }

        public HashFormatType sha1 { get; set; }

        public HashFormatType xxh128 { get; set; }

        public HashFormatType xxh3 { get; set; }

        public HashFormatType xxh64 { get; set; }
    }

    [Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [DesignerCategoryAttribute("code")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(Namespace = "urn:ASC:MHL:v2.0")]
    public class HashType : IHashType
    {
        public HashTypePath path { get; set; }

        public HashFormatType c4 { get; set; }

        public HashFormatType md5 { get; set; }

        public HashFormatType sha1 { get; set; }

        public HashFormatType xxh128 { get; set; }

        public HashFormatType xxh3 { get; set; }

        public HashFormatType xxh64 { get; set; }

        public string previousPath { get; set; }

        public ClipInfoMetadataType metadata { get; set; }
    }

    [Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [DesignerCategoryAttribute("code")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "urn:ASC:MHL:v2.0")]
    public class HashTypePath
    {
        [XmlAttribute(DataType = "integer")]
        public string size { get; set; }

        [XmlAttribute()]
        public System.DateTime creationdate { get; set; }

        [XmlIgnoreAttribute()]
        public bool creationdateSpecified { get; set; }

        [XmlAttribute()]
        public System.DateTime lastmodificationdate { get; set; }

        [XmlIgnoreAttribute()]
        public bool lastmodificationdateSpecified { get; set; }

        [XmlTextAttribute()]
        public string Value { get; set; }
    }

    [Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [DesignerCategoryAttribute("code")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(Namespace = "urn:ASC:MHL:v2.0")]
    public class RootDirectoryHashType
    {
        public DirectoryHashFormatContainerType content { get; set; }

        public DirectoryHashFormatContainerType structure { get; set; }
    }
}
