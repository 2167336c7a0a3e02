/*
 * XML model of the local manifest: a system root holding ossets/os, drivers/driver and apps/app
 * lists. Each item carries title, sha256 and size attributes, and its element text is the file
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace OSRIUtils
{
    [Serializable]
    [XmlRoot("system")]
    public class OSRILocalManifestData
    {
        [XmlArray("ossets"), XmlArrayItem("os")]
        public List<OSSets> LocalOSList { get; set; }

        [XmlArray("drivers"), XmlArrayItem("driver")]
        public List<Drivers> LocalDriverList { get; set; }

        [XmlArray("apps"), XmlArrayItem("app")]
        public List<Apps> LocalAppList { get; set; }
    }

    /// <summary>
    /// Size is kept as the attribute's raw text, not as a number.
    /// </summary>
    [Serializable]
    public class BaseFileInfo
    {
        [XmlAttribute("title")]
        public string Title { get; set; }

        [XmlAttribute("sha256")]
        public string Sha256 { get; set; }

        [XmlAttribute("size")]
        public string Size { get; set; }
    }

    [Serializable]
    public class OSSets : BaseFileInfo
    {
        [XmlText]
        public string OS { get; set; }
    }

    [Serializable]
    public class Drivers : BaseFileInfo
    {
        [XmlText]
        public string Driver { get; set; }
    }

    [Serializable]
    public class Apps : BaseFileInfo
    {
        [XmlText]
        public string APP { get; set; }
    }
}
