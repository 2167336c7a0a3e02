/*
 * Plain holder types for manifest data: deletions, local and server file entries, registry
 * changes, drivers and OS media files, plus XmlNode/XElement conversion helpers. Registry changes
 * nest from RegistryChangeInfo to TargetInfo (hive and path) to ActionInfo (named action) to
 * RegObjectInfo, and each level keeps the list it was given. LocalFileInfo compares itself with a
 * BackendFileInfo by target path first and then by MD5. OSMediaFileInfo reads its entries straight
 * from a manifest file, and every Size property turns its text field into a number that falls back
 * to 0.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Security.Cryptography;
using System.Xml.Linq;
using System.Linq;

using utilities;

namespace xmlhelper
{
    /// <summary>
    /// One deletion entry: a target path in a partition, flagged as a file path or a registry key,
    /// with optional replacement data, container and mirror and new-release flags.
    /// </summary>
    public class DeleteNodeInfo
    {
        public PartitionType Partition { get; private set; }
        public bool IsRegisterKey { get; private set; }
        public string TargetPath { get; private set; }
        public string NewData { get; private set; }
        public string Container { get; private set; }

        public bool IsMirror { get; private set; }
        public bool IfNewRelease { get; private set; }

        /// <summary>
        /// Only the first four arguments are required; container stays null and both flags stay
        /// false unless the caller gives them.
        /// </summary>
        public DeleteNodeInfo(PartitionType part, bool reg, string path, string data, string container = null, bool isMirror = false, bool ifNewRelease = false)
        {
            Partition = part;
            IsRegisterKey = reg;
            TargetPath = path;
            NewData = data;
            Container = container;
            IsMirror = isMirror;
            IfNewRelease = ifNewRelease;
        }
    }
 
    /// <summary>
    /// Wraps a FullFileInfo that stands for the server copy of a file, so it can be told apart from
    /// a LocalFileInfo in the comparison methods.
    /// </summary>
    public class BackendFileInfo
    {
        public FullFileInfo FileInfo { get; private set; }

        public BackendFileInfo(FullFileInfo fullInfo)
        {
            LogWrapper.Logger.FatalIf(fullInfo.URL != null, "URL in ServerFileInfo must be valid!");
            FileInfo = fullInfo;
        }
    }

    /// <summary>
    /// A FullFileInfo that stands for the file on the local machine; it is copied from the given
    /// info through the base constructor.
    /// </summary>
    public class LocalFileInfo : FullFileInfo
    {

        public LocalFileInfo(FullFileInfo fullInfo) : base(fullInfo)
        {
            LogWrapper.Logger.FatalIf(fullInfo.URL == null, "URL in LocalFileInfo must be invalid!");
        }

        /// <summary>
        /// True when this file and the server file point to the same target path, whatever the MD5.
        /// </summary>
        public bool hasSameFileName(BackendFileInfo backendFile)
        {
            LogWrapper.Logger.FatalIf(URL == null && backendFile.FileInfo.URL != null, "this must be local file, parameter must be server file!");

            // Both paths get the same leading backslash and the same Utils.UnifyFileFullName
            // treatment, and the comparison ignores case, so for example "Bin\App.exe" and
            // "bin\app.exe" are taken as one name.
            string LocalPath = Utils.UnifyFileFullName("\\" + TargetPath);
            string ServerPath = Utils.UnifyFileFullName("\\" + backendFile.FileInfo.TargetPath);
            return string.Equals(LocalPath, ServerPath, StringComparison.OrdinalIgnoreCase);

        }
        /*
         * 在设计所需达到的功能性时，希望实现的功能为：在文件名没有发生变化时使用md5查看差异，
         *  当文件如果发生变化，即使md5值相同也认为该文件与服务器的版本不同。
         */
        public bool isSameFile(BackendFileInfo serverFile)
        {

            LogWrapper.Logger.FatalIf(URL == null && serverFile.FileInfo.URL != null, "this must be local file, parameter must be server file!");

            // The name check comes first and short-circuits, so a renamed file is reported as
            // different without looking at its MD5; the MD5 strings are also compared ignoring
            // case.
            bool bRet = hasSameFileName(serverFile)
                        && Utils.isStringEqualIgoreCase(MD5, serverFile.FileInfo.MD5);
            return bRet;
        }
    }

    /// <summary>
    /// One registry object inside an action: its type, name, kind and value, plus OldName for the
    /// name it had before.
    /// </summary>
    public class RegObjectInfo
    {
        public string Type { get; private set; }
        public string Name { get; private set; }
        public string Kind { get; private set; }
        public string Value { get; private set; }

        public string OldName { get; private set; }

        public RegObjectInfo(string type, string name, string kind, string value, string old_name)
        {
            Type = type;
            Name = name;
            Kind = kind;
            Value = value;
            OldName = old_name;
        }
    }

    /// <summary>
    /// A named action and the registry objects it applies to; the list passed in is kept as it is,
    /// not copied, so later changes to it show here.
    /// </summary>
    public class ActionInfo
    {
        public string Name { get; private set; }
        public List<RegObjectInfo> ObjInfos { get; private set; }

        public ActionInfo(string name, List<RegObjectInfo> regObjectInfos)
        {
            Name = name;
            ObjInfos = regObjectInfos;
        }
    }

    /// <summary>
    /// A registry location, given as hive and path, with the actions to run there.
    /// </summary>
    public class TargetInfo
    {
        public string Hive { get; private set; }
        public string Path { get; private set; }
        public List<ActionInfo> ActionInfos { get; private set; }

        public TargetInfo(string hive, string path, List<ActionInfo> actInfos)
        {
            Hive = hive;
            Path = path;
            ActionInfos = actInfos;
        }
    }

    /// <summary>
    /// The top of a registry change: the partition and container it belongs to, and every registry
    /// target to change.
    /// </summary>
    public class RegistryChangeInfo
    {
        public PartitionType Partition { get; private set; }
        public string Container { get; private set; }
        public List<TargetInfo> TargetInfos { get; private set; }

        public RegistryChangeInfo(PartitionType part, string container, List<TargetInfo> targetInfos)
        {
            Partition = part;
            Container = container;
            TargetInfos = targetInfos;
        }
    }

    /// <summary>
    /// A driver platform with its driver list; the list starts empty and callers fill it through
    /// Drivers, since only the setter is private.
    /// </summary>
    public class PrimaryDriverInfo
    {
        public DriverPlatformInfo PlatformInfo { get; private set; }
        public List<DriverNodeInfo> Drivers { get; private set; }
        public PrimaryDriverInfo(DriverPlatformInfo driverPlatformInfo)
        {
            this.PlatformInfo = driverPlatformInfo;
            this.Drivers = new List<DriverNodeInfo>();
        }

    }

    /// <summary>
    /// Identifies a driver platform by Id and PhId, with a readable description.
    /// </summary>
    public class DriverPlatformInfo
    {
        public string Id { get; private set; }
        public string PhId { get; private set; }
        public string Description { get; private set; }
        public DriverPlatformInfo(string id, string phId, string description)
        {
            Id = id;
            PhId = phId;
            Description = description;
        }
    }

    /// <summary>
    /// One downloadable driver: title, URL, size as text and SHA-256 hash.
    /// </summary>
    public class DriverNodeInfo
    {
        public string Title { get; private set; }
        public string Url { get; private set; }
        public string SizeString { get; private set; }
        public string Sha256 { get; private set; }

        /// <summary>
        /// Parsed on each read: "4096" gives 4096, while an empty, non-numeric or out-of-range
        /// string gives 0, because TryParse leaves the value at 0 when it fails.
        /// </summary>
        public Int64 Size
        {
            get
            {
                Int64 iSize = 0;
                if (!String.IsNullOrEmpty(this.SizeString) && Int64.TryParse(this.SizeString, out iSize))
                {
                    LogWrapper.Logger.Info(string.Format("Get the DriverNodeInfo size value {0}", iSize));
                }
                return iSize;
            }
        }
        public DriverNodeInfo(string title, string url, string sizeString, string sha256)
        {
            Title = title;
            Url = url;
            SizeString = sizeString;
            Sha256 = sha256;
        }
    }

    /// <summary>
    /// A file entry with target path, text size and SHA-256; unlike the driver and media types, all
    /// of its properties can be set by anyone.
    /// </summary>
    public class BaseSOSFileInfo
    {
        public string TargetPath { get; set; }
        public string SizeString { get; set; }
        public string Sha256 { get; set; }

        /// <summary>
        /// Same parsing as DriverNodeInfo.Size: 0 for empty or unparseable text, and the value is
        /// logged only when parsing succeeds.
        /// </summary>
        public Int64 Size
        {
            get
            {
                Int64 iSize = 0;
                if (!String.IsNullOrEmpty(this.SizeString) && Int64.TryParse(this.SizeString, out iSize))
                {
                    LogWrapper.Logger.Info(string.Format("Get the DriverNodeInfo size value {0}", iSize));
                }
                return iSize;
            }
        }
    }

    /// <summary>
    /// A Windows image file (.wim, .swm or .esd) listed in a manifest, together with the vendor
    /// version of the manifest's version element.
    /// </summary>
    public class OSMediaFileInfo
    {
        /// <summary>
        /// Extensions are compared ignoring case, so "install.esd" matches ".ESD".
        /// </summary>
        static private IReadOnlyList<string> OS_MEDIA_FILE_EXTENSIONS = new List<string>() { ".WIM", ".SWM", ".ESD" };

        private const String XML_NODE_FILE_NODE = "filenode";
        private const String XML_NODE_TARGET_PATH = "target_path";
        private const String XML_NODE_SIZE = "size";
        private const String XML_NODE_SHA2 = "sha2";
        private const String XML_ATTRIBUTE_VENDOR_VERSION = "vendorversion";

        private const String XML_NODE_VERSION = "version";
        private const String XML_NODE_OBJECT = "Object";

        public string TargetPath { get; set; }
        public string SizeString { get; set; }
        public string Sha256 { get; set; }

        public string VendorVersionString { get; set; }

        /// <summary>
        /// Works the same way as the other Size properties, falling back to 0.
        /// </summary>
        public Int64 Size
        {
            get
            {
                Int64 iSize = 0;
                if (!String.IsNullOrEmpty(this.SizeString) && Int64.TryParse(this.SizeString, out iSize))
                {
                    LogWrapper.Logger.Info(string.Format("Get the DriverNodeInfo size value {0}", iSize));
                }
                return iSize;
            }
        }

        /// <summary>
        /// Null when the text is blank or isn't a version that Version.TryParse accepts: "10.0.1"
        /// gives 10.0.1, but "10" alone gives null because at least two parts are needed.
        /// </summary>
        public Version VendorVersion
        {
            get
            {
                Version version = null;
                if (!String.IsNullOrWhiteSpace(this.VendorVersionString) && Version.TryParse(this.VendorVersionString, out version))
                {
                    LogWrapper.Logger.Info(string.Format("Get the vendor version value for os media is {0}", version));
                }
                return version;
            }
        }

        /// <summary>
        /// Returns null when the file is missing, has no child elements, has no version element
        /// with both children and attributes, or has no filenode under it; otherwise it returns a
        /// list that may be empty.
        /// </summary>
        public static IEnumerable<OSMediaFileInfo> LoadMediaInfoFromFile(string manifestFilePath)
        {
            List<OSMediaFileInfo> listMediaFiles = null;

            try
            {
                if (File.Exists(manifestFilePath))
                {
                    XElement manifestXML = XElement.Load(manifestFilePath);
                    if (manifestXML != null && manifestXML.HasElements)
                    {
                        // Element names are looked up in the root's default namespace, so
                        // manifests that declare one still match; the vendorversion attribute is
                        // looked up without a namespace.
                        XNamespace xNameSpace = manifestXML.GetDefaultNamespace();
                        // Only the first version element in document order is read; any others are
                        // ignored.
                        XElement versionXML = manifestXML.Descendants(xNameSpace + XML_NODE_VERSION).FirstOrDefault();

                        if (versionXML != null && versionXML.HasElements && versionXML.HasAttributes)
                        {
                            IEnumerable<XElement> fileNodeXML = versionXML.Descendants(xNameSpace + XML_NODE_FILE_NODE);
                            if (fileNodeXML != null && fileNodeXML.Count() > 0)
                            {
                                listMediaFiles = new List<OSMediaFileInfo>();
                                foreach (XElement fileEntryXML in fileNodeXML)
                                {
                                    XElement targetPathXML = fileEntryXML.Element(xNameSpace + XML_NODE_TARGET_PATH);
                                    XElement fileSizeXML = fileEntryXML.Element(xNameSpace + XML_NODE_SIZE);
                                    XElement fileSha2XML = fileEntryXML.Element(xNameSpace + XML_NODE_SHA2);

                                    // A filenode without target_path gives a null extension, which
                                    // matches nothing, so that entry is skipped.
                                    if (OS_MEDIA_FILE_EXTENSIONS.Contains(Path.GetExtension(targetPathXML?.Value), StringComparer.InvariantCultureIgnoreCase))
                                    {
                                        OSMediaFileInfo mediaFile = new OSMediaFileInfo();
                                        // After a match, a missing size, sha2 or vendorversion
                                        // throws inside the try, and the catch then discards the
                                        // whole list, not just that entry.
                                        mediaFile.TargetPath = targetPathXML.Value;
                                        mediaFile.SizeString = fileSizeXML.Value;
                                        mediaFile.Sha256 = fileSha2XML.Value;

                                        mediaFile.VendorVersionString = versionXML.Attribute(XML_ATTRIBUTE_VENDOR_VERSION).Value;

                                        listMediaFiles.Add(mediaFile);
                                    }
                                }

                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The full exception is logged, and the method then returns null, the same as when
                // no media was found.
                LogWrapper.Logger.Error(String.Format("Failed to load the os media info from {0} with exception {1}", manifestFilePath, ex));
                listMediaFiles = null;
            }

            return listMediaFiles;
        }
    }

    public static class XMLExtensions
    {
        /// <summary>
        ///     Convert an XmlNode to an XElement
        /// </summary>
        /// <param name="node">The XmlNode to convert</param>
        /// <returns>The converted XElement</returns>
        public static System.Xml.Linq.XElement GetXElement(this XmlNode node)
        {
            // The node is written into a fresh XDocument, and the writer is disposed before Root
            // is read, so all of the written content is there.
            XDocument doc = new XDocument();
            using (XmlWriter xmlWriter = doc.CreateWriter())
                node.WriteTo(xmlWriter);
            return doc.Root;
        }

        /// <summary>
        ///     Convert an XElement to an XmlNode
        /// </summary>
        /// <param name="element">The XElement to convert</param>
        /// <returns>The converted XmlNode</returns>
        public static System.Xml.XmlNode GetXmlNode(this XElement element)
        {
            using (XmlReader xmlReader = element.CreateReader())
            {
                // following two secure properties protect from Denial of Service and Limited Resolver attacks
                xmlReader.Settings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
                xmlReader.Settings.MaxCharactersFromEntities = 1024;

                // The result is a whole XmlDocument whose DocumentElement holds the converted
                // element, so callers that want the element itself take DocumentElement.
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(xmlReader);
                return xmlDoc;
            }
        }
    }
}
