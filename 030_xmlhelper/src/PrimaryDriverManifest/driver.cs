/*
 * XmlSerializer model of one primary driver manifest entry. It has the same ten string attributes
 * as the application entry, plus a computed numeric size that is never serialized.
 * CheckPrimaryDrivers reads url, subsystem, sha256, title and vendorversion from it to find and
 * log the driver file. Every stored value remains a raw string.
 */
namespace xmlhelper.PrimaryDriverManifest {
    using System.Xml.Serialization;

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class driver {
        
        private string titleField;
        
        /// <summary>
        /// The last path segment of this URL becomes the expected file name on the media.
        /// </summary>
        private string urlField;
        
        private string sizeField;

        private string sha256Field;
        
        /// <summary>
        /// Forms the first folder level under the drivers content folder, ahead of the sha256
        /// folder.
        /// </summary>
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

        /// <summary>
        /// XmlIgnore keeps this computed value out of both reading and writing, so it always
        /// reflects the current size string.
        /// </summary>
        [XmlIgnore]
        public long sizeValue
        {
            get
            {
                long l = 0;
                // Returns 0 when the size is null, blank, non-numeric or outside the long range.
                // For example, "1048576" gives 1048576 and "12 MB" gives 0, while TryParse still
                // accepts a signed value such as "-5".
                if (!string.IsNullOrWhiteSpace(size) && long.TryParse(size, out l))
                {
                    return l;
                }
                return 0;
            }
        }

        /// <summary>
        /// Used verbatim as a folder name, so its text must match the folder on disk.
        /// </summary>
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
