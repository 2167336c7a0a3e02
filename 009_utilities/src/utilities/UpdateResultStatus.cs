/*
 * Describes an update result record for XmlSerializer, with a root element named Root and one
 * string element per field.
 */
using System;
using System.Xml.Serialization;

namespace utilities
{
    [Serializable()]
    [XmlRoot("Root")]
    public class UpdateResultStatus
    {
        public const string StatusNone = "None";
        public const string StatusUnknown = "Unknown";

        /// <summary>
        /// Element names differ from field names, so renaming a field keeps the XML format, while
        /// editing these strings changes it.
        /// </summary>
        [XmlElement("WinResult")]
        public String WinAppStatus;

        [XmlElement("SosResult")]
        public String SosStatus;

        [XmlElement("WreResult")]
        public String WinreStatus;

        [XmlElement("CurrentSOSVersion")]
        public String CurrentSOSVersion;

        [XmlElement("CurrentWinAppVersion")]
        public String CurrentWinAppVersion;

        [XmlElement("TargetVersion")]
        public String TargetVersion;
    }
}
