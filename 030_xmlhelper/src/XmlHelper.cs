/*
 * Reads and writes several XML manifests. CloudOSRI.parse walks a system node and gathers, for
 * each set tag it knows, the item entries that have text, together with their attributes.
 * OsversionRange pulls an optional OS version window from a content node. SOSRelException parses
 * upgradeexceptions files into BackendUpInfo lists, splits them into per-version elements with
 * their platform lists, and can wrap such elements back into a new exception element.
 * SOSDrvManifest keeps an on-disk list of installed driver files: each update reads the current
 * list, replaces entries by file name and rewrites the whole file. SOSCopyItem classifies copy
 * targets by partition and container, and SignatureHeader builds an XML signature skeleton with
 * empty value slots.
 */
using DorviNor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using excaliburehelper;
using System.Text.RegularExpressions;
using utilities;
using static xmlhelper.SOSRelException;

namespace xmlhelper
{
    /// <summary>
    /// Element and attribute names for the cloud manifest; the set and item tag pairs below are
    /// registered in CloudOSRI.NodeSetsList, which drives parsing.
    /// </summary>
    public class CloudOsriConstant
    {
        public const string NodeTagImages = "images";
        public const string NodeTagImage = "image";
        public const string NodeAttrImage = "name";
        public const string NodeAttrImageKey = "key";

        public const string NodeTagDrvs = "drivers";
        public const string NodeTagDrv = "driver";
        public const string NodeAttrDrv = "category";

        public const string NodeTagApps = "apps";
        public const string NodeTagApp = "app";
        public const string NodeAttrApp = "desc";

        public const string NodeTagConifigSet = "configs";
        public const string NodeTagConfig = "config";
        public const string NodeAttrConfigCat = "category";

        public const string NodeTagSosSet = "serviceos";
        public const string NodeTagSOS = "sospart";
        public const string NodeAttrSosCat = "category";
        public const string NodeAttrSha = "sha256";

        public const string NodeTagWinreSet = "winresets";
        public const string NodeTagWinre = "winre";


        public const string ImageIndex = "index";        
        public const string ImageLanguage = "language";

        public const string OsriPrefix = "[cosri]";
        public const string OsriMediaPrefix = "[osrimedia]";
    }
    public class CloudOSRI
    {
        const string NodeTagSystem = "system";

        /// <summary>
        /// Maps each set element under system to the tag of its items, e.g. images holds image
        /// entries; parse makes one lookup per pair, so a set whose pair is not listed here is
        /// never read.
        /// </summary>
        static readonly Dictionary<string, string> NodeSetsList = new Dictionary<string, string>()
            {
                {CloudOsriConstant.NodeTagImages, CloudOsriConstant.NodeTagImage},
                {CloudOsriConstant.NodeTagDrvs, CloudOsriConstant.NodeTagDrv},
                {CloudOsriConstant.NodeTagApps, CloudOsriConstant.NodeTagApp},
                {CloudOsriConstant.NodeTagConifigSet, CloudOsriConstant.NodeTagConfig},
                {CloudOsriConstant.NodeTagSosSet, CloudOsriConstant.NodeTagSOS},
                {CloudOsriConstant.NodeTagWinreSet, CloudOsriConstant.NodeTagWinre}
            };

        /// <summary>
        /// One item entry: its tag, its trimmed inner text stored as Url, and its attributes copied
        /// by name.
        /// </summary>
        public class CloudFileInfo
        {
            public string NodeName;
            public Dictionary<string, string> AttrList;
            public string Url;
            public CloudFileInfo(string tag, string value, Dictionary<string, string> attrs)
            {
                NodeName = tag;
                Url = value;
                AttrList = attrs;
            }
        }

        /// <summary>
        /// The items of one set, labelled with the set tag such as drivers.
        /// </summary>
        public class GroupInfo
        {
            public string Group;
            public List<CloudFileInfo> FileList;
            public GroupInfo(string group)
            {
                Group = group;
                FileList = new List<CloudFileInfo>();
            }
        }

