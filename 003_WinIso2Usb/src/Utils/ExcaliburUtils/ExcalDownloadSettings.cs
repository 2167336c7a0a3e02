/*
 * Builds download URLs and local destination paths for a cloud OS recovery download, and keeps two
 * static lists of files to fetch: service OS image files and driver files. URL prefixes join a
 * remote host, which an environment variable can override, to release or staging paths. Those
 * paths are chosen by build type and by the staging flag and version that the static constructor
 * reads from the registry. GetSOSReocveryOption queries the eSupport service and picks the newest
 * matching image through GetSOSImage. It then fills the service OS list via UpdateSOSDownloadList
 * and the driver list via UpdateSOSDriverDownloadList. Local paths sit under a base folder set by
 * RefreshDownloadSetting or, failing that, a default under the downloads path; the remaining
 * classes only hold file, group and OS data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using utilities;
using WinIso2Usb.Models;
using WinIso2Usb.Resx;

#pragma warning disable SA1649 // File name should match first type name
namespace WinIso2Usb.Utils.ExcaliburUtils
{
    /// <summary>
    /// All members are static, so the base path, staging settings, counters and both download lists
    /// are shared by every caller in the process.
    /// </summary>
    public class ExcalDownloadSettings
    {
        /// <summary>
        /// Used as the local file name for the system image group in place of a name taken from the
        /// URL.
        /// </summary>
        internal const string SYSTEM_IMAGE_FILE_NAME = "system_image.png";
        private const string DefaultRemoteHost = "https://updater.example/";

        /// <summary>The setting (environment variable) that, when set, replaces DefaultRemoteHost, e.g. with a server on this machine.</summary>
        public const string REMOTE_HOST_SETTING = "SAR_UPDATER_BASE_URI";
        private static string RemoteHost
        {
            get
            {
                string setting = Environment.GetEnvironmentVariable(REMOTE_HOST_SETTING);
                return string.IsNullOrWhiteSpace(setting) ? DefaultRemoteHost : setting.TrimEnd('/') + "/";
            }
        }
        private const string OSRIMediaReleasePath = "non_du/supportassist/saremediation/releases/osrimedia/";
        private const string OSRIMediaStagingPath = "non_du/supportassist/saremediation/staging/osrimedia/";
        private const string OSRIReleasePath = "non_du/supportassist/saremediation/releases/latest/osri/";
        /// <summary>
        /// The placeholder is filled with StagingVersion by both prefix builders.
        /// </summary>
        private const string OSRIStagingPath = "non_du/supportassist/saremediation/staging/{0}/osri/";
        private const string SysSettingsPath = "config/sys_settings_sos.xml";
        /// <summary>
        /// The placeholder takes the BIOS id passed to GenManifestUrl, e.g. "ABC" gives
        /// "config/osri_manifest-ABC.xml".
        /// </summary>
        private const string ManifestPath = "config/osri_manifest-{0}.xml";
        /// <summary>
        /// A file path starting with one of these tags, matched ignoring case, selects the osri or
        /// osrimedia tree, and the tag is stripped before the path is appended to the prefix.
        /// </summary>
        private const string OsriPrefixTag = "[cosri]";
        private const string OsriMediaPrefixTag = "[osrimedia]";

        /// <summary>
        /// Stays empty until RefreshDownloadSetting runs or GenDownloadFullPath first fills in a
        /// default.
        /// </summary>
        private static string _basePath = "";
        /// <summary>
        /// Both lists are cleared and refilled by the Update methods, and their getters return
        /// these same instances, so a caller holding a list sees later rebuilds.
        /// </summary>
        private static List<ExcalSourceFileInfo> _sosDriverDownloadList = new List<ExcalSourceFileInfo>();
        private static List<ExcalSourceFileInfo> _serviceOSDownloadList = new List<ExcalSourceFileInfo>();

        /// <summary>
        /// Computed once by the static field initializer straight from the registry. Setting
        /// IsStagingEnabled or StagingVersion later does not change it.
        /// </summary>
        public static EsupportServiceClientLib.EsupportServiceClientFactory.EsupportServiceEnvironmentKind esupportServiceEnvironmentKind = GetEsupportServiceEnvironmentKind();
        public static bool ManifestSwitcher { get; set; }
        /// <summary>
        /// Reads the registry once. The public setters can overwrite these values afterwards, and
        /// every URL built after that uses the new values.
        /// </summary>
        static ExcalDownloadSettings()
        {
            IsStagingEnabled = RegistryHelper.GetStagingFlag();
            StagingVersion = RegistryHelper.GetStagingVersion();
            ManifestSwitcher = true;
        }

        /// <summary>
        /// For example, baseDir "D:\work" gives "D:\work\CloudOSRI"; existing downloads are not
        /// moved.
        /// </summary>
        public static void RefreshDownloadSetting(string baseDir)
        {
            _basePath = Path.Combine(baseDir, "CloudOSRI");
            LogWrapper.Logger.Info("Download base dir:" + _basePath);
        }

        public static string ExcalDownloadBasePath
        {
            get
            {
                return _basePath;
            }
        }

        public static bool IsStagingEnabled { get; set; }

        public static string StagingVersion { get; set; }

        public static string SystemImageUrl { get; set; }

        public static string BiosID { get; set; }

        /// <summary>
        /// Set by GetSOSImage to the number of images that matched, and reset to zero by
        /// UpdateSOSDownloadList before the lookup.
        /// </summary>
        public static int ExcalSOSNumber { get; private set; }

        /// <summary>
        /// Counts driver packages that passed the filters, not their individual files.
        /// </summary>
        public static int ExcalDriverNumber { get; private set; }

        public static string GenManifestUrl(string biosId)
        {
            return GenerateDownloadUrl(ExcalFileType.Manifest, biosId);
        }

        /// <summary>
        /// Unsupported types are logged and yield an empty string, since prefix and path both stay
        /// empty. SystemImage returns SystemImageUrl as-is, which is null until someone sets it.
        /// For Drivers and ServiceOS, param is a relative file path that may carry a tree tag.
        /// </summary>
        public static string GenerateDownloadUrl(ExcalFileType type, string param = "")
        {
            var prefix = string.Empty;
            var path = string.Empty;
            var isOsriMedia = false;

            switch (type)
            {
                case ExcalFileType.Manifest:
                    prefix = GetDownloadUrlPrefix(false);
                    path = string.Format(ManifestPath, param);
                    break;
                case ExcalFileType.Drivers:
                    // Example: "[osrimedia]drivers/x.exe" yields the path "drivers/x.exe" with the
                    // osrimedia prefix.
                    path = TranslationPrefixBasedUrl(type, param, out isOsriMedia);
                    prefix = GetDownloadUrlPrefix(isOsriMedia);
                    break;
                case ExcalFileType.SysSetting:
                    prefix = GetSysSettingDownloadUrlPrefix();
                    path = SysSettingsPath;
                    break;
                case ExcalFileType.ServiceOS:
                    path = TranslationPrefixBasedUrl(type, param, out isOsriMedia);
                    prefix = GetDownloadUrlPrefix(isOsriMedia);
                    break;
                case ExcalFileType.SystemImage:
                    return SystemImageUrl;
                case ExcalFileType.Images:
                case ExcalFileType.Apps:
                case ExcalFileType.Configs:
                case ExcalFileType.Unknown:
                    LogWrapper.Logger.Error($"OSRI Excal download manager unsupport this type: {type} for now.");
                    break;
            }

            return prefix + path;
        }

        private static string TranslationPrefixBasedUrl(ExcalFileType type, string path, out bool isOsriMedia)
        {
            // The default tree comes from the type: Manifest, ServiceOS and SysSetting start on
            // the osri tree and every other type on osrimedia. A leading tag overrides that
            // default, and an empty or whitespace path is returned unchanged with the default
            // flag.
            isOsriMedia = type == ExcalFileType.Manifest || type == ExcalFileType.ServiceOS || type == ExcalFileType.SysSetting ? false : true;

            if (string.IsNullOrWhiteSpace(path))
            {
                return path;
            }

            if (path.StartsWith(OsriMediaPrefixTag, StringComparison.OrdinalIgnoreCase))
            {
                isOsriMedia = true;
                return path.Substring(OsriMediaPrefixTag.Length);
            }

            if (path.StartsWith(OsriPrefixTag, StringComparison.OrdinalIgnoreCase))
            {
                isOsriMedia = false;
                return path.Substring(OsriPrefixTag.Length);
            }

            return path;
        }

        /// <summary>
        /// System settings always come from the osri tree, never osrimedia. In a release build the
        /// release path is used even when staging is enabled, unlike GetDownloadUrlPrefix.
        /// </summary>
        private static string GetSysSettingDownloadUrlPrefix()
        {
            var rPath = OSRIReleasePath;
            if (!utilities.Utils.IsReleaseBuild())
            {
                var sPath = string.Format(OSRIStagingPath, StagingVersion);
                rPath = IsStagingEnabled ? sPath : OSRIReleasePath;
            }

            return RemoteHost + rPath;
        }

        /// <summary>
        /// Both build branches pick the same path for each flag combination. Staging on selects the
        /// versioned staging path or the osrimedia staging path; staging off selects the matching
        /// release path. Example: staging on, version "1.2", not media gives host +
        /// "non_du/supportassist/saremediation/staging/1.2/osri/".
        /// </summary>
        private static string GetDownloadUrlPrefix(bool osrimedia)
        {
            var stagingPath = string.Format(OSRIStagingPath, StagingVersion);
            var path = string.Empty;

            if (utilities.Utils.IsReleaseBuild())
            {
                if (!osrimedia)
                {
                    path = IsStagingEnabled ? stagingPath : OSRIReleasePath;
                }
                else
                {
                    path = IsStagingEnabled ? OSRIMediaStagingPath : OSRIMediaReleasePath;
                }
            }
            else
            {
                if (IsStagingEnabled)
                {
                    path = osrimedia ? OSRIMediaStagingPath : stagingPath;
                }
                else
                {
                    path = osrimedia ? OSRIMediaReleasePath : OSRIReleasePath;
                }
            }

            return RemoteHost + path;
        }

        public static string GenDownloadFullPath(string group, string url)
        {
            if (string.IsNullOrEmpty(_basePath))
            {
                _basePath = Path.Combine(Utility.GetDownloadsPath(), "CloudOSRI");
            }

            var res = _basePath;
            try
            {
                string fileName = string.Empty;
                // Compares with the enum member name ordinally, so only the exact text
                // "SystemImage" matches; in that case the URL is ignored.
                if (ExcalFileType.SystemImage.ToString().Equals(group))
                {
                    fileName = SYSTEM_IMAGE_FILE_NAME;
                }
                else
                {
                    fileName = Path.GetFileName(new Uri(url).AbsolutePath);
                }

                res = Path.Combine(_basePath, group, fileName);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(@"DownloadSettings.GenDownloadPathFromUrl error: " + ex.Message + "\r\n" + ex.StackTrace);
            }

            return res;
        }

        public static string GenDownloadFullPath(ExcalFileType type, string url)
        {
            return GenDownloadFullPath(type.ToString(), url);
        }

        /// <summary>
        /// Deletes the whole base folder and everything under it. Failures such as locked files are
        /// logged, not thrown, and an empty base path matches no directory, so nothing is deleted.
        /// </summary>
        public static void CleanUpDownloadBaseDir()
        {
            try
            {
                if (Directory.Exists(_basePath))
                {
                    Directory.Delete(_basePath, true);
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(@"DownloadSettings.CleanUpDownloadBaseDir error: " + ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// A null list returns at once and leaves the previous driver list and count intact.
        /// Otherwise swbs whose subSystem matches an entry of the "sos.drivers.exclude" setting,
        /// ignoring case, are dropped. Of the rest, each swb whose type passes
        /// EsupportOSPartType.DRIVER.Contains adds one entry per file and counts once.
        /// </summary>
        public static void UpdateSOSDriverDownloadList(List<EsupportServiceClientLib.Swb> swbs)
        {
            if (swbs == null)
            {
                return;
            }

            try
            {
                // The list and count are reset before the work, so an exception part-way is only
                // logged and leaves a partly built list.
                ExcalDriverNumber = 0;
                _sosDriverDownloadList.Clear();
                var excludedSubCodesString = ((SysSettingsParser)SysSosSettingsParser.GetInstace()).GetValue("sos.drivers.exclude", string.Empty);
                var exclucedSubCodes = new List<string>();
                // Example: a setting of " ab, CD ,," becomes ["AB", "CD"]; blank pieces are
                // skipped.
                excludedSubCodesString.Split(new char[] { ',' }).ToList().ForEach(s =>
                {
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        exclucedSubCodes.Add(s.Trim().ToUpperInvariant());
                    }
                });
                // Despite its name, excludedSwbs holds the swbs that are kept, i.e. those whose
                // trimmed subSystem is in no exclusion entry.
                var excludedSwbs = swbs.FindAll(x => !exclucedSubCodes.Any(e => string.Equals(e, x.subSystem?.Trim(), StringComparison.OrdinalIgnoreCase)));
                if (excludedSwbs == null)
                {
                    return;
                }

                excludedSwbs.ToList().ForEach(swb =>
                {
                    if (!string.IsNullOrWhiteSpace(swb?.type))
                    {
                        if (EsupportServiceClientLib.EsupportOSPartType.DRIVER.Contains(swb?.type))
                        {
                            swb?.files?.ForEach(f =>
                            {
                                _sosDriverDownloadList.Add(new ExcalSourceFileInfo(f.url, GenDownloadFullPath(ExcalFileType.Drivers, f.url), f.sha256, ExcalFileType.Drivers));
                            });
                            ExcalDriverNumber++;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(@"DownloadSettings.UpdateSOSDriverDownloadList error: " + ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        public static List<ExcalSourceFileInfo> GetSOSDriverDownloadList()
        {
            return _sosDriverDownloadList;
        }

        /// <summary>
        /// The list is cleared before the lookup, so when no image matches, the list stays empty
        /// and null is returned. GetSOSImage sets ExcalSOSNumber as a side effect.
        /// </summary>
        public static EsupportServiceClientLib.SOSImage UpdateSOSDownloadList(List<EsupportServiceClientLib.SOSImage> sosImages, string imageType, string osCode, string osCode90)
        {
            ExcalSOSNumber = 0;
            _serviceOSDownloadList.Clear();
            var sosImage = GetSOSImage(sosImages, imageType, osCode, osCode90);
            sosImage?.files?.ForEach(f =>
            {
                _serviceOSDownloadList.Add(new ExcalSourceFileInfo(f.url, GenDownloadFullPath(ExcalFileType.ServiceOS, f.url), f.sha256, ExcalFileType.ServiceOS, f.size));
            });

            return sosImage;
        }

        public static List<ExcalSourceFileInfo> GetSOSDownloadList()
        {
            return _serviceOSDownloadList;
        }

        /// <summary>
        /// Prefers the entries whose releaseDate parses as a date and returns the osCode of the
        /// latest one. If none parse, it orders by the raw releaseDate strings instead. It returns
        /// null when there are no product images.
        /// </summary>
        public static string GetOSCodeFromOSImage()
        {
            DateTime releaseDate = DateTime.Now;
            var images = App.ProductImages?.Item2?.FindAll(i => DateTime.TryParse(i.releaseDate, out releaseDate));
            if (images != null && images.Any())
            {
                return images.OrderBy(i => DateTime.Parse(i.releaseDate)).LastOrDefault()?.osCode?.ToString();
            }

            return App.ProductImages?.Item2?.OrderBy(i => i.releaseDate)?.LastOrDefault()?.osCode?.ToString();
        }

        public static bool HasSOSOption(List<EsupportServiceClientLib.SOSImage> images)
        {
            return HasOSImage(images, "EX64");
        }

        /// <summary>
        /// A null list gives false; a match needs one image whose osCodes contain the code,
        /// ignoring case.
        /// </summary>
        private static bool HasOSImage(List<EsupportServiceClientLib.SOSImage> images, string targetOSCode)
        {
            return images?.Exists(i => i.osCodes.Exists(c => string.Equals(targetOSCode, c, StringComparison.OrdinalIgnoreCase))) ?? false;
        }

        /// <summary>
        /// An image matches when its imageType equals imageType and its osCodes contain osCode,
        /// both ignoring case. In addition, osCode90 must be blank or appear in the image's
        /// osCode90 list; for example, passing string.Empty accepts any osCode90 list. Among
        /// matches, the latest parsable releaseDate wins, with raw string order as the fallback.
        /// </summary>
        public static EsupportServiceClientLib.SOSImage GetSOSImage(List<EsupportServiceClientLib.SOSImage> images, string imageType, string osCode, string osCode90)
        {
            var osImages = images?.FindAll(img =>
            {
                if (string.Equals(imageType, img.imageType, StringComparison.OrdinalIgnoreCase))
                {
                    return img.osCodes.Exists(c => string.Equals(osCode, c, StringComparison.OrdinalIgnoreCase))
                    && (img?.osCode90?.Exists(c => string.Equals(c, osCode90, StringComparison.OrdinalIgnoreCase)) == true || string.IsNullOrWhiteSpace(osCode90));
                }

                return false;
            });

            // Side effect: this count is what ExcalSOSNumber reports.
            ExcalSOSNumber = osImages == null ? 0 : osImages.Count;

            DateTime releaseDate = DateTime.Now;
            var sosImages = osImages?.FindAll(i => DateTime.TryParse(i.releaseDate, out releaseDate));
            if (sosImages != null && sosImages.Any())
            {
                return sosImages.OrderBy(i => DateTime.Parse(i.releaseDate)).LastOrDefault();
            }

            return osImages?.OrderBy(i => i.releaseDate)?.LastOrDefault( );
        }

        /// <summary>
        /// Calls the service on every use and returns an empty list unless some image carries the
        /// "EX64" code. It can add up to two options, built from the "W2021" and "WT64A"
        /// ExcaliburWindows images in that order. Both options share the URL and size of the first
        /// file of the chosen Excalibur image, and options are added only when that file exists.
        /// </summary>
        public static List<OperatingSystemInfo> GetSOSReocveryOption(bool isOSPageViewModelNarratorInfo = false)
        {
            var sosOptions = new List<OperatingSystemInfo>();
            var eapiCli = EsupportServiceClientLib.EsupportServiceClientFactory.CreateEApiServiceClient(esupportServiceEnvironmentKind
                                                                   , EsupportServiceClientLib.EsupportServiceClientFactory.EsupportServiceRevisionKind.production);
            var resp = eapiCli.GetSosImagesV1(Singleton<ExcalSystemInfo>.Instance.ServiceTag, "production");
            if (ExcalDownloadSettings.HasSOSOption(resp?.images))
            {
                EsupportServiceClientLib.EsupportImageModel es55 = new EsupportServiceClientLib.EsupportImageModel() { osCode = "EXCAL10", title = Resources.STR_EXCAL_SUB_TITLE };
                EsupportServiceClientLib.EsupportImageModel es55ne = new EsupportServiceClientLib.EsupportImageModel() { osCode = "EXCAL11", title = Resources.STR_EXCAL_SUB_TITLE };
                var img55 = GetSOSImage(resp?.images, "ExcaliburWindows", "WT64A", string.Empty);
                var img55ne = GetSOSImage(resp?.images, "ExcaliburWindows", "W2021", string.Empty);
                // Besides returning the image, this fills the service OS download list that
                // GetSOSDownloadList returns.
                var sosImg = UpdateSOSDownloadList(resp?.images, "Excalibur", "EX64", "EXCAL");
                var file = sosImg?.files?.FirstOrDefault();

                // The resource title set above is replaced by the image's title; an image that is
                // missing gives null here but is then not added.
                es55.title = img55?.title;
                es55ne.title = img55ne?.title;
                LogWrapper.Logger.Debug("ExcalDownloadSettings GetSOSReocveryOption, errorCode is " + resp?.errorCode);

                if (file != null)
                {
                    es55.url = file?.url;
                    es55ne.url = file?.url;

                    if (file != null)
                    {
                        // The driver list is fetched and rebuilt only when a service OS file
                        // exists, so with no file the previous driver list remains.
                        ExcalDownloadSettings.UpdateSOSDriverDownloadList(eapiCli.GetOSImagePartsAppsDriversV1(Singleton<ExcalSystemInfo>.Instance.ServiceTag, "rev")?.swbs);
                    }

                    var size = 0L;
                    // An unparsable size leaves the models' size at its default.
                    if (long.TryParse(file?.size, out size))
                    {
                        es55.size = size;
                        es55ne.size = size;
                    }

                    string imageLogo = string.Empty;
                    if (img55ne != null)
                    {
                        imageLogo = OperatingSystemInfo.GetImageLogo(es55ne);
                        sosOptions.Add(new OperatingSystemInfo(true, imageLogo, es55ne, isOSPageViewModelNarratorInfo));
                    }

                    if (img55 != null)
                    {
                        imageLogo = OperatingSystemInfo.GetImageLogo(es55);
                        sosOptions.Add(new OperatingSystemInfo(true, imageLogo, es55, isOSPageViewModelNarratorInfo));
                    }
                }
            }

            return sosOptions;
        }

        /// <summary>
        /// Repeats the full query, including the service calls and rebuilding both download lists.
        /// </summary>
        public static List<OperatingSystemInfo> Retry(bool isOSPageViewModelNarratorInfo)
        {
            var sosOptions = GetSOSReocveryOption(isOSPageViewModelNarratorInfo);
            return sosOptions;
        }

        /// <summary>
        /// Returns STAGING only when the registry staging flag is set and the staging version is
        /// non-empty; otherwise it returns Production.
        /// </summary>
        public static EsupportServiceClientLib.EsupportServiceClientFactory.EsupportServiceEnvironmentKind GetEsupportServiceEnvironmentKind()
        {
            if (!RegistryHelper.GetStagingFlag() || string.IsNullOrEmpty(RegistryHelper.GetStagingVersion()))
            {
                return EsupportServiceClientLib.EsupportServiceClientFactory.EsupportServiceEnvironmentKind.Production;
            }

            return EsupportServiceClientLib.EsupportServiceClientFactory.EsupportServiceEnvironmentKind.STAGING;
        }
    }

    /// <summary>
    /// OSRI download source file info including url, local path, expected hash value and other extended info.
    /// </summary>
    public class ExcalSourceFileInfo
    {
        /// <summary>
        /// These three fields are filled lazily by their properties and cached after the first
        /// non-null read.
        /// </summary>
        private string _sha256;
        private string _fileName;
        private string _category;

        public Dictionary<string, string> AttrList { get; set; }

        public string Url { get; set; }

        public string DstFullPath { get; set; }

        public ExcalFileType Type { get; set; }

        public bool IsReady { get; set; }

        public string Size { get; set; }

        /// <summary>
        /// The other constructors chain to this one, so every instance starts with IsReady false.
        /// </summary>
        public ExcalSourceFileInfo(string url, string path, ExcalFileType type)
        {
            IsReady = false;
            Url = url;
            Type = type;
            DstFullPath = path;
        }

        public ExcalSourceFileInfo(string url, string path, string sha256, ExcalFileType type)
        : this(url, path, type)
        {
            _sha256 = sha256;
        }

        public ExcalSourceFileInfo(string url, string path, string sha256, ExcalFileType type, string size)
        : this(url, path, type)
        {
            _sha256 = sha256;
            Size = size;
        }

        public ExcalSourceFileInfo(string url, string path, Dictionary<string, string> attrs, ExcalFileType type)
        : this(url, path, type)
        {
            AttrList = attrs;
        }

        /// <summary>
        /// A hash passed to a constructor takes precedence. Otherwise the value of the "sha256" key
        /// in AttrList is used and cached; the key is matched exactly, as the dictionary uses the
        /// default comparer.
        /// </summary>
        public string SHA256
        {
            get
            {
                if (_sha256 == null && AttrList != null && AttrList.ContainsKey("sha256"))
                {
                    _sha256 = AttrList["sha256"];
                }

                return _sha256;
            }
        }

        public string FileName
        {
            get
            {
                if (_fileName == null && Url != null)
                {
                    // Throws for a relative URL. The name comes from the URL path without its
                    // query and is cached after the first read.
                    _fileName = Path.GetFileName(new Uri(Url).AbsolutePath);
                }

                return _fileName;
            }
        }

        public string Category
        {
            get
            {
                // Looked up from the "category" key in AttrList and cached once found.
                if (_category == null && AttrList != null && AttrList.ContainsKey("category"))
                {
                    _category = AttrList["category"];
                }

                return _category;
            }
        }
    }

    /// <summary>
    /// OSRI file group list. Including group and group files.
    /// </summary>
    public class ExcalDownloadSourceGroup
    {
        public ExcalFileType Group { get; set; }

        public List<ExcalSourceFileInfo> FileList { get; set; }

        public ExcalDownloadSourceGroup(ExcalFileType group)
        {
            Group = group;
            FileList = new List<ExcalSourceFileInfo>();
        }

        /// <summary>
        /// The given list is stored as-is, so it may be null and is shared with the caller.
        /// </summary>
        public ExcalDownloadSourceGroup(ExcalFileType group, List<ExcalSourceFileInfo> fileList)
        {
            Group = group;
            FileList = fileList;
        }
    }

    /// <summary>
    /// Total OSRI download source list.
    /// </summary>
    public class ExcalDownloadInfo
    {
        public List<ExcalDownloadSourceGroup> GroupList { get; set; }

        public ExcalDownloadInfo()
        {
            GroupList = new List<ExcalDownloadSourceGroup>();
        }

        /// <summary>
        /// Stores the caller's list as-is, which may be null, unlike the parameterless constructor.
        /// </summary>
        public ExcalDownloadInfo(List<ExcalDownloadSourceGroup> groupList)
        {
            GroupList = groupList;
        }
    }

    public class WimInfo
    {
        public string Signature
        {
            get;
            set;
        }

        public string Url
        {
            get;
            set;
        }
    }

    public class OSInfo
    {
        public int Index { get; set; }

        public string Code { get; set; }

        public string SubCode { get; set; }

        public List<string> Locales { get; set; }

        public List<WimInfo> Wim { get; set; }

        /// <summary>
        /// Equality uses Code, SubCode and Index only, with ordinal case-sensitive string
        /// comparison; Locales and Wim are ignored. Both objects must have exactly the same runtime
        /// type.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var comp = obj as OSInfo;
            return comp != null &&
                   string.Equals(this.Code, comp.Code) &&
                   string.Equals(this.SubCode, comp.SubCode) &&
                   this.Index == comp.Index;
        }

        public override int GetHashCode()
        {
            // Hashes the same three fields as Equals, e.g. Code "A", SubCode "B", Index 1 gives
            // the string "A:B:1", so equal objects always produce equal hashes.
            return string.Format("{0}:{1}:{2}", Code, SubCode, Index).GetHashCode();
        }
    }
}
#pragma warning restore SA1649
