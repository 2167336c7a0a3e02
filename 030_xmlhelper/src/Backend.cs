/*
 * Builds download URLs for backend manifests and reads version, release date, file-list and driver
 * data out of downloaded signed manifest files. Two static tables drive everything: Manifests
 * gives each manifest kind its root XML tag, backend path component and local file name, and
 * Partitions ties each partition kind to the manifest it comes from and to the filenode filter
 * used to pick its files. ManifestConfig keeps a shared static BackendBaseURL, seeded from the
 * registry and later moved to a release folder or back by SetBackendRelPath and
 * ClearbackendRelPath, plus a static PlatformID. PlatformID must be set before an SOS manifest
 * name is generated or a driver manifest is parsed. Typical flow: ask for a manifest URL, download
 * the file to GetLocalManifestName, then call a GetBackend* reader. That reader finds the
 * manifest's root node and passes it to one of the nested *Config parsers, which report most
 * failures through their return value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using utilities;

namespace xmlhelper
{
    public class Backend
    {
        /// <summary>
        /// Explicit numeric values are kept for each kind. PlatformInfo has no entry in Manifests,
        /// so ManifestConfig.GetManifestConfig returns null for it.
        /// </summary>
        public enum ManifestType
        {
            SOS = 1,
            Windows = 2,
            PlatformInfo = 3,
            CustomAction = 4,
            Drivers = 5,
            BaseSOS = 6,
        }

        /// <summary>
        /// Lookups use List.Find, so there is one entry per kind and the first match wins.
        /// CustomAction shares the "/windows" component with Windows and differs only by file name.
        /// The Drivers and BaseSOS paths are not appended to BackendBaseURL;
        /// GenerateVirtualBackendURL appends them to the domain URL, and on staging rewrites their
        /// "/production/" segment.
        /// </summary>
        public static readonly List<ManifestConfig> Manifests = new List<ManifestConfig>()
        {
            new ManifestConfig(ManifestType.SOS, xmlRootNodeTag:"sos", backendURLComponentPath:@"/sos", localManifestRelativeName: @"BackendManifests\manifest_sos.xml"),
            new ManifestConfig(ManifestType.Windows, xmlRootNodeTag:"windows", backendURLComponentPath:@"/windows", localManifestRelativeName: @"BackendManifests\manifest_windows.xml"),
            new ManifestConfig(ManifestType.CustomAction, xmlRootNodeTag:"action", backendURLComponentPath:@"/windows", localManifestRelativeName: @"BackendManifests\custom_action.xml"),
            new ManifestConfig(ManifestType.Drivers, xmlRootNodeTag:"Object", backendURLComponentPath:"/serviceos/production/driverset", localManifestRelativeName: @"BackendManifests\primarydrivermanifest.xml" ),
            new ManifestConfig(ManifestType.BaseSOS, xmlRootNodeTag:"Object", backendURLComponentPath:"/serviceos/production/basesos", localManifestRelativeName: @"BackendManifests\basesos.xml" )
        };

        /// <summary>
        /// Each entry gives the filter that ParseAllSubFiles passes to FileNodeConfig.Parse:
        /// element tag, attribute name, attribute value. SOSWIM uses the same "TorritixSupport"
        /// filter as TorritixSupport, and ParseAllSubFiles separates the two by whether a file has
        /// a Container. Windows reads "installer" nodes with no attribute filter. WINREPart is a
        /// const, so using it before its declaration is fine.
        /// </summary>
        public static readonly List<PartitionConfig> Partitions = new List<PartitionConfig>()
        {
            new PartitionConfig(PartitionType.TorritixSupport, ManifestType.SOS, "filenode", "partition", "TorritixSupport"),
            new PartitionConfig(PartitionType.ESP, ManifestType.SOS, "filenode", "partition", "ESP"),
            new PartitionConfig(PartitionType.Windows, ManifestType.Windows, "installer", null, null),
            new PartitionConfig(PartitionType.SOSWIM, ManifestType.SOS, "filenode", "partition", "TorritixSupport"),
            new PartitionConfig(PartitionType.WINREWIM, ManifestType.SOS, "filenode", "partition", WINREPart),
            new PartitionConfig(PartitionType.MainOS, ManifestType.SOS, "filenode", "partition", "MainOS")
        };

        /// <summary>
        /// Instances hold the fixed settings of one manifest kind. The statics hold state shared by
        /// every kind: the release base URL and the platform ID.
        /// </summary>
        public class ManifestConfig
        {
            private  const string FormalBackendBase = @"https://updater.example/non_du/supportassist/saremediation/releases";
            private  const string DefRelPath = "latest";
            /// <summary>
            /// Default base is FormalBackendBase plus "/latest". It is passed to
            /// UpdaterUtils.BackendURLInRegistry both at type initialisation and on reset.
            /// </summary>
            private const string FormalBackendBaseURL = @"https://updater.example/non_du/supportassist/saremediation/releases/" + DefRelPath;

            static ManifestConfig()
            {
                // The value goes through the BackendBaseURL setter, so a trailing separator is
                // stripped before any URL is built.
                BackendBaseURL = UpdaterUtils.BackendURLInRegistry(FormalBackendBaseURL);
                LogWrapper.Logger.Info(string.Format("ManifestConfig BackendBaseURL:{0}", BackendBaseURL));
            }

            private readonly ManifestType _type;
            private readonly string _xmlRootNodeTag;
            private readonly string _backendURLComponentPath;
            private readonly string _localManifestRelativeName;

            public ManifestType Type { get { return _type; } }
            public string XmlRootNodeTag { get { return _xmlRootNodeTag; } }
            public string BackendURLComponentPath { get { return _backendURLComponentPath; } }

            private const string StrVersionSuffix = "_staged_build";
            private static string _backendBaseURL;
            private static string _platformID;

            /// <summary>
            /// Holds the base that GenerateBackendURL prefixes to every non-absolute relative path.
            /// The setter removes at most one trailing Utils.HTTP_URL_PATH_SEPARATOR.
            /// GenerateBackendURL then appends a path component that starts with its own separator,
            /// and without the strip the separator would appear twice.
            /// </summary>
            public static string BackendBaseURL
            {
                get { return _backendBaseURL; }
                set
                {
                    if (value.EndsWith(Utils.HTTP_URL_PATH_SEPARATOR)) value = value.Substring(0, value.Length - 1);
                    _backendBaseURL = value;
                    LogWrapper.Logger.Debug(string.Format("ManifestConfig BackendBaseURL set _backendBaseURL:{0}, value:{1}", _backendBaseURL, value));
                }
            }

            /// <summary>
            /// Read by GetBackendManifestName to name the SOS manifest and by
            /// PrimaryDriversConfig.Parse to pick the platform element. While it is null or empty,
            /// driver parsing returns null.
            /// </summary>
            public static string PlatformID
            {
                get { return _platformID; }
                set
                {
                    _platformID = value;
                }
            }

            public ManifestConfig(ManifestType type, string xmlRootNodeTag, string backendURLComponentPath, string localManifestRelativeName)
            {
                _type = type;
                _xmlRootNodeTag = xmlRootNodeTag;
                _backendURLComponentPath = backendURLComponentPath;
                _localManifestRelativeName = localManifestRelativeName;
            }

            /// <summary>
            /// Linear search over Manifests. Returns null for a kind with no entry, such as
            /// PlatformInfo.
            /// </summary>
            public static ManifestConfig GetManifestConfig(ManifestType type)
            {
                return Manifests.Find(m => m._type == type);
            }

            /// <summary>
            /// When setting alternative manifest download url, aim to increase the reliability of SARemediation and xmlhelper,
            /// update relative base url only if matching 2+ /
            /// </summary>
            /// <param name="version"></param>
            private static bool UpdateRelBaseUrl(string version)
            {
                // Replaces the last path segment of BackendBaseURL with the version. It returns
                // true only when that replacement, or the staging switch, took place.
                bool updated = false;
                string url = BackendBaseURL.TrimEnd('/');
                int index = url.IndexOf("//");
                // index > 0 requires a scheme separator that is not at the very start. The
                // LastIndexOf test requires at least one path segment after the host, so the host
                // itself is never cut away.
                if (index > 0 && url.Substring(index + 2).TrimStart('/').LastIndexOf('/') > 0)
                {
                    index = url.LastIndexOf('/');
                    url = url.Remove(index + 1);
                    // On staging the computed prefix is ignored and the base becomes the fixed
                    // staging folder followed by the version.
                    if (UpdaterUtils.IsStageEnabled())
                    {
                        BackendBaseURL = @"https://updater.example/non_du/supportassist/saremediation/staging/" + version;
                    }
                    else
                    {
                        BackendBaseURL = url + version;
                    }
                    updated = true;
                }


                return updated;
            }

            #region For XML operation.

            /// <summary>
            /// Returns null in four cases: the kind is not in Manifests, the file does not exist,
            /// the signed content cannot be loaded, or no element with the configured tag is found.
            /// Each reader below depends on this null to return its own null or false.
            /// </summary>
            private static XmlNode getManifestConfigRootNode(string manifestFilePath, ManifestType manifestType)
            {
                XmlNode resultSOSNode = null;
                ManifestConfig config = GetManifestConfig(manifestType);
                if ( (config != null) && File.Exists(manifestFilePath))
                {
                    // The third argument is true only for BaseSOS and Drivers, the two kinds whose
                    // URLs come from GenerateVirtualBackendURL.
                    XmlNode rootNode = UpdateChecker.GetSignedManifestContentNode(manifestFilePath, false, manifestType == ManifestType.BaseSOS || manifestType == ManifestType.Drivers );
                    if (rootNode == null)
                    {
                        LogWrapper.Logger.Error("getManifestConfigRootNode load manifest failed: " + manifestFilePath);
                    }
                    else
                    {
                        // If the loaded root already carries the expected tag, compared
                        // case-insensitively, it is used directly. Otherwise
                        // Utils.SelectSingleNode looks for the tag beneath it. BaseSOS and Drivers
                        // both use "Object", so the tag alone does not tell those two manifests
                        // apart.
                        if (String.Equals(rootNode.Name,config.XmlRootNodeTag, StringComparison.InvariantCultureIgnoreCase) )
                        {
                            resultSOSNode = rootNode;
                        }
                        else
                        {
                            resultSOSNode = Utils.SelectSingleNode(rootNode, config.XmlRootNodeTag);
                        }
                        
                        if (resultSOSNode == null)
                        {
                            LogWrapper.Logger.Error(@"getManifestConfigRootNode get illegal rootNodes. rootTag:" + config.XmlRootNodeTag + ", Manifest: "+ manifestFilePath);
                        }
                    }
                }

                return resultSOSNode;
            }

            #endregion For XML operation.

            /// <summary>
            /// A null or empty verpath resets to the registry base. A non-empty verpath is ignored
            /// entirely when the backend type is "devlocal". Otherwise the release segment is
            /// swapped, and only when UpdateRelBaseUrl reports a change is the new base persisted
            /// through SetBackendReleasePath(true, ...).
            /// </summary>
            public static void SetBackendRelPath(string verpath)
            {
                if (string.IsNullOrEmpty(verpath))
                {
                    ClearbackendRelPath();
                }
                else
                {
                    if (UpdaterUtils.getBackendType() != "devlocal")
                    {
                        if (UpdateRelBaseUrl(verpath))
                        {
                            UpdaterUtils.SetBackendReleasePath(true, BackendBaseURL);
                        }
                    }
                }
            } 
            
            /// <summary>
            /// The persisted release path is cleared first, then the base is recomputed exactly as
            /// the static constructor does. Reversing the order would recompute the base while the
            /// release path was still stored.
            /// </summary>
            public static void ClearbackendRelPath() {
                UpdaterUtils.SetBackendReleasePath(false);
                BackendBaseURL = UpdaterUtils.BackendURLInRegistry(FormalBackendBaseURL);
                LogWrapper.Logger.Info(string.Format("Reset ManifestConfig BackendBaseURL:{0}", BackendBaseURL));
            }

            /// <summary>
            /// Generate Backend URL.
            /// </summary>
            /// <param name="relativePath"></param>
            /// <param name="isPrevious"> true means the latest manifest as the previous. </param>
            /// <returns></returns>
            public string GenerateBackendURL(string relativePath, bool isPrevious = false)
            {
                string result = null;
                // A blank path yields null. The caller gets null rather than an exception, and the
                // fatal log entry is the only signal.
                if (string.IsNullOrWhiteSpace(relativePath))
                {
                    LogWrapper.Logger.Fatal("ManifestConfig url is null or empty!");
                }
                else
                {
                    // Absolute URLs are returned unchanged, so manifests can point at any host
                    // without the base or the "/previous" prefix being applied.
                    if (Utils.IsCompleteHttpURL(relativePath) )
                    {
                        result = relativePath;
                    }
                    else
                    {
                        // Reads the static field directly, so every instance sees the latest
                        // SetBackendRelPath or ClearbackendRelPath result.
                        StringBuilder compositeURL = new StringBuilder(_backendBaseURL);
                        if (isPrevious)    // Add "/previous" to base url for previous manifest.
                        {
                            // "/previous" goes between the base and the component path, giving
                            // base + "/previous" + "/sos" + "/" + file for an SOS manifest.
                            compositeURL.Append(_PrePrefix);
                        }
                        compositeURL.Append(_backendURLComponentPath);

                        #region Process '?' symbol.
                        int i = relativePath.IndexOf("?"); //we do not need to care about '?' more than one time
                        if (0 <= i )
                        {
                            // Backslashes are normalised only before the query. For
                            // "a\b.xml?x=c\d" the result is "a/b.xml?x=c\d", so a backslash inside
                            // a query value stays as it was.
                            StringBuilder sbPath = new StringBuilder(relativePath.Substring(0, i).Replace('\\', '/')); //convert '\\' to '/'
                            sbPath.Append(relativePath.Substring(i, relativePath.Length - i)); // keep '?' and suffix.
                            relativePath = sbPath.ToString();
                        }
                        else
                        {
                            relativePath = relativePath.Replace('\\', '/');
                        }
                        #endregion Process '?' symbol.

                        // A separator is added unless the path already starts with one or is a
                        // bare query. So "?v=1" attaches directly to the component and gives base
                        // + "/sos?v=1".
                        if (!relativePath.StartsWith(Utils.HTTP_URL_PATH_SEPARATOR) && !relativePath.StartsWith("?") )
                        {
                            compositeURL.Append(Utils.HTTP_URL_PATH_SEPARATOR);
                        }
                        compositeURL.Append(relativePath);
                        result = compositeURL.ToString();
                    }

                }
                // Logs the normalised relativePath, not the caller's original string.
                LogWrapper.Logger.Debug(string.Format("ManifestConfig GenerateBackendURL() relativePath:{0}, type:{1}, backendBaseURL:{2}, res:{3}",
                    relativePath, _type.ToString(), _backendBaseURL, result));
                return result;
            }

            /// <summary>
            /// Generate Backend URL with virtual path appending.
            /// </summary>
            /// <param name="fileName"></param>
            /// <returns></returns>
            public string GenerateVirtualBackendURL(string fileName)
            {
                string result = null;
                // A blank name yields null, the same convention as GenerateBackendURL.
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    LogWrapper.Logger.Error(string.Format("ManifestConfig file name is null or empty!"));
                }
                else
                {
                    if (Utils.IsCompleteHttpURL(fileName))
                    {
                        result = fileName;
                    }
                    else
                    {
                        // The domain URL is used instead of BackendBaseURL, so SetBackendRelPath
                        // and "/previous" never affect driver or base SOS manifest URLs.
                        string baseUrl = UpdaterUtils.BackendDomainURL;

                        // The debug override applies only to non-release builds whose
                        // BackendSelector registry value is "devlocal"; the BackendBaseURL value
                        // from the same key then replaces the domain.
                        if (!Utils.IsReleaseBuild()
                            && ExcalDebugSwitcher.getKeyAsString(@"SOFTWARE\TORRITIX\SARemediation\Plugin\Debug", "BackendSelector", "release") == "devlocal")
                        {
                            baseUrl = ExcalDebugSwitcher.getKeyAsString(@"SOFTWARE\TORRITIX\SARemediation\Plugin\Debug", "BackendBaseURL", UpdaterUtils.BackendDomainURL);
                        }

                        StringBuilder compositeURL = new StringBuilder(baseUrl);
                        compositeURL.Append(_backendURLComponentPath);    // backendURLComponentPath  /serviceos/production/driverset
                        if (UpdaterUtils.IsStageEnabled())
                        {
                            // The replacement runs over the whole builder, base included, so
                            // "/serviceos/production/driverset" becomes
                            // "/serviceos/staging/driverset". Any "/production/" in the base URL
                            // would be rewritten as well.
                            compositeURL.Replace("/production/", "/staging/");
                        }
                        // The check is on the component path alone, not on what the builder ends
                        // with, because the file name always comes right after the component.
                        if (!_backendURLComponentPath.EndsWith(Utils.HTTP_URL_PATH_SEPARATOR))
                        {
                            compositeURL.Append(Utils.HTTP_URL_PATH_SEPARATOR);
                        }
                        compositeURL.Append(fileName);
                        result = compositeURL.ToString();
                    }
                }
                LogWrapper.Logger.Debug(string.Format("ManifestConfig GenerateBackendURL() relativePath:{0}, type:{1}, backendBaseURL:{2}, res:{3}",
                    fileName, _type.ToString(), _backendBaseURL, result));
                return result;
            }

            /// <summary>
            /// Each kind maps to a fixed remote file name. SOS embeds PlatformID and Windows embeds
            /// Utils.GetPlatformName(), so both must be available first. Drivers and BaseSOS ignore
            /// isPrevious because their URLs come from GenerateVirtualBackendURL.
            /// </summary>
            private string GetBackendManifestName(bool isPrevious = false) {
                string url;
                switch (_type)
                {
                    case ManifestType.SOS:
                        url = GenerateBackendURL("manifest_" + PlatformID + ".xml", isPrevious);  //"backendurl/previous/sos/manifest_i14700-cad-alr-s.xml"
                        break;
                    case ManifestType.Windows:
                        url = GenerateBackendURL(string.Format("windows_manifest-{0}.xml", Utils.GetPlatformName()), isPrevious);
                        break;
                    case ManifestType.CustomAction:
                        url = GenerateBackendURL("custom_action.xml", isPrevious);
                        break;
                    case ManifestType.Drivers:
                        url = GenerateVirtualBackendURL(fileName: "primarydrivermanifest.xml");
                        break;
                    case ManifestType.BaseSOS:
                        url = GenerateVirtualBackendURL(fileName: "sosmanifest.xml");
                        break;
                    default:
                        // Any kind without a case gets an empty string rather than null.
                        url = string.Empty;
                        break;
                }

                LogWrapper.Logger.Info(string.Format("ManifestConfig GetBackendManifestName:{0}, type:{1}", url, _type.ToString()));
                return url;
            }

            /// <summary>
            /// Returns an empty string for every kind other than Drivers and BaseSOS, and also when
            /// the configured component path is empty. For those two kinds the result matches what
            /// GetBackendManifestName(type) produces.
            /// </summary>
            public static string GetVirtualBackendManifestUrl(ManifestType type)
            {
                string url = string.Empty;
                if (type == ManifestType.Drivers || type == ManifestType.BaseSOS)
                {
                    var manifestConfig = ManifestConfig.GetManifestConfig(type);
                    if (!string.IsNullOrEmpty(manifestConfig.BackendURLComponentPath))
                    {
                        url = manifestConfig.GetBackendManifestName();
                    }
                }
                return url;
            }

            /// <summary>
            /// Get backend manifest name of a specific manifest type.
            /// </summary>
            /// <param name="type"></param>
            /// <param name="isPrevious"></param>
            /// <returns></returns>
            public static string GetBackendManifestName(ManifestType type, bool isPrevious = false)
            {
                // The kind must have an entry in Manifests, because the Find result is used
                // without a null check. isPrevious is forwarded unchanged.
                return Manifests.Find(m => m._type == type).GetBackendManifestName(isPrevious);
            }

            /// <summary>
            /// Get local manifest name by a specific downloading root dir.
            /// </summary>
            /// <param name="type"></param>
            /// <param name="downloadRootDir"></param>
            /// <returns></returns>
            public static string GetLocalManifestName(ManifestType type, string downloadRootDir)
            {
                // Joins the root directory and the relative name with exactly one Windows
                // separator, whether or not downloadRootDir already ends with one. The result is
                // passed through Utils.UnifyFileFullName, and Utils.CreateFileDirectory is called
                // on it before it is returned, so calling this method touches the file system.
                // downloadRootDir must not be null.
                var manifestConfig = Manifests.Find(m => m._type == type);
                var localMan = (downloadRootDir.EndsWith(Utils.PATH_SEPARATOR_WINDOWS_STRING)) ?
                        downloadRootDir + manifestConfig._localManifestRelativeName :
                        downloadRootDir + Utils.PATH_SEPARATOR_WINDOWS_STRING + manifestConfig._localManifestRelativeName;
                localMan = Utils.UnifyFileFullName(localMan);
                Utils.CreateFileDirectory(localMan);
                return localMan;
            }

            /// <summary>
            /// Returns null when the SOS root node cannot be found or SOSVerConfig.Parse fails. A
            /// partly parsed version is never returned.
            /// </summary>
            public static ExcaliburVersion GetBackendSOSVersion(string manifestFilePath)
            {
                XmlNode rootNode = getManifestConfigRootNode(manifestFilePath, ManifestType.SOS);
                if (rootNode != null)
                {
                    ExcaliburVersion sosVersion;
                    if (SOSVerConfig.Parse(rootNode, out sosVersion)) {
                        return sosVersion;
                    }
                }
                return null;
            }

            /// <summary>
            /// Reads the BaseSOS manifest's version element. Returns null on any failure, with the
            /// same null convention as GetBackendSOSVersion.
            /// </summary>
            public static Version GetBackendBaseSOSVersion(string manifestFilePath)
            {
                XmlNode rootNode = getManifestConfigRootNode(manifestFilePath, ManifestType.BaseSOS);
                if (rootNode != null)
                {
                    Version sosVersion;
                    if (BaseSOSConfig.ParseBaseWimVersion(rootNode, out sosVersion))
                    {
                        return sosVersion;
                    }
                }
                return null;
            }

            /// <summary>
            /// Returns null only when the root node is missing. If the root is present, the result
            /// comes from GetBaseSOSBackendFileInfo, which returns a list that may be empty or
            /// partial.
            /// </summary>
            public static List<BaseSOSFileInfo> GetBackendBaseSOSFileList(string manifestFilePath)
            {
                XmlNode rootNode = getManifestConfigRootNode(manifestFilePath, ManifestType.BaseSOS);
                if (rootNode != null)
                {
                    return BaseSOSConfig.GetBaseSOSBackendFileInfo(rootNode);
                }
                return null;
            }

            /// <summary>
            /// Reads the Drivers manifest despite the BaseSOS in its name. The entry returned is
            /// the one for the current PlatformID.
            /// </summary>
            public static PrimaryDriverInfo GetBackendBaseSOSDriverInfo(string manifestFilePath)
            {
                XmlNode rootNode = getManifestConfigRootNode(manifestFilePath, ManifestType.Drivers);
                if (rootNode != null)
                {
                    return PrimaryDriversConfig.Parse(rootNode);
                }
                return null;
            }

            /// <summary>
            /// DateTime.MinValue from a failed parse is never returned; callers get null instead.
            /// </summary>
            public static DateTime? GetBackendSOSReleaseDate(string manifestFilePath)
            {
                XmlNode rootNode = getManifestConfigRootNode(manifestFilePath, ManifestType.SOS);
                if (rootNode != null)
                {
                    DateTime releaseDate = DateTime.MinValue;
                    if (ReleaseDateConfig.Parse(rootNode, out releaseDate))
                    {
                        return releaseDate;
                    }
                }
                return null;
            }
            
        }

        public const int  DEFAULT_SOS_Copy_EstimatedSeconds = 30;
        public const int  DEFAULT_SOS_LocalScan_EstimatedSeconds = 8;
        public const int  DEFAULT_SOSWIM_Copy_EstimatedSeconds = 37;
        public const int  DEFAULT_WINREWIM_Copy_EstimatedSeconds = 32;

        /// <summary>
        /// PreviousDir also forms _PrePrefix, the segment that GenerateBackendURL inserts for
        /// previous manifests.
        /// </summary>
        public const string PreviousDir = "previous";
        private const string _PrePrefix = "/" + PreviousDir;
        public const string TorritixSupportPart = "TorritixSupport";
        /// <summary>
        /// This is the partition name string for PartitionType.Windows. PartitionType.MainOS has a
        /// Partitions entry but no mapping in either convertPart overload.
        /// </summary>
        public const string Windows = "MainOS";
        public const string ESPPart = "ESP";
        public const string SOSWimPart = "soswim";
        public const string WINREPart = "WINREWIM";
        /// <summary>
        /// Location of sos.wim inside its container, written with a URL-style separator;
        /// WREWIMCONTAINER uses a relative Windows path instead.
        /// </summary>
        public const string SOSWIMCONTAINER = "/sources/sos.wim";
        public const string WREWIMCONTAINER = @"recovery\windowsre\winre.wim";
        /// <summary>
        /// Matching is exact, case-sensitive and ordinal, so "soswim" maps to SOSWIM and "SOSWIM"
        /// maps to Unknown. Null, empty and unrecognised names all give Unknown.
        /// </summary>
        public static PartitionType convertPart(string part)
        {
            if (String.IsNullOrEmpty(part))
            {
                return PartitionType.Unknown;
            }
            if (part.Equals(TorritixSupportPart)) { return PartitionType.TorritixSupport; }
            if (part.Equals(SOSWimPart)) { return PartitionType.SOSWIM; }
            if (part.Equals(WINREPart)) { return PartitionType.WINREWIM; }
            if (part.Equals(Windows)) { return PartitionType.Windows; }
            if (part.Equals(ESPPart)) { return PartitionType.ESP; }
            return PartitionType.Unknown;
        }
        /// <summary>
        /// Inverse of the string overload for the five mapped kinds. Round trips hold, for example
        /// Windows to "MainOS" and back. Every other kind gives String.Empty.
        /// </summary>
        public static string convertPart(PartitionType type)
        {
            if (type == PartitionType.TorritixSupport) { return TorritixSupportPart; }
            if (type == PartitionType.SOSWIM) { return SOSWimPart; }
            if (type == PartitionType.WINREWIM) { return WINREPart; }
            if (type == PartitionType.Windows) { return Windows; }
            if (type == PartitionType.ESP) { return ESPPart; }
            return String.Empty;
        }
 
        /// <summary>
        /// Each instance describes how one partition's files, deletions and registry changes are
        /// selected from a manifest node.
        /// </summary>
        public class PartitionConfig
        {
            private ManifestType _manifestType;

            public PartitionType Type { get; private set; }
            public string XmlFileNodeTag { get; private set; }
            public string XmlAttributeName { get; private set; }
            public string XmlAttributeValue { get; private set; }

            public PartitionConfig(PartitionType type, ManifestType manifestType, string xmlFileNodeTag, string xmlAttributeName, string xmlAttributeValue)
            {
                Type = type;
                _manifestType = manifestType;
                XmlFileNodeTag = xmlFileNodeTag;
                XmlAttributeName = xmlAttributeName;
                XmlAttributeValue = xmlAttributeValue;
            }

            public static PartitionConfig GetPartitionConfig(PartitionType type)
            {
                return Partitions.Find(p => p.Type == type);
            }

            /// <summary>
            /// The partition kind must have an entry in Partitions, because the GetPartitionConfig
            /// result is used without a null check.
            /// </summary>
            public static ManifestConfig GetManifestConfig(PartitionType type)
            {
                return GetPartitionConfig(type).GetManifestConfig();
            }

            public ManifestConfig GetManifestConfig()
            {
                return ManifestConfig.GetManifestConfig(_manifestType);
            }

            /// <summary>
            /// All three out values come from partitionRootNode and the same attribute filter.
            /// backendFiles stays null unless the file parse succeeds and finds at least one file.
            /// The delete and registry lists are parsed even when the file parse fails, and the
            /// return value reflects the file parse alone.
            /// </summary>
            public bool ParseAllSubFiles(XmlNode partitionRootNode, out List<BackendFileInfo> backendFiles, out List<DeleteNodeInfo> delLst, out List<RegistryChangeInfo> regChangeLst)
            {
                backendFiles = null;
                List<FullFileInfo> fileLst;

                #region Get backend file list info.
                bool isRes = Common.FileNodeConfig.Parse(partitionRootNode, XmlFileNodeTag, XmlAttributeName, XmlAttributeValue, out fileLst);
                LogWrapper.Logger.FatalIf(isRes, "Common.FileNodeConfig.Parse failed in ParseAllSubFiles!");
                if (isRes)
                {
                    if (fileLst != null && 0 < fileLst.Count)
                    {
                        backendFiles = new List<BackendFileInfo>();
                        // The secure boot database state is read once per call and only when there
                        // are files to filter.
                        var sbdbInfo = OSUtilities.GetSecureBootDatabaseInfo();
                        foreach (FullFileInfo fullInfo in fileLst)
                        {
                            // A file with no Use2023BootLoader value is kept on every machine. A
                            // file with a value is kept only when that value equals whether the CA
                            // 2023 certificate is in the database, so true selects machines that
                            // have it and false selects machines that lack it.
                            if (fullInfo.Use2023BootLoader == null || fullInfo.Use2023BootLoader == sbdbInfo.IsCA2023CertInDb)
                            {
                                // TorritixSupport keeps only files without a Container and SOSWIM
                                // keeps only files with one. Because both partitions share one
                                // filter, this splits a single node set into the plain files and
                                // the files packed inside a container. Every other partition keeps
                                // all files that passed the boot loader test.
                                if (Type == PartitionType.TorritixSupport)
                                {
                                    if (String.IsNullOrEmpty(fullInfo.Container))
                                    {
                                        BackendFileInfo bInfo = new BackendFileInfo(fullInfo);
                                        backendFiles.Add(bInfo);
                                    }
                                }
                                else if (Type == PartitionType.SOSWIM)
                                {
                                    if (!String.IsNullOrEmpty(fullInfo.Container))
                                    {
                                        BackendFileInfo bInfo = new BackendFileInfo(fullInfo);
                                        backendFiles.Add(bInfo);
                                    }
                                }
                                else
                                {
                                    BackendFileInfo bInfo = new BackendFileInfo(fullInfo);
                                    backendFiles.Add(bInfo);
                                }
                            }
                        }

                    }
                    else
                    {
                        LogWrapper.Logger.WarnIf(Common.FileNodeConfig.IsNodeTagInstaller(XmlFileNodeTag), "No file for this partition! XmlFileNodeTag:" + XmlFileNodeTag + ", XmlAttributeName:" + XmlAttributeName + ", XmlAttributeValue:" + XmlAttributeValue);
                    }
                }
                #endregion

                #region Get backend delete list info.
                // Uses only the attribute filter, not XmlFileNodeTag.
                delLst = Common.DeleteNodeConfig.Parse(partitionRootNode, XmlAttributeName, XmlAttributeValue);
                #endregion

                #region Get backend registry change settings list.
                regChangeLst = Common.RegistryChangeConfig.Parse(partitionRootNode, XmlAttributeName, XmlAttributeValue);
                #endregion

                return isRes;
            }

        }

        /// <summary>
        /// Reads and writes the minimum required version element. Empty text and "*" both mean that
        /// every version is accepted, which is represented as 0.0.0.0.
        /// </summary>
        public class ReqiredDUPVerConfig
        {
            public const string XmlNodeTag = "ReqiredDUPVer";
            const string XmlAttrTag = "MinVersion";
            static readonly Version support_all_dups_ver = new Version("0.0.0.0");
            const string support_all_dups_str = "*";

            public static bool Parse(XmlNode parentNode, out Version minVersion)
            {
                minVersion = null;
                bool res = true;
                string strMinVersion;

                string xPath = Utils.MakeupAllSubFilesXPathSearchCondition(parentNode, XmlNodeTag, null, null);
                XmlNodeList reqMinPlgVerList = parentNode.SelectNodes(xPath);
                LogWrapper.Logger.Info("ReqiredDUPVerConfig found nodes: " + (reqMinPlgVerList == null ? "null" : reqMinPlgVerList.Count.ToString()));
                if (reqMinPlgVerList != null && 0 < reqMinPlgVerList.Count)
                {
                    LogWrapper.Logger.FatalIf(1 == reqMinPlgVerList.Count, "ReqiredDUPVerConfig more than 1 ReqiredDUPVerNodeTag was found! Count:" + reqMinPlgVerList.Count.ToString());
                    LogWrapper.Logger.Info("ReqiredDUPVerConfig Node: " + (reqMinPlgVerList[0].OuterXml));
                    try
                    {
                        // A missing MinVersion attribute throws here and is caught by the outer
                        // handler. res stays true and minVersion stays null, the same result as
                        // having no element at all.
                        strMinVersion = reqMinPlgVerList[0].Attributes[XmlAttrTag].Value;
                        if (string.IsNullOrWhiteSpace(strMinVersion))
                        {
                            minVersion = support_all_dups_ver;
                        }
                        else
                        {
                            strMinVersion = strMinVersion.Trim();
                            if (support_all_dups_str.Equals(strMinVersion))
                            {
                                minVersion = support_all_dups_ver;
                            }
                            else
                            {
                                try
                                {
                                    minVersion = new Version(strMinVersion);
                                }
                                catch (Exception)
                                {
                                    LogWrapper.Logger.Fatal("ReqiredDUPVerConfig wrong version! Node: " + (reqMinPlgVerList[0].OuterXml));
                                    res = false;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        LogWrapper.Logger.Fatal("ReqiredDUPVerConfig failed to get MinVersion attribute(MinVersion! Node: " + (reqMinPlgVerList[0].OuterXml));
                    }
                }

                return res;
            }


            /// <summary>
            /// Returns null unless the input parses as a Version or is exactly "*". Unlike Parse,
            /// empty text is rejected here. The attribute keeps the caller's string as given,
            /// untrimmed.
            /// </summary>
            public static XElement Build(string minPluginVersion)
            {
                Version v;
                XElement e = null;
                if (Version.TryParse(minPluginVersion, out v) || support_all_dups_str.Equals(minPluginVersion))
                {
                    e = new XElement(XmlNodeTag);
                    e.SetAttributeValue(XmlAttrTag, minPluginVersion);
                }
                return e;
            }
        }

        public class SOSVerConfig
        {
            const string AppVersion = "app_version";
            const string BuildVersion = "build";

            /// <summary>
            /// Parse xml node of sos manifest and construct ExcaliburVersion object.
            /// </summary>
            /// <param name="parentNode"></param>
            /// <param name="sosVer"></param>
            /// <returns></returns>
            public static bool Parse(XmlNode parentNode, out ExcaliburVersion sosVer)
            {
                bool res = false;
                string strSOSVer = null;
                sosVer = null;
                string appxPath = Utils.MakeupAllSubFilesXPathSearchCondition(parentNode, AppVersion, null, null);
                XmlNodeList appNodeList = parentNode.SelectNodes(appxPath);
                LogWrapper.Logger.Info("SOSVerConfig found nodes: " + (appNodeList == null ? "null" : appNodeList.Count.ToString()));
                string buildxPath = Utils.MakeupAllSubFilesXPathSearchCondition(parentNode, BuildVersion, null, null);
                XmlNodeList buildNodeList = parentNode.SelectNodes(buildxPath);
                LogWrapper.Logger.Info("SOSVerConfig found build nodes: " + (appNodeList == null ? "null" : buildNodeList.Count.ToString()));
                if (appNodeList != null && 0 < appNodeList.Count && buildNodeList != null && 0 < buildNodeList.Count)
                {
                    LogWrapper.Logger.FatalIf(1 == appNodeList.Count, "SOSVerConfig more than 1 ReqiredDUPVerNodeTag was found! Count:" + appNodeList.Count.ToString());
                    LogWrapper.Logger.Info("SOSVerConfig Node: " + (appNodeList[0].OuterXml));
                    LogWrapper.Logger.Info("SOSVerBuildConfig Node: " + (buildNodeList[0].OuterXml));
                    try
                    {
                        // When no build number is appended, only the app_version text is used and
                        // the build element is only logged.
                        strSOSVer = appNodeList[0].InnerText;
                        if (Utils.IsAppendingBuildNumberRequired(appNodeList[0].InnerText))
                        {
                            strSOSVer = appNodeList[0].InnerText + "." + buildNodeList[0].InnerText;
                        }

                        if (string.IsNullOrWhiteSpace(strSOSVer))
                        {
                            sosVer = null;
                        }
                        else
                        {
                            strSOSVer = strSOSVer.Trim();
                            if (string.IsNullOrEmpty(strSOSVer))
                            {
                                sosVer = null;
                            }
                            else
                            {
                                try
                                {
                                    sosVer = new ExcaliburVersion(strSOSVer);
                                    res = true;
                                }
                                catch (Exception ex)
                                {
                                    LogWrapper.Logger.Fatal("SOSVerConfig wrong version! Exception: " + ex);
                                    res = false;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        LogWrapper.Logger.Fatal("SOSVerConfig failed to get sos app version (! Node: " + (appNodeList[0].OuterXml));
                    }
                }
                return res;
            }

            /// <summary>
            /// Null or empty input returns false without logging. Any other text that Version
            /// rejects is logged as an error and returns false, with versionObject null in both
            /// cases.
            /// </summary>
            public static bool TryParseVersion(string verString, out Version versionObject)
            {
                bool result = false;
                versionObject = null;
                if (string.IsNullOrEmpty(verString))
                {
                    return result;
                }
                try
                {
                    versionObject = new Version(verString);
                    result = true;
                }
                catch (Exception)
                {
                    LogWrapper.Logger.Error(string.Format("Cannot parse the string {0} to Version object!",verString));
                }

                return result;
            }

        }

        /// <summary>
        /// Reads the BaseSOS manifest: its version attribute and its list of local files with their
        /// target path, size and SHA-256 hash.
        /// </summary>
        public class BaseSOSConfig
        {
            private const string SosWimVersion = "version";
            private const string SosWimVersionAttributeName = "sosversion";
            private const string LocalFilesNodeName = "localfiles";
            private const string FileNodeName = "filenode";
            private const string TargetPathNodeName = "target_path";
            private const string Sha256NodeName = "sha2";
            private const string SizeNodeName = "size";

            /// <summary>
            /// Parse xml node of base sos manifest and construct Version object.
            /// </summary>
            /// <param name="parentNode"></param>
            /// <param name="sosWimVersion"></param>
            /// <returns></returns>
            public static bool ParseBaseWimVersion(XmlNode parentNode, out Version sosWimVersion)
            {
                // Uses Utils.SelectSingleNode rather than an XPath search, so only one version
                // element is considered. The version comes from its sosversion attribute, and a
                // missing attribute ends in the outer catch with false.
                bool res = false;
                string strSOSWimVersion = null;
                sosWimVersion = null;
                XmlNode wimversionnode = Utils.SelectSingleNode(parentNode, SosWimVersion);
                LogWrapper.Logger.Info("SOSWimVersionConfig found nodes: " + (wimversionnode == null ? "null" : wimversionnode.Name));
                
                if (wimversionnode != null)
                {
                    LogWrapper.Logger.Info("SOSWimVersionConfig Node: " + (wimversionnode.OuterXml));
                    try
                    {
                        strSOSWimVersion = wimversionnode.Attributes[SosWimVersionAttributeName].Value;
                        if (string.IsNullOrWhiteSpace(strSOSWimVersion))
                        {
                            sosWimVersion = null;
                        }
                        else
                        {
                            strSOSWimVersion = strSOSWimVersion.Trim();
                            if (string.IsNullOrEmpty(strSOSWimVersion))
                            {
                                sosWimVersion = null;
                            }
                            else
                            {
                                try
                                {
                                    sosWimVersion = Version.Parse(strSOSWimVersion);
                                    res = true;
                                }
                                catch (Exception ex)
                                {
                                    LogWrapper.Logger.Error("SOSWimVersionConfig wrong version! Exception: " + ex);
                                    res = false;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        LogWrapper.Logger.Error("SOSWimVersionConfig failed to get sos app version (! Node: " + (wimversionnode.OuterXml));
                    }
                }
                return res;
            }

            public static List<BaseSOSFileInfo> GetBaseSOSBackendFileInfo(XmlNode parentNode)
            {
                // Only the first localfiles element is read. The result is never null: with no
                // such element it is empty.
                string xPath = Utils.MakeupAllSubFilesXPathSearchCondition(parentNode, LocalFilesNodeName, null, null);
                XmlNodeList localfilesList = parentNode.SelectNodes(xPath);

                List<BaseSOSFileInfo> baseWimfilesList = new List<BaseSOSFileInfo>();

                LogWrapper.Logger.Info("GetBaseSOSBackendFileInfo found nodes: " + (localfilesList == null ? "null" : localfilesList.Count.ToString()));
                if (localfilesList != null && 0 < localfilesList.Count)
                {
                    LogWrapper.Logger.FatalIf(1 == localfilesList.Count, "GetBaseSOSBackendFileInfo more than 1 ReqiredDUPVerNodeTag was found! Count:" + localfilesList.Count.ToString());
                    LogWrapper.Logger.Info("GetBaseSOSBackendFileInfo Node: " + (localfilesList[0].OuterXml));
                    try
                    {
                        XElement localFilesElement = localfilesList[0].GetXElement();
                        // Names are matched in the element's default namespace, so filenode,
                        // target_path, size and sha2 must be in the same namespace as localfiles.
                        var fileNodes = localFilesElement.Descendants(localFilesElement.GetDefaultNamespace() + FileNodeName);
                        if (fileNodes != null && fileNodes.Count() > 0)
                        {
                            foreach (var file in fileNodes)
                            {
                                BaseSOSFileInfo tmpInfo = new BaseSOSFileInfo();
                                XNamespace ns = file.GetDefaultNamespace();

                                // Each filenode needs all three children. If one is missing, the
                                // exception ends the loop in the catch below and the files already
                                // added are still returned, so the list can be partial.
                                tmpInfo.TargetPath = file.Descendants(ns + TargetPathNodeName).FirstOrDefault().Value;
                                tmpInfo.SizeString = file.Descendants(ns + SizeNodeName).FirstOrDefault().Value;
                                tmpInfo.Sha256 = file.Descendants(ns + Sha256NodeName).FirstOrDefault().Value;
                                baseWimfilesList.Add(tmpInfo);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWrapper.Logger.Fatal("GetBaseSOSBackendFileInfo failed to get base sos file info."+ex);
                    }
                }
                return baseWimfilesList;
            }


        }

        /// <summary>
        /// Release dates use the layout "yyyyMMdd_HHmm": a four-digit year, two-digit month and
        /// day, an underscore, then 24-hour hour and minute, parsed with the invariant culture.
        /// </summary>
        public class ReleaseDateConfig
        {
            const string RELEASE_DATE_NODE_NAME = "date";
            const string DATE_TIME_FORMAT = "yyyyMMdd_HHmm";

            /// <summary>
            /// Parse xml node of sos manifest and get its release date.
            /// </summary>
            /// <param name="parentNode"></param>
            /// <param name="releaseDate"></param>
            /// <returns></returns>
            public static bool Parse(XmlNode parentNode, out DateTime releaseDate)
            {
                bool res = false;
                string strDate = null;
                releaseDate = DateTime.MinValue;
                string xPath = Utils.MakeupAllSubFilesXPathSearchCondition(parentNode, RELEASE_DATE_NODE_NAME, null, null);
                XmlNodeList dateNodeList = parentNode.SelectNodes(xPath);
                LogWrapper.Logger.Info("ReleaseDateConfig found nodes: " + (dateNodeList == null ? "null" : dateNodeList.Count.ToString()));
                if (dateNodeList != null && 0 < dateNodeList.Count)
                {
                    LogWrapper.Logger.FatalIf(1 == dateNodeList.Count, "ReleaseDateConfig more than 1 date tag was found! Count:" + dateNodeList.Count.ToString());
                    LogWrapper.Logger.Info("ReleaseDateConfig Node: " + (dateNodeList[0].OuterXml));
                    try
                    {
                        string tmp = dateNodeList[0].InnerText;
                        if (!string.IsNullOrEmpty(tmp))
                        {
                            strDate = tmp.Trim();
                            if (!string.IsNullOrEmpty(strDate))
                            {
                                try
                                {
                                    releaseDate = DateTime.ParseExact(strDate, DATE_TIME_FORMAT, CultureInfo.InvariantCulture);
                                    res = true;
                                }
                                catch (Exception ex)
                                {
                                    LogWrapper.Logger.Fatal("ReleaseDateConfig get wrong date time! Exception: " + ex);
                                    res = false;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        LogWrapper.Logger.Fatal("ReleaseDateConfig failed to get sos date (! Node: " + (dateNodeList[0].OuterXml));
                    }
                }
                return res;
            }
        }

        /// <summary>
        /// Selects the current platform's driver list from a primary driver manifest.
        /// </summary>
        public class PrimaryDriversConfig
        {
            const string PLATFORM_NODE_NAME = "platform";
            const string PLATFORM_NODE_ATTRIBUTE_ID_NAME = "id";
            const string PLATFORM_NODE_ATTRIBUTE_PHID_NAME = "phid";
            const string PLATFORM_NODE_ATTRIBUTE_DESCRIPTION_NAME = "description";
            
            const string DRIVER_NODE_NAME = "driver";
            const string DRIVER_NODE_ATTRIBUTE_TITLE_NAME = "title";
            const string DRIVER_NODE_ATTRIBUTE_URL_NAME = "url";
            const string DRIVER_NODE_ATTRIBUTE_SIZE_NAME = "size";
            const string DRIVER_NODE_ATTRIBUTE_SHA256_NAME = "sha256";


            /// <summary>
            /// A null node, or an empty ManifestConfig.PlatformID, returns null.
            /// </summary>
            public static PrimaryDriverInfo Parse(XmlNode parentNode)
            {
                PrimaryDriverInfo result = null;
                if(parentNode != null)
                {
                    try
                    {
                        XElement rootElement = parentNode.GetXElement();
                        string platformId = ManifestConfig.PlatformID;
                        XNamespace ns = rootElement.GetDefaultNamespace();
                        if(!string.IsNullOrEmpty(platformId))
                        {
                            // The first platform element, at any depth, whose id attribute equals
                            // PlatformID with case-sensitive ordinal comparison is chosen. A
                            // platform element without an id attribute reached during this search
                            // throws, and the catch then leaves the result null.
                            XElement platform = rootElement.Descendants(ns + PLATFORM_NODE_NAME).Where(candidate => candidate.Attribute(PLATFORM_NODE_ATTRIBUTE_ID_NAME).Value == platformId).FirstOrDefault();
                            if (platform != null && platform.HasAttributes)
                            {
                                // The result is created before any driver is read. From here on,
                                // an exception caused by a driver missing one of the four
                                // attributes still returns this result with the drivers added
                                // before it.
                                result = new PrimaryDriverInfo(new DriverPlatformInfo(platform.Attribute(PLATFORM_NODE_ATTRIBUTE_ID_NAME).Value,
                                                                                            platform.Attribute(PLATFORM_NODE_ATTRIBUTE_PHID_NAME).Value,
                                                                                            platform.Attribute(PLATFORM_NODE_ATTRIBUTE_DESCRIPTION_NAME).Value));
                                // Descendants also finds driver elements nested at any depth under
                                // the platform. Elements with no attributes at all are skipped at
                                // the check below.
                                var driversElements = platform.Descendants(ns + DRIVER_NODE_NAME);
                                if (driversElements != null && driversElements.Count() > 0)
                                {
                                    foreach(var driver in driversElements)
                                    {
                                        if(driver.HasAttributes)
                                        {
                                            result.Drivers.Add( new DriverNodeInfo(driver.Attribute(DRIVER_NODE_ATTRIBUTE_TITLE_NAME).Value,
                                                                                    driver.Attribute(DRIVER_NODE_ATTRIBUTE_URL_NAME).Value,
                                                                                    driver.Attribute(DRIVER_NODE_ATTRIBUTE_SIZE_NAME).Value,
                                                                                    driver.Attribute(DRIVER_NODE_ATTRIBUTE_SHA256_NAME).Value));
                                        }
                                    }
                                }
                                else
                                {
                                    LogWrapper.Logger.Warn("Cannot find driver information for platform:" + platformId + " when parse the primary driver manifest.");
                                }
                            }
                            else
                            {
                                LogWrapper.Logger.Error("Cannot find platform information for platform:" + platformId + " when parse the primary driver manifest.");
                            }
                        }
                        else
                        {
                            LogWrapper.Logger.Error("Failed to parse PrimaryDriversConfig as ManifestConfig.PlatformID is empty.");
                        }
                    }
                    catch(Exception e)
                    {
                        LogWrapper.Logger.Error($"Failed to parse PrimaryDriversConfig with exception: {e}");
                    } // end of try-catch
                } // end of if(parentNode != null)
                return result;
            }
        }
        
    }
}
