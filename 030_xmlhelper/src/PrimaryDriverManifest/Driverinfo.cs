/*
 * XML-serialization types for the primary driver manifest, with a driverinfo element that has a
 * created attribute and repeated platform child elements.
 */
namespace xmlhelper.PrimaryDriverManifest {
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class driverinfo {
        
        private platform[] platformField;
        
        private string createdField;

        /// <summary>
        /// Because XmlElementAttribute sits on the array, each item is written as its own platform
        /// element directly under driverinfo, with no wrapping element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("platform")]
        public platform[] platform {
            get {
                return this.platformField;
            }
            set {
                this.platformField = value;
            }
        }
        
        /// <summary>
        /// With no name given, the attribute takes the property name, "created".
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string created {
            get {
                return this.createdField;
            }
            set {
                this.createdField = value;
            }
        }
    }
}
