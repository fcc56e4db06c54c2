namespace FenleNex.Win.SharedDependencies.MHL {
    using System.Xml.Serialization;

    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:ASC:MHL:DIRECTORY:v2.0")]
    [System.Xml.Serialization.XmlRootAttribute("ascmhldirectory", Namespace="urn:ASC:MHL:DIRECTORY:v2.0", IsNullable=false)]
    public partial class DirectoryType {
        
        private System.Collections.Generic.List<HashlistType> hashlistField;
        
        public DirectoryType() {
            this.hashlist = new System.Collections.Generic.List<HashlistType>();
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("hashlist")]
        public System.Collections.Generic.List<HashlistType> hashlist {
            get {
                return this.hashlistField;
            }
            set {
                this.hashlistField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:ASC:MHL:DIRECTORY:v2.0")]
    public partial class HashlistType {
        
        private string pathField;
        
        private HashFormatType c4Field;
        
        private string sequencenrField;
        
        /// <remarks/>
        public string path {
            get {
                return this.pathField;
            }
            set {
                this.pathField = value;
            }
        }
        
        /// <remarks/>
        public HashFormatType c4 {
            get {
                return this.c4Field;
            }
            set {
                this.c4Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string sequencenr {
            get {
                return this.sequencenrField;
            }
            set {
                this.sequencenrField = value;
            }
        }
    }
}
