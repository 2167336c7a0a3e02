/*
 * XmlSerializer model of the primary application manifest, nested as Object, then appInfo, then
 * platform, then app. Object and appInfo repeat their children inline, because XmlElement on an
 * array puts each item directly under the parent. In contrast, platform.apps uses XmlArrayItem, so
 * its items sit inside an apps wrapper element. Every value is an unparsed string.
 * MediaContentInfo.CheckPrimaryApps reads url, sha256, title and vendorversion from each app to
 * find and log its file on the media.
 */
namespace xmlhelper.PrimaryAppManifest {
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class Object {
        /// <summary>
        /// Serialized as repeated &lt;appInfo&gt; elements directly under Object, with no wrapper
        /// element.
        /// </summary>
        private appInfo[] appInfoField;

        private string idField;
        
        [System.Xml.Serialization.XmlElementAttribute("appInfo")]
        public appInfo[] appInfo {
            get {
                return this.appInfoField;
            }
            set {
                this.appInfoField = value;
            }
        }
        
        /// <summary>
        /// Plain attribute string; nothing here checks its value the way the package info parser
        /// checks Id.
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

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class appInfo {
        private platform[] platformField;

        private string createdField;
        
        /// <summary>
        /// Each &lt;platform&gt; element appears directly inside its appInfo, one per array item.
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

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class platform {
        
        private app[] appsField;
        
        private string idField;
        
        private string phidField;
        
        private string descriptionField;

        private string lobField;

        /// <summary>
        /// Held as a raw string; it is not converted to any enum in this model.
        /// </summary>
        private string mediakeyField;

        /// <summary>
        /// Items are expected as &lt;apps&gt;&lt;app .../&gt;&lt;/apps&gt;. IsNullable=false means
        /// null items are left out rather than written as nil elements.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("app", typeof(app), IsNullable=false)]
        public app[] apps {
            get {
                return this.appsField;
            }
            set {
                this.appsField = value;
            }
        }
        
        /// <summary>
        /// id and phid are separate attributes, and neither is parsed or checked for uniqueness
        /// here.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string phid {
            get {
                return this.phidField;
            }
            set {
                this.phidField = value;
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
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string lob {
            get {
                return this.lobField;
            }
            set {
                this.lobField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string mediakey {
            get {
                return this.mediakeyField;
            }
            set {
                this.mediakeyField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class app {
        
        private string titleField;
        
        private string urlField;
        
        /// <summary>
        /// Kept as text; unlike the driver model, app offers no numeric size accessor.
        /// </summary>
        private string sizeField;

        /// <summary>
        /// Used verbatim as a folder name under the apps content folder, so its case and format
        /// must match the folder on disk.
        /// </summary>
        private string sha256Field;
        
        private string subsystemField;
        
        private string releasedateField;
        
        private string dellversionField;
        
        private string vendorversionField;
        
        private string swbidField;
        
        private string revisionField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string url {
            get {
                return this.urlField;
            }
            set {
                this.urlField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string size {
            get {
                return this.sizeField;
            }
            set {
                this.sizeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string sha256 {
            get {
                return this.sha256Field;
            }
            set {
                this.sha256Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string subsystem {
            get {
                return this.subsystemField;
            }
            set {
                this.subsystemField = value;
            }
        }
        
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
        public string dellversion {
            get {
                return this.dellversionField;
            }
            set {
                this.dellversionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string vendorversion {
            get {
                return this.vendorversionField;
            }
            set {
                this.vendorversionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string swbid {
            get {
                return this.swbidField;
            }
            set {
                this.swbidField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string revision {
            get {
                return this.revisionField;
            }
            set {
                this.revisionField = value;
            }
        }
    }
}
