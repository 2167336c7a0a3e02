namespace xmlhelper.PrimaryDriverManifest {
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class platform {
        
        private driver[] driversField;
        
        private string idField;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("driver", typeof(driver), IsNullable=false)]
        public driver[] drivers {
            get {
                return this.driversField;
            }
            set {
                this.driversField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }
}
