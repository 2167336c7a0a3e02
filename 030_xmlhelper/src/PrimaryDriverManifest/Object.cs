/*
 * Serialization type whose driverinfo elements appear repeated directly inside it, next to an Id
 * attribute.
 */
namespace xmlhelper.PrimaryDriverManifest {
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class Object {
        
        private driverinfo[] driverinfoField;
        
        private string idField;
        
        /// <summary>
        /// Each array item maps to a sibling driverinfo element with no wrapper, and an empty array
        /// or null writes none.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("driverinfo")]
        public driverinfo[] driverinfo {
            get {
                return this.driverinfoField;
            }
            set {
                this.driverinfoField = value;
            }
        }
        
        /// <summary>
        /// No name is given, so the XML attribute is spelled "Id", matching case exactly when read
        /// back.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }
}