        public class FileListInfo
        {
            public List<GroupInfo> GroupInfo;
            public FileListInfo()
            {
                GroupInfo = new List<GroupInfo>();
            }
        }
        /// <summary>
        /// Fills infos with one GroupInfo for each set that holds at least one non-blank item, and
        /// leaves out sets that are missing or hold only blank items. It returns false only when
        /// the system child is absent, so a system node with no recognised sets still yields true
        /// with an empty GroupInfo list. infos is always assigned, even on failure.
        /// </summary>
        public static bool parse(XmlNode rootNode, out FileListInfo infos)
        {
            infos = new FileListInfo();
            XmlNode node = Utils.SelectSingleNode(rootNode, NodeTagSystem);
            if (null == node)
            {
                LogWrapper.Logger.Error("failed to find root node system");
                return false;
            }

            foreach (KeyValuePair<string, string> sub in NodeSetsList)
            {
                XmlNode set = Utils.SelectSingleNode(node, sub.Key);
                if (null == set)
                {
                    continue;
                }

                // ReadEleInfo gives null when the item lookup returns null, and a group with an
                // empty FileList when every item is blank; the check below drops both.
                GroupInfo ginfo = ReadEleInfo(set, sub.Key, sub.Value);
                if ((ginfo != null)
                    && (ginfo.FileList?.Any() ?? false))
                {
                    infos.GroupInfo.Add(ginfo);
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the group for one set: each subTag child whose trimmed inner text is non-empty
        /// becomes a CloudFileInfo, e.g. &lt;driver category="x"&gt; a.cab &lt;/driver&gt; gives
        /// Url "a.cab" and AttrList {category: x}.
        /// </summary>
        private static GroupInfo ReadEleInfo(XmlNode baseNode, string group, string subTag)
        {
            GroupInfo retInfo = null;
            XmlNodeList nl = Utils.SelectNodes(baseNode, subTag);
            if (null != nl)
            {
                retInfo = new GroupInfo(group);
                foreach (XmlNode sub in nl)
                {
                    // Blank or whitespace-only items are skipped and never reach the group.
                    string url = sub.InnerText?.Trim();
                    if (string.IsNullOrEmpty(url))
                    {
                        continue;
                    }

                    Dictionary<string, string> attributes = new Dictionary<string, string>();
                    if (null != sub.Attributes)
                    {
                        foreach (XmlAttribute attr in sub.Attributes)
                        {
                            // Only the first attribute with a given name is kept, so Add cannot
                            // throw on a repeated name.
                            if (!attributes.ContainsKey(attr.Name))
                            {
                                attributes.Add(attr.Name, attr.Value);
                            }
                        }
                    }

                    retInfo.FileList.Add(new CloudFileInfo(subTag, url, attributes));
                }
            }
            return retInfo;
        }
    }

    /// <summary>
    /// Reads the maxosversion and minosversion attributes of a RequiredOSVersion element located
    /// through an XPath that Utils builds.
    /// </summary>
    public class OsversionRange
    {
        const string OSVerTag = "RequiredOSVersion";
        const string MaxVerAttr = "maxosversion";
        const string MinVerAttr = "minosversion";
        /// <summary>
        /// Both outputs start null and stay null unless exactly one element matches; zero or
        /// several matches are only logged, and the method still returns true. Attributes that are
        /// present are lowercased, and a null attribute value becomes an empty string. Only
        /// exceptions inside the try change the result to false; the XPath build and SelectNodes
        /// run before the try, so their exceptions reach the caller.
        /// </summary>
        public static bool GetVersionRange(XmlNode contentNode, out string maxVersion, out string minVersion)
        {
            bool bRet = true;
            maxVersion = null;
            minVersion = null;
            string xPathSearch = Utils.MakeupAllSubFilesXPathSearchCondition(contentNode, OSVerTag, null, null);
            XmlNodeList xNodeList = contentNode.SelectNodes(xPathSearch);
            try
            {
                if ((null != xNodeList) && (1 == xNodeList.Count))
                {
                    LogWrapper.Logger.Debug("Found node for requeired OS version node.");
                    XmlAttribute ver = xNodeList[0].Attributes[MaxVerAttr];
                    if (null != ver)
                    {
                        string strTemp = ver.Value;
                        if (null == strTemp)
                        {
                            strTemp = string.Empty;
                        }
                        maxVersion = strTemp.ToLower();
                    }

                    ver = xNodeList[0].Attributes[MinVerAttr];
                    if (null != ver)
                    {
                        string strTemp = ver.Value;
                        if (null == strTemp)
                        {
                            strTemp = string.Empty;
                        }
                        minVersion = strTemp.ToLower();
                    }
                    LogWrapper.Logger.Debug("Found node for requeired OS version node. maxversion: " + maxVersion + ". minversion:" + minVersion);
                }
                else
                {
                    LogWrapper.Logger.Debug("Required OS version range node is absent!");
                }
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("parse system build branch exception: " + e.Message);
                bRet = false;
            }

            return bRet;
        }
    }

    /// <summary>
    /// One supported release read from an upgrade-exception file: the sos_version text, the minimum
    /// version returned by Backend.ReqiredDUPVerConfig.Parse, and the optional locale restriction.
    /// </summary>
    public class BackendUpInfo
    {
        public string Version;
        public Version MinDUPVer;
        public bool IsNoLocaleLimit;
        public SupportedLangFilter LangFilter;
    }

    /// <summary>
    /// A version element with its platforms child removed, plus the trimmed text of each platform
    /// that child held.
    /// </summary>
    public class BuildNodeInfo
    {
        public XElement Element;
        public List<string> PlatformList;
    }
    /// <summary>
    /// Parses, splits and rebuilds upgradeexceptions data, in which a supported_release element
    /// holds version entries.
    /// </summary>
    public class SOSRelException
    {
        const string VerNodeTag = "version";
        const string SOSVerNodeTag = "sos_version";
        const string SupportRelNodeTag = "supported_release";
        const string PlatformListNodeTag = "platforms";
        public const string PlatformNodeTag = "platform";
        public const string RelExceptNodeTag = "upgradeexceptions";
        public const string AnyPlatform = "any";

        /// <summary>
        /// Requires exactly one supported_release under rootNode and otherwise returns false with
        /// upList null. A null rootNode counts as success with upList null, and so does a
        /// supported_release that has no version children. Each version needs an sos_version child
        /// and a minimum version that Backend.ReqiredDUPVerConfig.Parse accepts, and it may have at
        /// most one supported_locale child. The first version that breaks any of these rules stops
        /// the loop and makes the method return false, while upList keeps the entries added before
        /// it.
        /// </summary>
        public static bool ParseBackendExceptionInfo(XmlNode rootNode, out List<BackendUpInfo> upList)
        {
            bool bRet = false;
            upList = null;
            if (null == rootNode)
            {
                LogWrapper.Logger.Info("ParseException(): root Node is null");
                return true;
            }
            try
            {
                XmlNodeList nl = null;
                XmlNode targetNoe;

                nl = Utils.SelectNodes(rootNode, SupportRelNodeTag);
                //one node name supporteed support-release, 1 means good
                if ((null != nl) && (1 == nl.Count))
                {
                    bRet = true;
                    //get Current "support-release" node
                    nl = Utils.SelectNodes(nl[0], VerNodeTag);
                    if ((null != nl) && (0 != nl.Count))
                    {
                        upList = new List<BackendUpInfo>();
                        //get all "version" sub-nodes
                        foreach (XmlNode sub in nl)
                        {
                            BackendUpInfo up = new BackendUpInfo();
                            targetNoe = Utils.SelectSingleNode(sub, SOSVerNodeTag);
                            if (null == targetNoe)
                            {
                                bRet = false;
                                break;
                            }
                            // Trimming keeps whitespace around the element text out of Version.
                            up.Version = targetNoe.InnerText.Trim();
                            Version verBackendDup;
                            bRet = Backend.ReqiredDUPVerConfig.Parse(sub, out verBackendDup);
                            if (false == bRet)
                            {
                                break;
                            }
                            else
                            {
                                up.MinDUPVer = verBackendDup;
                            }
                            // When no supported_locale child exists, LangFilter and
                            // IsNoLocaleLimit keep their default field values.
                            XmlNodeList nlLocale = Utils.SelectNodes(sub, Common.LocaleInfoWrapper.NodeTag_supported_locale);
                            if (null != nlLocale)
                            {
                                // have this node, has two branch , need parse it!
                                if (1 == nlLocale.Count)
                                {
                                    // LocaleInfoWrapper.Parse fills the locale fields of up
                                    // through its ref arguments.
                                    Common.LocaleInfoWrapper.Parse(sub, Common.LocaleInfoWrapper.NodeTag_supported_locale, ref up.LangFilter, ref up.IsNoLocaleLimit);
                                }
                                else
                                {
                                    bRet = false;
                                    break;
                                }
                            }
                            // this is no locale node, do not parse it.

                            upList.Add(up);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                LogWrapper.Logger.Error("ParseException() error: " + e);
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Loads the file and passes its single upgradeexceptions element, searched for anywhere in
        /// the document, to ParseBackendExceptionInfo. A missing file or a load error gives false,
        /// while a loaded file with zero or several such elements gives true with reList null.
        /// </summary>
        public static bool ParseSOSBackendFileException(string filenName, out List<BackendUpInfo> reList)
        {
            bool bRet = false;
            reList = null;
            if (File.Exists(filenName))
                {
                    try
                    {
                        XmlDocument xDoc = new XmlDocument();
                        xDoc.Load(filenName);
                        XmlNodeList xlist = xDoc.GetElementsByTagName(RelExceptNodeTag);
                        bRet = true;
                        if ((null != xlist) && (1 == xlist.Count))
                        {
                        bRet = ParseBackendExceptionInfo(xlist[0], out reList);                            
                        }
                    }
                    catch (System.Exception e)
                    {
                        LogWrapper.Logger.Error("ParseException() error: " + e);
                        bRet = false;
                    }
                }

                return bRet;
            }

        /// <summary>
        /// Returns one BuildNodeInfo for each version under upgradeexceptions/supported_release
        /// that lists at least one platform; versions with no platforms child, or with an empty
        /// one, are skipped. The result is null when the file is missing, the structure is absent
        /// or an exception occurs, and it can be an empty list when no version qualifies.
        /// </summary>
        public static List<BuildNodeInfo> ExtractExceptFileInfo(string filenName)
        {
            List<BuildNodeInfo> list = null;
            if (File.Exists(filenName) == false)
                {
                return null;
                }
                try
                { 
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.Load(filenName);
                    XmlNodeList xlist = xDoc.GetElementsByTagName(RelExceptNodeTag);
                    if ((null != xlist) && (1 == xlist.Count))
                    {
                        XmlNode node = Utils.SelectSingleNode(xlist[0], SupportRelNodeTag);
                        if (null != node)
                        {
                        // get all versions
                        xlist = Utils.SelectNodes(node, VerNodeTag);
                            if ((null != xlist) && (0 < xlist.Count))
                            {
                                XmlDocument xDocTemp = new XmlDocument();
                                list = new List<BuildNodeInfo>();
                                
                            foreach (XmlNode an in xlist)
                                {
                                    // ImportNode with deep set to true makes a copy in the scratch
                                    // document, so removing the platforms child below leaves xDoc
                                    // untouched.
                                    XmlNode nodeAll = xDocTemp.ImportNode(an, true);
                                XmlNode xp = Utils.SelectSingleNode(nodeAll, PlatformListNodeTag);
                                if(xp != null)
                                {
                                    XmlNodeList plist = Utils.SelectNodes(xp, PlatformNodeTag);
                                    if (plist != null && plist.Count > 0)
                                    {
                                        BuildNodeInfo b = new BuildNodeInfo();
                                        b.PlatformList = new List<string>();
                                        foreach (XmlNode p in plist)
                                        {
                                            // Platform text is trimmed but keeps its original
                                            // case.
                                            b.PlatformList.Add(p.InnerText.Trim());
                                        }

                                        // The platforms child is removed before the conversion, so
                                        // Element holds everything except the platform list, which
                                        // is kept only in PlatformList.
                                        nodeAll.RemoveChild(xp);
                                        b.Element = nodeAll.GetXElement();

                                        list.Add(b);
                                    }

                                }
                                }
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    list = null;
                    LogWrapper.Logger.Error("ParseException() error: " + e);
                }
            return list;
           }

        /// <summary>
        /// Wraps the given elements in upgradeexceptions/supported_release, the layout the parsers
        /// above read; a null or empty list gives null rather than an empty wrapper. E.g. two
        /// version elements v1 and v2 give upgradeexceptions &gt; supported_release &gt; v1, v2.
        /// </summary>
        public static XElement BuildExceptElement(List<XElement> list)
        {
            XElement xr = null;
            if (null != list && (0 != list.Count))
            {
                XElement versions = new XElement(SupportRelNodeTag);
                foreach (XElement n in list)
                {
                    versions.Add(n);
                }

                xr = new XElement(RelExceptNodeTag);
                xr.Add(versions);
            }

            return xr;
        }
    }

    /// <summary>
    /// A driver file entry; a null file name or MD5 becomes an empty string, so the stored values
    /// are never null.
    /// </summary>
    public class DriverFileInfo
    {
        public string FileName { get; private set; }
        public string MD5 { get; private set; }
        public DriverFileInfo(string file, string md5Code)
        {
            FileName = null == file ? string.Empty : file;
            MD5 = null == md5Code ? string.Empty : md5Code;
        }
        /// <summary>
        /// Matches when FileName and MD5 both equal those of the other entry, using ordinal,
        /// case-sensitive comparison; a null drv never matches.
        /// </summary>
        public bool IsMatched(DriverFileInfo drv)
        {
            if (null == drv)
            {
                return false;
            }

            if (string.Equals(FileName, drv.FileName) && 
                string.Equals(MD5, drv.MD5))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Applies the same ordinal test to raw strings; because the stored values are never null,
        /// passing null for either argument never matches.
        /// </summary>
        public bool IsMatched(string fileName, string md5)
        {
            if (string.Equals(FileName, fileName) &&
                string.Equals(MD5, md5))
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Keeps the list of installed driver files in an XML manifest whose path is fixed once from
    /// MainOSContents.GetPartLocalManPath. The layout is a localfiles root with one filenode per
    /// driver, each holding target_path and md5.
    /// </summary>
    public class SOSDrvManifest
    {
        const string _drvRootNodeTag = "localfiles";
        const string _drvFileNodeTag = "filenode";
        const string _drvTargetPathTag = "target_path";
        const string _drvMD5Tag = "md5";
        static readonly string _drvManifestName = MainOSContents.GetPartLocalManPath("sos_drivers");

        /// <summary>
        /// Merges drvList into the list read from disk: stored entries whose FileName also appears
        /// in drvList are removed, then drvList is appended. E.g. stored [a/1, b/2] and new [b/3]
        /// give [a/1, b/3]. Duplicates inside drvList itself are kept. GetDrvInfoList always
        /// assigns a list, so curList is never null at AddRange.
        /// </summary>
        static private List<DriverFileInfo> AddDriverList(List<DriverFileInfo> drvList)
        {
            List<DriverFileInfo> curList = null;
            GetDrvInfoList(out curList);
            if(null != curList && curList.Count > 0)
            {
                // Walking backwards means RemoveAt does not shift the entries still to be checked.
                for(int i=curList.Count-1; i>=0; --i)
                {
                    if(drvList.Exists(e=> 
                        {
                            return string.Equals(e.FileName, curList[i].FileName);
                        } ))
                    {
                        curList.RemoveAt(i);
                    }
                }
            }

            curList.AddRange(drvList);
            return curList;
        }

        /// <summary>
        /// Rewrites the whole manifest from the merged list; a null or empty drvList returns before
        /// anything is read or written. Directory.GetParent runs outside the try, so its exceptions
        /// reach the caller, while errors from creating the folder or saving the file are only
        /// logged and are not reported to the caller.
        /// </summary>
        static public void UpdateManifest(List<DriverFileInfo> drvList)
        {
            List<DriverFileInfo> new_list = null;
            LogWrapper.Logger.Info("SOSDrvManifest.UpdateManifest()");

            if (null == drvList || 0 == drvList.Count) return;
            new_list = AddDriverList(drvList);
            string hardHiveFolder = Directory.GetParent(_drvManifestName).FullName;
            try
            {
                if (!Directory.Exists(hardHiveFolder))
                {
                    Directory.CreateDirectory(hardHiveFolder);
                }

                XmlDocument doc = new XmlDocument();
                // The declaration is appended first, and the root appended after the loop becomes
                // the document element.
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));

                XmlElement root = doc.CreateElement(_drvRootNodeTag, null);
                foreach (DriverFileInfo sub in new_list)
                {
                    XmlElement node = doc.CreateElement(_drvFileNodeTag);
                    XmlElement sub_node = doc.CreateElement(_drvTargetPathTag);
                    sub_node.InnerText = sub.FileName;
                    node.AppendChild(sub_node);

                    sub_node = doc.CreateElement(_drvMD5Tag);
                    sub_node.InnerText = sub.MD5;
                    node.AppendChild(sub_node);

                    root.AppendChild(node);
                }

                doc.AppendChild(root);
                // Save replaces any existing manifest with the merged list.
                doc.Save(_drvManifestName);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Info("Update installed driver list failed!");
                LogWrapper.Logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Reads the manifest into drvList, which is always a new list: a missing file, or a
        /// document without exactly one localfiles element, leaves it empty. filenode entries that
        /// lack target_path or md5 are skipped, and their text is taken without trimming. An
        /// exception is logged and leaves the entries read so far.
        /// </summary>
        static public void GetDrvInfoList(out List<DriverFileInfo> drvList)
        {
            drvList = new List<DriverFileInfo>();
            LogWrapper.Logger.Info("SOSDrvManifest.GetDrvInfoList()");
            if (!File.Exists(_drvManifestName))
            {
                return;
            }

            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.Load(_drvManifestName);
                XmlNodeList xlist = xDoc.GetElementsByTagName(_drvRootNodeTag);
                if (null == xlist || 1 != xlist.Count)
                {
                    return;
                }

                XmlNodeList nl = Utils.SelectNodes(xlist[0], _drvFileNodeTag);
                if ((null != nl) && (0 < nl.Count))
                {
                    foreach (XmlNode sub in nl)
                    {
                        XmlNode target = Utils.SelectSingleNode(sub, _drvTargetPathTag);
                        if (null == target)
                        {
                            continue;
                        }
                        string drvName = target.InnerText;

                        target = Utils.SelectSingleNode(sub, _drvMD5Tag);
                        if (null == target)
                        {
                            continue;
                        }
                        string md5 = target.InnerText;

                        DriverFileInfo drvInfo = new DriverFileInfo(drvName, md5);
                        drvList.Add(drvInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Info("Read installed driver list failed!");
                LogWrapper.Logger.Error(ex.Message);
            }
        }
    }

    /// <summary>
    /// One item to copy: a source path, a target partition and path, an optional container path
    /// inside the target, and a driver-injection flag; IsFile defaults to true.
    /// </summary>
    public class SOSCopyItem
    {
        public bool IsFile { get; private set; }
        public string SourcePath { get; private set; }
        public string TargetPartition { get; private set; }
        public string TargetPath { get; private set; }
        public string Container { get; private set; }
        public bool DriverInject { get; private set; }
        public SOSCopyItem(string sourcePath, string targetPartition, string targetPath, string strContainer, bool driverInject, bool isFlie=true)
        {
            SourcePath = sourcePath;
            TargetPartition = targetPartition;
            TargetPath = targetPath;
            IsFile = isFlie;
            Container = strContainer;
            DriverInject = driverInject;
        }
        /// <summary>
        /// True when the copy goes straight to a partition rather than into a container: ESP
        /// whatever Container holds, and TorritixSupport or MainOS only when Container is null or
        /// empty. E.g. MainOS with Container "x.wim" gives false.
        /// </summary>
        public bool IsNonWimUpdate()
        {
            return (TargetPartition == "TorritixSupport" && string.IsNullOrEmpty(Container))
                || (TargetPartition == "ESP")
                || (TargetPartition == "MainOS" && string.IsNullOrEmpty(Container));
        }

        /// <summary>
        /// Partition names are compared ordinally and case-sensitively, while the container path is
        /// compared ignoring case under the current culture, so "/Sources/SOS.WIM" still matches.
        /// </summary>
        public bool IsSosWimUpdate()
        {
            return TargetPartition == "TorritixSupport" && string.Equals(Container, "/sources/sos.wim", StringComparison.CurrentCultureIgnoreCase);
        }
        /// <summary>
        /// Follows the same rule as IsSosWimUpdate for the WINREWIM partition; the container uses
        /// backslashes with no leading separator and must match that form exactly, apart from case.
        /// </summary>
        public bool IsWreWimUpdate()
        {
            return TargetPartition == "WINREWIM" && string.Equals(Container, "recovery\\windowsre\\winre.wim", StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Unlike IsNonWimUpdate, these partition checks ignore Container, so a container update on
        /// MainOS also counts.
        /// </summary>
        public bool IsMainOSUpdate()
        {
            return TargetPartition == "MainOS";
        }

        public bool IsDSPUpdate()
        {
            return TargetPartition == "TorritixSupport";
        }

        public bool IsESPUpdate()
        {
            return TargetPartition == "ESP";
        }
    }

    /// <summary>
    /// Builds an XML signature template in the xmldsig namespace: SignedInfo with canonicalization,
    /// signature method and one Reference, followed by SignatureValue, KeyInfo and an Object.
    /// </summary>
    public class SignatureHeader
    {
        private const string Namespace = @"http://www.w3.org/2000/09/xmldsig#";
        private const string XML_Version = @"1.0";
        private const string XML_Encoding = @"utf-8";
        private const string TAG_SignatureWrapper = @"Signature";
        private const string TAG_SignedInfoWrapper = @"SignedInfo";
        private const string TAG_CanonicalizationMethod = @"CanonicalizationMethod";
        private const string CanonicalizationAlgorithm = @"http://www.w3.org/2001/10/xml-exc-c14n#";
        private const string TAG_SignatureMethod = @"SignatureMethod";
        private const string SignatureAlgorithm = @"http://www.w3.org/2000/09/xmldsig#rsa-sha1";
        private const string SignatureAlgorithm_sha256 = @"http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
        private const string TAG_Reference = @"Reference";
        private const string TAG_DigestMethod = @"DigestMethod";
        private const string DigestAlgorithm = @"http://www.w3.org/2000/09/xmldsig#sha1";
        private const string DigestAlgorithm_Sha256 = @"http://www.w3.org/2001/04/xmlenc#sha256";
        private const string SignatureURI = "WindowsManifest";

        /// <summary>
        /// The Reference URI is "#" followed by the Object's Id, so the reference points at that
        /// Object; a null or empty reference falls back to WindowsManifest, which gives URI
        /// "#WindowsManifest" and Id "WindowsManifest". sha256 (true by default) selects the
        /// RSA-SHA256 signature and SHA-256 digest URIs, and false selects the SHA-1 pair.
        /// DigestValue, SignatureValue and KeyInfo are left empty.
        /// </summary>
        public static XDocument Build(string reference = null, bool sha256 = true)
        {
            string refStr = SignatureURI;
            if (!string.IsNullOrEmpty(reference))
            {
                refStr = reference;
            }

            string signatureAlgorithm = SignatureAlgorithm;
            string digestAlgorithm = DigestAlgorithm;
            if (sha256)
            {
                signatureAlgorithm = SignatureAlgorithm_sha256;
                digestAlgorithm = DigestAlgorithm_Sha256;
            }

            // Every element name is built from saveNS, so all elements land in the xmldsig
            // namespace; the attributes stay unqualified.
            XNamespace saveNS = XNamespace.Get(Namespace);
            XDocument doc = new XDocument(new XDeclaration(XML_Version, XML_Encoding, null));
            XElement sigElement = new XElement(saveNS + TAG_SignatureWrapper);
            XElement envelopElement = new XElement(saveNS + TAG_SignedInfoWrapper,
                new XElement(saveNS + TAG_CanonicalizationMethod, new XAttribute("Algorithm", CanonicalizationAlgorithm)),
                new XElement(saveNS + TAG_SignatureMethod, new XAttribute("Algorithm", signatureAlgorithm)),
                new XElement(saveNS + TAG_Reference,
                    new XAttribute("URI", "#" + refStr),
                    new XElement(saveNS + TAG_DigestMethod, new XAttribute("Algorithm", digestAlgorithm)),
                    new XElement(saveNS + "DigestValue")
                )
            );

            XElement sigValueElement = new XElement(saveNS + "SignatureValue");
            XElement keyInfoElement = new XElement(saveNS + "KeyInfo");
            XElement objElement = new XElement(saveNS + "Object", new XAttribute("Id", refStr));

            // Children are added in the order the XML signature schema expects: SignedInfo,
            // SignatureValue, KeyInfo, Object.
            sigElement.Add(envelopElement);
            sigElement.Add(sigValueElement);
            sigElement.Add(keyInfoElement);
            sigElement.Add(objElement);

            doc.Add(sigElement);

            return doc;
        }
    }
}
