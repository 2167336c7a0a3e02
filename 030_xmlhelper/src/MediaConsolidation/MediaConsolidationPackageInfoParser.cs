/*
 * Reads OS package metadata from a media's PackageInfo XML and checks that a media drive holds the
 * driver and application files its manifests list. ParsePackageInfo loads the document through a
 * reader from utilities.XMLHelper.DisableExternalEntityExpansion. It finds the first root child
 * named Object whose Id is ospackageinfo, and hands that element's grandchild to
 * ReadPackageInfoItems, which fills the caller's ref strings. MediaContentInfo derives each
 * expected path from one drive root. Its CheckPrimaryDrivers and CheckPrimaryApps walk manifest
 * entries and return a MediaContentStatus value at the first missing item.
 * MediaConsolidationPackageInfo holds the same six values the parser produces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace xmlhelper.MediaConsolidation
{
    public class MediaConsolidationPackageInfo
    {
        private string _mediaCodeName;
        private string _osBuildNumber;
        private string _kitNumber;
        private string _partNumber;
        private string _softwareBundleNumber;
        private string _description;
        /// <summary>
        /// Values are stored exactly as passed, nulls included, and no property can change them
        /// afterwards.
        /// </summary>
        public MediaConsolidationPackageInfo(string mediaCodeName, string osBuildNumber, string kitNumber, string partNumber, string softwareBundleNumber, string description)
        {
            _mediaCodeName = mediaCodeName;
            _osBuildNumber = osBuildNumber;
            _kitNumber = kitNumber;
            _partNumber = partNumber;
            _softwareBundleNumber = softwareBundleNumber;
            _description = description;
        }

        public string MediaCodeName => _mediaCodeName;

        public string OSBuildNumber => _osBuildNumber;

        public string KitNumber => _kitNumber;

        public string PartNumber => _partNumber;
        
        public string SoftwareBundleNumber => _softwareBundleNumber;

        public string Description => _description;
    }

    public class MediaConsolidationPackageInfoParser
    {
 		// Constants for parsing package info
        const string PACKAGE_INFO_NODE_NAME = "Object";
        /// <summary>
        /// The element name, this attribute name's value and the Id value below are all matched
        /// ignoring case, so Id="OSPackageInfo" also selects the element.
        /// </summary>
        const string PACKAGE_INFO_NODE_ATTRIBUTE_NAME = "Id";
        const string PACKAGE_INFO_NODE_ATTRIBUTE_VALUE = "ospackageinfo";

        /// <summary>
        /// These keys are compared with the name of each entry's first attribute, not with the
        /// entry's element name, again ignoring case.
        /// </summary>
        const string PACKAGE_INFO_ENTRY_NODE_NAME_MEDIA_CODE_NAME = "mediacodename";
        const string PACKAGE_INFO_ENTRY_NODE_NAME_OS_BUILD_NUMBER = "osbuildnum";
        const string PACKAGE_INFO_ENTRY_NODE_NAME_KIT_NUMBER = "kitnum";
        const string PACKAGE_INFO_ENTRY_NODE_NAME_PART_NUMBER = "partnum";
        const string PACKAGE_INFO_ENTRY_NODE_NAME_SWB_NUMBER = "swbnum";
        const string PACKAGE_INFO_ENTRY_NODE_NAME_DESCRIPTION = "description";

        /// <summary>
        /// Fields whose key never appears keep the value the caller passed in, so callers should
        /// set their defaults before the call. If the reader is null, nothing is loaded and all six
        /// stay as they were.
        /// </summary>
        public static void ParsePackageInfo(string packageInfoPath, ref string mediaCodeName, 
            ref string osBuildName, ref string kitNumber, ref string partNumber, ref string swbNumber, ref string description)
        {
            XmlDocument doc = new XmlDocument();
            // doc is passed by ref, so the helper may replace the instance; Load is therefore
            // called on doc only after this returns, and the using disposes the reader once
            // loading ends.
            using (XmlReader reader = utilities.XMLHelper.DisableExternalEntityExpansion(ref doc, packageInfoPath))
            {
                if (reader != null)
                {
                    doc.Load(reader);
                    XmlElement root = doc.DocumentElement;
                    for (int i = 0; i < root.ChildNodes.Count; i++)
                    {
                        // string.Compare with ignoreCase true returns 0 on case-insensitive
                        // equality; comment and text children have names such as "#comment", so
                        // they never match.
                        if (string.Compare(root.ChildNodes[i].Name, PACKAGE_INFO_NODE_NAME, true) == 0)
                        {
                            XmlElement element = (XmlElement)root.ChildNodes[i];
                            if (element.Attributes[PACKAGE_INFO_NODE_ATTRIBUTE_NAME] != null)
                            {
                                if (string.Compare(element.Attributes[PACKAGE_INFO_NODE_ATTRIBUTE_NAME].Value, PACKAGE_INFO_NODE_ATTRIBUTE_VALUE, true) == 0)
                                {
                                    // Entries sit two levels below the Object element: for <Object
                                    // Id="ospackageinfo"><a><b><e kitnum="K1"/></b></a></Object>,
                                    // the node passed in is b, and each child of b is one entry.
                                    ReadPackageInfoItems(root.ChildNodes[i].FirstChild.FirstChild, ref mediaCodeName,
                                        ref osBuildName, ref kitNumber, ref partNumber, ref swbNumber, ref description);
                                    // Only the first matching Object is read; any later one is
                                    // ignored.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        private static void ReadPackageInfoItems(XmlNode packageInfoNode, ref string mediaCodeName, 
            ref string osBuildName, ref string kitNumber, ref string partNumber, ref string swbNumber, ref string description)
        {
            // Each child adds only its first attribute: its name picks the target and its value is
            // copied. For <e kitnum="K1" partnum="P1"/>, only kitNumber becomes "K1". A later
            // entry with the same key overwrites an earlier one, and unknown names are skipped.
            for (int i = 0; i < packageInfoNode.ChildNodes.Count; i++)
            {
                string attributeName = packageInfoNode.ChildNodes[i].Attributes[0].Name;
                if (string.Compare(attributeName, PACKAGE_INFO_ENTRY_NODE_NAME_MEDIA_CODE_NAME, true) == 0)
                {
                    mediaCodeName = packageInfoNode.ChildNodes[i].Attributes[0].Value;
                }
                else if (string.Compare(attributeName, PACKAGE_INFO_ENTRY_NODE_NAME_OS_BUILD_NUMBER, true) == 0)
                {
                    osBuildName = packageInfoNode.ChildNodes[i].Attributes[0].Value;
                }
                else if (string.Compare(attributeName, PACKAGE_INFO_ENTRY_NODE_NAME_KIT_NUMBER, true) == 0)
                {
                    kitNumber = packageInfoNode.ChildNodes[i].Attributes[0].Value;
                }
                else if (string.Compare(attributeName, PACKAGE_INFO_ENTRY_NODE_NAME_PART_NUMBER, true) == 0)
                {
                    partNumber = packageInfoNode.ChildNodes[i].Attributes[0].Value;
                }
                else if (string.Compare(attributeName, PACKAGE_INFO_ENTRY_NODE_NAME_SWB_NUMBER, true) == 0)
                {
                    swbNumber = packageInfoNode.ChildNodes[i].Attributes[0].Value;
                }
                else if (string.Compare(attributeName, PACKAGE_INFO_ENTRY_NODE_NAME_DESCRIPTION, true) == 0)
                {
                    description = packageInfoNode.ChildNodes[i].Attributes[0].Value;
                }
            }
        }
    }

    /// <summary>
    /// Each value is a distinct bit, so several failures can be OR-ed into one status. Ready is
    /// zero, meaning no bit is set; for example, NoOsImage | NoPackageInfo gives 0x410.
    /// </summary>
    public enum MediaContentStatus
    {
        Ready = 0x0,
        NoPrimaryDriverManifest = 0x01,
        NoPrimaryDrivers = 0x02,
        NoPrimaryAppManifest = 0x04,
        NoPrimaryApps = 0x08,
        NoOsImage = 0x10,
        NoUnattendFile = 0x20,
        NoCSUnattendFile = 0x40,
        NoPlatformManifest = 0x80,
        NoPartitionSchemaWithDsp = 0x100,
        NoPartitionSchemaWithoutDsp = 0x200,
        NoPackageInfo = 0x400,
        InvalidPackageInfoFile = 0x800,
    }

    /// <summary>
    /// Each path below is built on demand from MediaDriveRoot under a fixed Media folder layout;
    /// only the Check methods touch the file system.
    /// </summary>
    public class MediaContentInfo
    {
        public MediaContentInfo(string mediaDriveRoot)
        {
            MediaDriveRoot = mediaDriveRoot;
        }

        public string MediaDriveRoot { get; private set; }

        public string BaseOSFolder => Path.Combine(MediaDriveRoot, "Media", "OS", "BASEOS");

        public string DriversContentFolder => Path.Combine(MediaDriveRoot, "Media", "Drivers", "Content");

        public string AppsContentFolder => Path.Combine(MediaDriveRoot, "Media", "Apps", "Content");

        public string PrimaryDriverManifestPath => Path.Combine(MediaDriveRoot, "Media", "Drivers", "Manifests", "primarydrivermanifest.xml");

        public string PrimaryAppManifestPath => Path.Combine(MediaDriveRoot, "Media", "Apps", "Manifests", "primaryappmanifest.xml");

        public string UnattendFilePath => Path.Combine(MediaDriveRoot, "Media", "OS", "OSRI", "config", "unattend.xml");

        public string CSUnattendFilePath => Path.Combine(MediaDriveRoot, "Media", "OS", "OSRI", "CS", "unattend.xml");

        /// <summary>
        /// For platformId "0A1B" this yields
        /// &lt;root&gt;\Media\OS\OSRI\config\osri_manifest-0A1B.xml; the id is concatenated
        /// unchanged.
        /// </summary>
        public string GetPlatformOsriManifest(string platformId)
        {
            return Path.Combine(MediaDriveRoot, "Media", "OS", "OSRI", "config", "osri_manifest-" + platformId + ".xml");
        }

        public string DspPartitionSchemaPath => Path.Combine(MediaDriveRoot, "Media", "OS", "OSRI", "config", "partition_schema_manifest.xml");

        public string NoDspPartitionSchemaPath => Path.Combine(MediaDriveRoot, "Media", "OS", "OSRI", "config", "partition_schema_manifest_no_dsp.xml");

        public string PackageInfoPath => Path.Combine(MediaDriveRoot, "PackageInfo.xml");

        /// <summary>
        /// A null or empty sequence fails at once. Count() enumerates the sequence once before the
        /// loop enumerates it again.
        /// </summary>
        public MediaContentStatus CheckPrimaryDrivers(IEnumerable<PrimaryDriverManifest.driver> drivers)
        {
            if (drivers == null || drivers.Count() <= 0)
            {
                LogWrapper.Logger.Error("Can not find primary drivers for current platform.");
                return MediaContentStatus.NoPrimaryDrivers;
            }

            foreach (var driver in drivers)
            {
                // The null-conditional catches a null element as well as a blank url, and either
                // one stops the check with NoPrimaryDrivers.
                if (string.IsNullOrWhiteSpace(driver?.url))
                {
                    LogWrapper.Logger.Error("Primary driver URL cannot be null or empty!");
                    return MediaContentStatus.NoPrimaryDrivers;
                }
                LogWrapper.Logger.Debug("Primary driver: " + driver.title + ", version: " + driver.vendorversion);
                // The Uri constructor throws for a malformed or relative url, and that exception
                // is not caught here.
                var uri = new Uri(driver.url);
                string fileName = System.IO.Path.GetFileName(uri.LocalPath);
                string fullPath = System.IO.Path.Combine(DriversContentFolder, driver.subsystem, driver.sha256, fileName);
                if (!File.Exists(fullPath))
                {
                    LogWrapper.Logger.Error("Can not find primary driver file - " + fullPath);
                    return MediaContentStatus.NoPrimaryDrivers;
                }
            }
            // Reached only when every listed driver file exists.
            return MediaContentStatus.Ready;
        }

        public MediaContentStatus CheckPrimaryApps(IEnumerable<PrimaryAppManifest.app> apps)
        {
            if (apps == null || apps.Count() <= 0)
            {
                LogWrapper.Logger.Error("Can not find primary applications for current platform.");
                return MediaContentStatus.NoPrimaryApps;
            }
            foreach (var app in apps)
            {
                // A null element or a blank url ends the check with NoPrimaryApps.
                if (string.IsNullOrWhiteSpace(app?.url))
                {
                    LogWrapper.Logger.Error("Primary application URL cannot be null or empty!");
                    return MediaContentStatus.NoPrimaryApps;
                }
                LogWrapper.Logger.Debug("Primary application: " + app.title + ", version: " + app.vendorversion);
                var uri = new Uri(app.url);
                string fileName = System.IO.Path.GetFileName(uri.LocalPath);
                string fullPath = System.IO.Path.Combine(AppsContentFolder, app.sha256, fileName);
                if (!File.Exists(fullPath))
                {
                    LogWrapper.Logger.Error("Can not find primary application file - " + fullPath);
                    return MediaContentStatus.NoPrimaryApps;
                }
            }
            return MediaContentStatus.Ready;
        }
    }
}
