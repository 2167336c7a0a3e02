/*
 * Models one package info entry for the .NET XmlSerializer. Each of its thirteen string properties
 * maps to a same-named XML attribute on an anonymous type. Values are kept as raw strings with no
 * parsing or checks, so an attribute that is absent leaves its property null. The first six names
 * match the attribute keys that MediaConsolidationPackageInfoParser compares by hand, so one entry
 * can be read either way. The class is partial, so further members may be declared elsewhere.
 */
namespace xmlhelper.PackageInfoManifest {
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class osmediaPackageinfoEntry {
       
        /// <summary>
        /// Backing fields hold exactly what the serializer reads; nothing here trims or normalizes
        /// them.
        /// </summary>
        private string mediacodenameField;
        
        private string osbuildnumField;
        
        private string kitnumField;
        
        private string partnumField;
        
        private string swbnumField;
        
        private string descriptionField;
        
        private string excaliburbuildnumField;
        
        private string oscodeField;
        
        private string ossubcodeField;
        
        private string oslanguageField;
        
        private string releasedateField;
        
        private string osversionField;
        
        private string osnameField;
        
        /// <summary>
        /// XmlAttribute without an explicit name uses the property name, so renaming any property
        /// here changes the XML attribute it binds to.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string mediacodename {
            get {
                return this.mediacodenameField;
            }
            set {
                this.mediacodenameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string osbuildnum {
            get {
                return this.osbuildnumField;
            }
            set {
                this.osbuildnumField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string kitnum {
            get {
                return this.kitnumField;
            }
            set {
                this.kitnumField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string partnum {
            get {
                return this.partnumField;
            }
            set {
                this.partnumField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string swbnum {
            get {
                return this.swbnumField;
            }
            set {
                this.swbnumField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        /// <summary>
        /// This attribute and those after it have no matching key in the hand-written parser, so
        /// they are available only through serialization.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string excaliburbuildnum {
            get {
                return this.excaliburbuildnumField;
            }
            set {
                this.excaliburbuildnumField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string oscode {
            get {
                return this.oscodeField;
            }
            set {
                this.oscodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ossubcode {
            get {
                return this.ossubcodeField;
            }
            set {
                this.ossubcodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string oslanguage {
            get {
                return this.oslanguageField;
            }
            set {
                this.oslanguageField = value;
            }
        }
        
        /// <summary>
        /// Kept as text with no date conversion, so any date format round-trips unchanged.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string releasedate {
            get {
                return this.releasedateField;
            }
            set {
                this.releasedateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string osversion {
            get {
                return this.osversionField;
            }
            set {
                this.osversionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string osname {
            get {
                return this.osnameField;
            }
            set {
                this.osnameField = value;
            }
        }
    }
}
