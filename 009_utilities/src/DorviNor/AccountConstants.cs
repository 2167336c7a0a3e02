/*
 * Holds shared names, relative and absolute paths, registry locations and command codes used by
 * the main OS side and the SOS side, plus a few small helpers that interpret them. Most members
 * are constants or static readonly values fixed during type initialization, and many data folders
 * are built from the common application data folder with Path.Combine. Several fields are built
 * from fields declared above them, so field order matters within a class. MainOSContents prefixes
 * its service and update names with the chosen brand in its static constructor, and SOSContents
 * picks its language list in its own static constructor. DiagResult and ErrorResultObj carry
 * diagnosis errors and turn them into a comma-joined error code string or a list of extracted
 * validation codes, while AccountConstants splits domain-qualified user names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Principal;
using System.Text;
using utilities;

namespace DorviNor
{
    /// <summary>
    /// Account name helpers that share one rule: the '.' domain marker stands for the local
    /// machine.
    /// </summary>
    public static class AccountConstants
    {
        private const string LocalDomainNameByHook = ".";
        public const string LocalAccountDomainName = ".";
        public const string MSDNAccountDomainName = "MicrosoftAccount";
        public const int InvalidSessionID = -1;

        /// <summary>
        /// Returns false for a null or blank machine name, even when domainName is '.'. Otherwise
        /// it returns true when the domain is exactly '.' or equals the machine name ignoring case.
        /// For example, machine PC1 with domain pc1 gives true, and a null domainName gives false.
        /// </summary>
        public static bool IsLocalDomain(string machineName, string domainName)
        {
            return string.IsNullOrWhiteSpace(machineName) ? false : LocalAccountDomainName.Equals(domainName) || machineName.Equals(domainName, StringComparison.InvariantCultureIgnoreCase);
        }


        public static bool GetUnifiedUserName(string userNameWithDomain, string machineName, out string domainName, out string userName)
        {
            // Both outs are cleared first, so every false return leaves them null.
            domainName = userName = null;

            // Counting the separators before splitting guarantees that userInfo below has exactly
            // two elements, so the indexes 0 and 1 cannot fail.
            var splitCharCount = userNameWithDomain.Count(s => '\\'.Equals(s));

            if (1 != splitCharCount)
            {
                return false;
            }

            var userInfo = userNameWithDomain.Split('\\');

            domainName = userInfo[0];

            // Only the exact '.' marker is mapped; a domain that already equals the machine name
            // is kept as typed, including its case.
            if (LocalAccountDomainName.Equals(domainName))
            {
                domainName = machineName;
            }

            userName = userInfo[1];

            return true;
        }
    }

    /// <summary>
    /// Constants for the main OS side: partition labels, files inside the support partition, data
    /// folders, command-line switches, registry paths and service names. Static readonly fields are
    /// initialized in declaration order, and the static constructor then rewrites the
    /// brand-prefixed names.
    /// </summary>
    public static class MainOSContents
    {
        public const string PartLabel_DSP = "DELLSUPPORT";
        public const string PartLabel_MOS = "MainOS";
        public const string PartLabel_ESP = "ESP";
        public const string PartLabel_IMAGE = "Image";
        public const string PartLabel_WINRE = "WINRETOOLS";
        public const string PartLabel_WINRE2 = "Windows RE Tools";
        public const string PartLabel_MAINOS = "OS";
        public const string PartLabel_SOSWIM = "SOSWIM";
        public const string PartLabel_WINREWIM = "WREWIM";
        public const string PartLabel_SOSDRV = "sos_drivers";
        public const string PartLabel_BASESOS = "BASESOS";

        public const string JPGFileExt = ".jpg";

        /// <summary>
        /// The following three files are in TorritixSupport partition. refer to partition schema.
        /// </summary>
        public const string SosWim = "sources\\sos.wim";
        /// <summary>
        /// These are relative paths with backslash separators, meant to be combined with a
        /// partition root. SosEfiBiosDrive further down is the exception, because it is a fixed
        /// drive root rather than a relative path.
        /// </summary>
        public const string SosMainUI = "apps\\bin\\mainui.exe";
        public const string SosAppsFolder = "apps";
        public const string SosWimFolder = "sources"; // sos.wim is also put in this folder, along with the drivers folder
        public const string SosEfiFolder = "EFI";
        public const string SosEfiBiosFolder = @"EFI\torritix\bios";
        public const string SosEfiBiosBackupFolder = @"EFIBios";
        public const string SosWimFile = "sos.wim";
        public const string TorritixRestoreVolumeName = "TorritixRestore";
        public const string AWRestoreVolumeName = "AWRestore";
        public const string EFIBootFile = "EFI\\Boot\\bootx64.efi";
        public const string BootWimFile = "sources\\boot.wim";
        public const string BootSDIFile = "boot\\boot.sdi";
        public const string SosEfiBiosDrive = @"Z:\";
        public const string DriverZipGUID = "PLACEHOLDER_DRIVER_ZIP_SECRET";

        /// <summary>
        /// The field exposes a read-only view over the two file names, but the static field itself
        /// is not readonly, so it can be reassigned.
        /// </summary>
        public static IReadOnlyList<string> EFI_EXCLUDE_FILES_COPY_FROM_SYSTEM = new List<string>()
        {
            "BCD",      // used by EFI
            "BCD.LOG"   // used by EFI
        };


        /// <summary>
        /// The data folders are always built with TORRITIX_BRAND rather than Brand, so they do not
        /// change with the brand chosen at runtime. The constant can be used here even though it is
        /// declared further down, because constants need no runtime initialization. The appended
        /// backslash lets callers concatenate file names directly.
        /// </summary>
        public static readonly string ExcaliburDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            TORRITIX_BRAND, "SARemediation") + "\\";

        public static readonly string HelperAppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            TORRITIX_BRAND, "SARemediation", "PostOSRI") + "\\";

        public static readonly string SelfUpdateDeployerAppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            TORRITIX_BRAND, "SARemediation", "Deployer") + "\\";

        /// <summary>
        /// Unlike the folders above, SARConfigFolder has no trailing separator, so join it with
        /// Path.Combine rather than by concatenation.
        /// </summary>
        public static readonly string SARConfigFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            TORRITIX_BRAND, "SARemediation", "config");

        public static readonly string SARConfigFile = "sac.privacy.json";
        public static readonly string SARConfigOptIn = "opt-in";
        public static readonly string SARConfigOptOut = "opt-out";


        // USMT data folder and file location
        public static readonly string USMTAppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            TORRITIX_BRAND, "SARemediation", "usmt") + "\\";

        public const string OOBEProfileDataFileName = "oobeprofile.data";

        /// <summary>
        /// This path depends on USMTAppDataFolder being declared above. Static initializers run in
        /// text order, so moving this line above that field would pass null to Path.Combine, which
        /// throws.
        /// </summary>
        public static readonly string OOBEProfileDataFilePath = Path.Combine(USMTAppDataFolder,
            OOBEProfileDataFileName);

        public const string OOBEPreviousInstalledApplicationDataFileName = "oobeprevapplist.data";
        public static readonly string OOBEPrevAppDataFilePath = Path.Combine(USMTAppDataFolder,
            OOBEPreviousInstalledApplicationDataFileName);

        public const string PrinterDriverFileName = "backup.printerExport";
        /// <summary>
        /// There are two copies of the printer export path: this one sits directly in the usmt
        /// folder, and PrinterDriverRestorePath sits in its audit subfolder with the same file
        /// name.
        /// </summary>
        public static readonly string PrinterDriverPath = Path.Combine(USMTAppDataFolder,
            PrinterDriverFileName);

        // Printer driver restore at audit mode also needs this path
        public static readonly string PrinterDriverRestorePath = Path.Combine(USMTAppDataFolder, @"audit",
          PrinterDriverFileName);

        /// <summary>
        /// Command-line switch strings include their leading slash; the registry value names sit
        /// beside the switches they go with.
        /// </summary>
        public static readonly string USMTArgumentSwitch = @"/usmt";
        public static readonly string SecureEraseArgumentSwitch = @"/secureerase";
        public static readonly string SecureEraseRegKey = @"SecureErase";

        public static readonly string IsEulaAcceptedArgumentSwitch = @"/iseulaaccepted";

        
        public static readonly string SeamlessExperienceRejectedKey = "IsSeamlessExperienceRejected";
        public static readonly string SupportAssistHelpToolKey = "SupportAssistHelpTool";

        /// <summary>
        /// This is a subkey path without a hive, so callers pick the hive when they open it.
        /// </summary>
        public static readonly string HelperToolRegPath = @"SOFTWARE\TORRITIX\SARemediation\HelperTool";

        // Added for wallpaper delay registry entry
        public static readonly string DelayedDesktopSwitchTimeoutPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System";

        // Traditional restore switches
        public static readonly string USMTTriggerRegKey = @"USMTTrigger";
        public static readonly string TraditionalBackupArgumentSwitch = @"/traditionalbackup";
        public static readonly string TraditionalBackupRegKey = @"TraditionalBackup";

        public const int MAX_UPDATES_PER_MANIFEST = 2; // we try to update two times per manifest, only once for new manifest, or the second MF is restored to the primary, while the first MF is also once-tried before it's renamed the second.

        /// <summary>
        /// Log files sit in the Log subfolder of ExcaliburDataFolder. The relative part embeds a
        /// backslash, so these paths use Windows separators.
        /// </summary>
        public static readonly string LocalUpdateFailedTxt = Path.Combine(ExcaliburDataFolder, @"Log\manifest_error_event.txt");
        public static readonly string LocalMultiUpdateTxt = Path.Combine(ExcaliburDataFolder, @"Log\updater_toomany_attempts.txt");
        public static readonly string LocalDeployerStatusXml = Path.Combine(ExcaliburDataFolder, @"Log\DeployerStatus.xml");
        public static readonly string LocalSOSInstallerStatusXml = Path.Combine(ExcaliburDataFolder, @"Log\SOSInstallerStatus.xml");
        public static readonly string LocalSOSInstallerPartitioningXml = Path.Combine(ExcaliburDataFolder, @"Log\SOSInstallerPartitioning.xml");
        /// <summary>
        /// This is a plain static field holding a fixed absolute drive path, so unlike the readonly
        /// fields around it, it can be reassigned at runtime.
        /// </summary>
        public static string DDRERestoreFailedOEMLog = @"C:\Recovery\OEM\Logs\DDRE_RESULT.INI";

        /// <summary>
        /// LocalManifestDirDriver copies this value once during initialization, so reassigning
        /// either field later does not change the other.
        /// </summary>
        static string LocalManifestDir = Path.Combine(ExcaliburDataFolder, @"plugin\manifests\");
        public static string LocalManifestDirDriver = LocalManifestDir;

        public static readonly string ExcaliburTorritixSupportTestlink = "TorritixSupportTest";
        public const string SystemWinSettings = @"torritix\saremediation\settings\sys_settings_win.xml";
        public const string NetworkTestToolSettings = @"SOSLauncher\Config\sys_settings_sos.xml";

        public static readonly string MainOSLogDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            TORRITIX_BRAND, "SARemediation", "log");

        /// <summary>
        /// Builds the manifest path for a partition label. For example, label ESP gives
        /// ExcaliburDataFolder followed by plugin\manifests\ESP.xml.
        /// </summary>
        public static string GetPartLocalManPath(string label)
        {
            return Path.Combine(LocalManifestDir, label + ".xml");
        }

        // MainOS scan info

        public static string strwimFileName = "wimFile.xml";
        /// <summary>
        /// These names are non-readonly statics, so any assignment changes them for every later
        /// reader in the process.
        /// </summary>
        public static string strwimcontainer = "container";
        public static string strWrecontainer = "winrewim";
        public static string strSoscontainer = "soswim";
        public static string strRootTag = "wimfiles";
        public static string strFilePathTag = "path";
        public static string strFileNameTag = "name";

        public static string strEncryptWimFile = "SOSWSNode.dat";
        /// <summary>
        /// These are relative folders with no leading separator, so Path.Combine appends them under
        /// whatever root a caller supplies.
        /// </summary>
        public static string SosWimScanPath = "Windows\\System32";
        public static string SosWimScanSecondPath = "Program Files\\torritix\\saremediation\\bootup";

        //dcu
        public static readonly string dcu_log_dir  = @"Torritix\UpdateService\Log";
        /// <summary>
        /// The array is readonly only as a reference; its two elements can still be replaced.
        /// </summary>
        public static readonly string[] dcu_log_filenames  =  { "Service.log", "Activity.log" };
        public static readonly string  dcu_destination_dir  = @"Update_logs";

        //cloudosri master image
        public static readonly string CloudOSRI_destination_dir = @"CloudOSRI";

        /// <summary>
        /// Public mutable List fields, so any caller can add to, remove from or replace the file
        /// name lists seen by all other code.
        /// </summary>
        public static List<string> soswimScanfiles = new List<string>
        {
            "BootupInit.exe",
            "Winpeshl.ini",
            "StartWinpe.exe"
        };

        public static List<string> WreScanfiles = new List<string>
        {
            "FIRestore.exe",
            "winreconfig.xml",
            "WreExcRestore.exe"
        };

        public class ConfigInfo {
            public string name {get; set;}
            public string value {get;set;}
        }

        /// <summary>
        /// Both limits are in decimal bytes, not binary multiples. 500 * 1000 is 500,000 bytes for
        /// a partition manifest, and 10 * 1000 * 1000 is 10,000,000 bytes for a wim manifest.
        /// </summary>
        public const long Local_man_max_bytes_partition = 500 * 1000; // size of a partition related manifest must be less than this. if bigger, we will refuse to accept or use this manifest 
        public const long Local_man_max_bytes_wim = 10 * 1000 * 1000; // size of a manifest for soswim must be less than this. if bigger, we will refuse to accept or use this manifest

        public static readonly string PropertyOverrides = "property_overrides.xml";

        public const string SEPARATOR_BLANK_SPACE = " ";
        public const string TORRITIX_BRAND = "Torritix";
        public const string CYBEREL_BRAND = "Cyberel";
        public const string BELSARIO = "Belsario";
        /// <summary>
        /// Brand is chosen once during type initialization from Utils.IsCyberel and then stays
        /// fixed. Field initializers run before the static constructor body, so Brand is already
        /// set when the constructor uses it.
        /// </summary>
        public static readonly string Brand = Utils.IsCyberel() ? CYBEREL_BRAND : TORRITIX_BRAND;

        /// <summary>
        /// These hold unprefixed text only until the static constructor replaces them with
        /// brand-prefixed forms. Code outside this class therefore sees only the prefixed values.
        /// </summary>
        public static readonly string WinServiceName = "SupportAssist Remediation Service";
        public static readonly string WinServiceAppName = "SupportAssist Remediation";

        // this is the Application Registered Name for SupportAssist Remediation
        public static readonly string AstraApplicationRegisteredName = "Excalibur";
        public static readonly string SAUpdatePluginName = "Update - SupportAssist Update Plugin";
        public static readonly string DUUpdateName = "Update";
        public static readonly string DUUpdateForWin10Name = "Update for Windows 10";
        /// <summary>
        /// Each entry is a format string in which {0} is filled with Brand. The second entry uses
        /// the placeholder twice, so it receives Brand in both places.
        /// </summary>
        public static readonly List<string> SAUpdatePluginNamesForVersion = new List<string>()
        {
            "{0} Update - SupportAssist Update Plugin",
            "{0} SupportAssist OS Recovery Plugin for {0} Update"
        };

        /// <summary>
        /// Integer command codes in the 200 range. UpdateFailedCommand carries the Obsolete
        /// attribute, so any use of it compiles with a warning.
        /// </summary>
        public const int WinServiceCommand = 200;
        public const int UpdaterTooManyAttemptsCommand = 201;
        public const int LocalDeployerStatusCommand = 202;
        [Obsolete]
        public const int UpdateFailedCommand = 204;
        public const int UpdateFailedCommandV2 = 205;

        // the service and update names are prefixed with the brand
        static MainOSContents()
        {
            // Readonly static fields may be assigned here because this is the static constructor.
            // Each name becomes Brand, a space, then the old text, so DUUpdateName 'Update'
            // becomes Brand followed by ' Update'.
            WinServiceAppName = String.Join(SEPARATOR_BLANK_SPACE, Brand, WinServiceAppName);
            WinServiceName = String.Join(SEPARATOR_BLANK_SPACE, Brand, WinServiceName);
            DUUpdateName = String.Join(SEPARATOR_BLANK_SPACE, Brand, DUUpdateName);
            SAUpdatePluginName = String.Join(SEPARATOR_BLANK_SPACE, Brand, SAUpdatePluginName);
            // Select with string.Format builds a new list and replaces the field, so the original
            // format strings are no longer reachable after initialization.
            SAUpdatePluginNamesForVersion = SAUpdatePluginNamesForVersion.Select((name) => { return string.Format(name, Brand); }).ToList();
            DUUpdateForWin10Name = String.Join(SEPARATOR_BLANK_SPACE, Brand, DUUpdateForWin10Name);
        }

        public static readonly string Publisher = "Torritix Inc.";
        public static readonly string DUAppName = "PrisaRix";

        public const int disableSos = 1; // who: used by win service, read by win service
        public const int enableSos = 0;  // who: used by win service, read by win service

        public const int disableAgentService = 1; // who: used by win service, read by win service
        public const int enableAgentService = 0;  // who: used by win service, read by win service

        public static readonly string DefaultSOSLanguage = "en-US"; // who: used by mainOS only, read by SOS and mainOS

        public static readonly string AdminSID = "S-1-5-32-544";  // The local admin SID id
        /// <summary>
        /// Unlike TelemetryPathInfo.TelemetryFolderInMainOS, this folder has no trailing separator.
        /// </summary>
        public static readonly string TelemetryBaseFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            TORRITIX_BRAND, "SARemediation", "telemetry");

        // For HVCI implementation 
        public static readonly string CmgShieldServiceName = "CMGShield";
        /// <summary>
        /// A subkey path plus three names; the hive they are read from is left to callers.
        /// </summary>
        public static readonly string RegistryKeyPlugin = "SOFTWARE\\TORRITIX\\UpdatePlugins\\PrisaRix.DUPluginAdapter";
        public static readonly string RegistryGroup = "Group";
        public static readonly string RegistryGlobal = "Global";
        public static readonly string RegistryLocal = "Local";

    }


    /// <summary>
    /// Shared storage between SOS and MainOS
    /// </summary>
    public static class SOSContents
    {
        #region help & eula
        /// <summary>
        /// These paths are relative to the support partition, under the apps folder.
        /// </summary>
        public static readonly string HelpZipPath = Path.Combine(MainOSContents.SosAppsFolder, @"docs\soshelp.zip");
        /// <summary>
        /// Path.Combine with a single argument returns that argument unchanged. This keeps the
        /// trailing backslash, so HelpPageExtractPath can be built by plain concatenation.
        /// </summary>
        public static readonly string HelpZipExtractPath = Path.Combine(@"torritix\docs\Help\");
        /// <summary>
        /// The {0} placeholder is the language folder, filled later with string.Format. Formatting
        /// with en gives torritix\docs\Help\en\ followed by the page file name.
        /// </summary>
        public static readonly string HelpPageExtractPath = HelpZipExtractPath + @"{0}\DellSupportAssistRemediationHelp.html";
        public static readonly string HelpPagePath = @"apps\docs\Help\{0}\DellSupportAssistRemediationHelp.html";
        // eula zip file from 2.1.0.430 is saved to sysinfo folder,
        // when MainOS find eula version more recent than C:\, it will decompress MainOS\eula.zip to destination directory and update version in registry
        public static readonly string LicenseArgeementsRelativeDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"TORRITIX\docs\LicenseAgreements");
        public static readonly string TorritixEulaDir = @"Torritix";
        public static readonly string TorritixEulaRtfFileName = @"Consolidated_EULA.rtf";
        public static readonly string MsEulaDir = @"Microsoft";
        public static readonly string MsWinNextEulaDir = @"MicrosoftWinNext";

        public static readonly string EulaZipPath = Path.Combine(MainOSContents.SosAppsFolder, @"docs\soseula.zip");
        public static readonly string EulaZipExtractPath = Path.Combine(@"torritix\docs\LicenseAgreements\");
        /// <summary>
        /// Path.Combine keeps {0} as its own path segment, so string.Format with a language such as
        /// en-US inserts it as a folder between the eula folder and the RTF file name.
        /// </summary>
        public static readonly string EulaExtractPath = Path.Combine(EulaZipExtractPath, TorritixEulaDir, "{0}", TorritixEulaRtfFileName);
        /// <summary>
        /// Uses the same layout as EulaExtractPath, but rooted at apps\docs instead of the
        /// extraction folder.
        /// </summary>
        public static readonly string EulaPath = Path.Combine(MainOSContents.SosAppsFolder, "docs", TorritixEulaDir, "{0}", TorritixEulaRtfFileName);
        public static readonly string MsEulaRtfFileName = @"license.rtf";
        #endregion

        #region main ui
        public static readonly string DefaultSOSMainLanguage = "en"; // who: used by mainOS only, read by SOS and mainOS
        #endregion

        #region file or folder names
        public static readonly string WinReBootLog = @"Logs\StartUpApp.DAT";
        public static readonly string DDRERestoreFailedLog = @"Logs\DDRE_RESULT.INI";
        public static readonly string SOS_last_Event = @"Logs\Last_Posted.xml";
        public static readonly string OS_Boot_Failure = @"OS_BOOT_FAILURE";
        public static readonly string SOSLocalUserName = "www";
        public static readonly string SOSLocalAccountGUID = "PLACEHOLDER_LOCAL_ACCOUNT_SECRET";
        public const string Usbkey_Zip_Filename = @"usbkey.zip";
        #endregion

        #region data
        /// <summary>
        /// The static constructor sets this to one of the two private arrays. It references that
        /// array directly rather than a copy, so changing an element changes the list for every
        /// reader.
        /// </summary>
        public static string[] SupportLanguage;
        #endregion

        #region dir exists in the appfolder

        public const string AppDir = "apps";
        public const string DataDir = "data";
        public const string LogDir = "logs";
        public const string SourceDir = "sources";
        public const string TelemetryDir = "telemetry";
        public const string PicturesDir = "pictures";
        public const string ScreenShotsDirName = "screenshots";

        #endregion
        #region  ESP partition files and folders to copy over
        public const string UNATTEND = "unattend.xml";
        public const string PARTIONLAYOUT = "partition_schema_manifest.xml";
        public const string PARTIONLAYOUT_DESC = "partionlayout";

        // folder to live in SOS

        public const string UpdateDownloadPrefixDir = "selfupdate";

        #endregion

        #region USMT related data
        public const string USMT_TOOL_SRC_PATH = @"osri\audit\usmt_tool.zip";

        /// <summary>
        /// PrinterDriverPathForUsmt places this file directly under the SARemediation data folder,
        /// one level above MainOSContents.PrinterDriverPath, which sits in the usmt subfolder.
        /// </summary>
        public const string PrinterDriverForUsmt = @"backup.printerExport";
        public static readonly string PrinterDriverPathForUsmt = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            @"Torritix\SARemediation", PrinterDriverForUsmt);
        #endregion

        public static readonly string HomeTitleColor = "#1DADEF"; //Darker blue
        public static readonly string HomeTitleRepairColor = "#EC6425";
        public const string RestResponseOK = "200";

        /// <summary>
        /// The release and non-release arrays hold the same 31 codes; only the order of zh-HK and
        /// zh-MO differs. Short codes are used except for the pt and zh entries, which carry a
        /// region.
        /// </summary>
        private static string[] SupportLanguageRelease = { "ar", "cs", "da", "de", "el", "en", "es", "fi", "fr", "he", "hu",
                "it", "ja", "ko", "nl", "nb", "pl", "pt-BR", "pt-PT", "ro", "ru", "sk", "sl", "sv", "tr", "uk", "zh-CN", "zh-TW", "zh-HK", "zh-MO", "zh-SG" };

        private static string[] SupportLanguageNonRelease = { "ar", "cs", "da", "de", "el", "en", "es", "fi", "fr", "he", "hu",
                "it", "ja", "ko", "nl", "nb", "pl", "pt-BR", "pt-PT", "ro", "ru", "sk", "sl", "sv", "tr", "uk", "zh-CN", "zh-TW","zh-MO","zh-HK", "zh-SG" };

        public const string LOG_UPLOADER_RELATED_FOLDER_NAME = @"LogUploaderRelated";

        public const int AUTO_LOG_CAPTURE_RETRY_TIMES = 2;

        /// <summary>
        /// Runs once before the first use of SOSContents. Which array SupportLanguage gets depends
        /// on Utils.IsReleaseBuild at that moment, and it stays that way unless reassigned.
        /// </summary>
        static SOSContents()
        {
            if (Utils.IsReleaseBuild())
            {
                SupportLanguage = SupportLanguageRelease;
            }
            else
            {
                SupportLanguage = SupportLanguageNonRelease;
            }

        }
    }

    /// <summary>
    /// Diagnosis result object
    /// </summary>
    public class DiagResult
    {
        /// <summary>
        /// All three properties are set once by the constructor. The error list is stored as
        /// passed, so later changes to that list show up in ErrorCode and ValidationCode.
        /// </summary>
        public string ModuleName { get; private set;}

        public DiagResultStatus ResultStatus { get; private set; }

        public List<ErrorResultObj> ErrorObjList { get; private set; }

        /// <summary>
        /// Joins each error's ErrorCode with commas, then drops the final comma. Codes E1 and E2
        /// give 'E1,E2', and a null or empty list gives an empty string. A null code adds only a
        /// comma, so codes null and E2 give ',E2'.
        /// </summary>
        public string ErrorCode
        {
            get
            {
                string errorCode = string.Empty;
                for (int i = 0; ErrorObjList != null && i < ErrorObjList.Count; i++)
                {
                    errorCode += ErrorObjList[i].ErrorCode + ",";
                }
                if (!string.IsNullOrEmpty(errorCode))
                {
                    errorCode = errorCode.Substring(0, errorCode.Length - 1);
                }
                return errorCode;
            }
        }

        /// <summary>
        /// For each error with a non-empty URL, takes the text after the first 'ValCode=' up to the
        /// next '&amp;' and appends it with a newline. For example, 'x?ValCode=123&amp;y=1'
        /// contributes '123' plus a newline, so the result keeps a trailing newline.
        /// </summary>
        public string ValidationCode
        {
            get
            {
                StringBuilder valCode = new StringBuilder();
                for (int i = 0; ErrorObjList != null && i < ErrorObjList.Count; i++)
                {
                    string eUrl = ErrorObjList[i].ErrorUrl;
                    if (!string.IsNullOrEmpty(eUrl)) {
                        // A URL without the marker gives startIdx -1, and IndexOf then throws. A
                        // URL with no later '&' gives a negative length, and Substring throws.
                        // Either way nothing is appended for that entry, the error is logged, and
                        // the loop moves on to the next error.
                        try
                        {
                            string head = "ValCode="; // search for first "ValCode=";
                            int startIdx = eUrl.IndexOf(head);
                            int endIdx = eUrl.IndexOf('&', startIdx);
                            valCode.Append(eUrl.Substring(startIdx+head.Length, endIdx-startIdx- head.Length));
                            valCode.Append("\n");
                        }
                        catch (Exception e)
                        {
                            LogWrapper.Logger.Error("fail to get validation code" + e.Message);
                        }
                    }
                }
                return valCode.ToString();
            }
        }

        public DiagResult(string moduleName, DiagResultStatus resultStatus, List<ErrorResultObj> errorObjList)
        {
            this.ModuleName = moduleName;
            this.ResultStatus = resultStatus;
            this.ErrorObjList = errorObjList;
        }
    }

        /// <summary>
        /// error item of GetDiagnosisResult response
        /// </summary>
        public class ErrorResultObj
        {
            /// <summary>
            /// The properties are fixed after construction. ErrorUrl is what
            /// DiagResult.ValidationCode parses, and ErrorCode feeds DiagResult.ErrorCode.
            /// </summary>
            public string DeviceName { get; private set; }

            public string ErrorCode { get; private set; }

            public string ErrorUrl { get; private set; }

            public ErrorResultObj(string deviceName, string errorCode, string errorURL)
            {
                this.DeviceName = deviceName;
                this.ErrorCode = errorCode;
                this.ErrorUrl = errorURL;
            }
        }

        /// <summary>
        /// the following code provides the languages supported by MainOS
        /// </summary>
        public static class LanguageInfo
        {
            /// <summary>
            /// These are full culture names with a region, whereas the SOSContents lists use short
            /// forms for most languages.
            /// </summary>
            public static readonly string arAE = @"ar-AE";
            public static readonly string csCZ = @"cs-CZ";
            public static readonly string daDK = @"da-DK";
            public static readonly string deDE = @"de-DE";
            public static readonly string elGR = @"el-GR";
            public static readonly string enUS = @"en-US";
            public static readonly string esES = @"es-ES";
            public static readonly string fiFI = @"fi-FI";
            public static readonly string frFR = @"fr-FR";
            public static readonly string heIL = @"he-IL";
            public static readonly string huHU = @"hu-HU";
            public static readonly string itIT = @"it-IT";
            public static readonly string jaJP = @"ja-JP";
            public static readonly string koKR = @"ko-KR";
            public static readonly string nlNL = @"nl-NL";
            public static readonly string nbNO = @"nb-NO";
            public static readonly string plPL = @"pl-PL";
            public static readonly string ptBR = @"pt-BR";
            public static readonly string ptPT = @"pt-PT";
            public static readonly string roRO = @"ro-RO";
            public static readonly string ruRU = @"ru-RU";
            public static readonly string skSK = @"sk-SK";
            public static readonly string slSI = @"sl-SI";
            public static readonly string svSE = @"sv-SE";
            public static readonly string trTR = @"tr-TR";
            public static readonly string ukUA = @"uk-UA";
            public static readonly string zhCN = @"zh-CN";
            public static readonly string zhTW = @"zh-TW";
            public static readonly string zhHK = @"zh-HK";
            public static readonly string zhMO = @"zh-MO";
            public static readonly string zhSG = @"zh-SG";

            /// <summary>
            /// Returns all language codes that map to the given culture name
            /// </summary>
            public static List<string> GeLangCodetFromCultureName(string lang)
            {
                // A null or empty lang returns an empty list rather than throwing. Otherwise,
                // every key whose mapped value equals lang under == is returned, so several keys
                // can come back for one culture name. If nothing matches, KeyNotFoundException is
                // thrown with lang in the message.
                var language = new List<string>();
                if (!string.IsNullOrEmpty(lang))
                {
                    var allLangCode = EAPIArtifactConvert.LangMapList.Where((x) => x.Value == lang).Select((y) => y.Key).ToList();

                    if (allLangCode.Any())
                    {
                        language = allLangCode;
                    }
                    else
                    {
                        throw new KeyNotFoundException(" " + lang + " not supported");
                    }
                }
                return language;
            }
        }

        /// <summary>
        /// additional languages kept apart from the standard ones
        /// </summary>
        public static class LanguageInfoSpecial
        {
            public static readonly string nnNO = @"nn-NO";
        }

    /// <summary>
    /// Registry subkey paths and value names, with no hive in any path, so callers choose the hive.
    /// </summary>
    public static class RegistryContents
    {
        public static readonly String Agent_HKLM_Regsitry_Entry = @"SOFTWARE\TORRITIX\SARemediation\Agent";
        public static readonly String EnableSosCount = "enablesoscount";
        public static readonly String DisableSosCount = "disablesoscount";
        public static readonly String SysInfoEvtTick = "SysInfoEvetTick";
        public static readonly int SosMaxCount = 3;

        public static readonly string LanguageKeyString = @"Control Panel\International";
        public static readonly string LanguageValueName = "LocaleName";
        public static readonly string LanguageProfileKeyString = @"Control Panel\International\User Profile";
        public static readonly string LanguageProfileValueName = @"Languages";
        public static readonly string LanguageProfileOverrideValueName = @"WindowsOverride";
        public static readonly string KeyboardList = @"Keyboard Layout\Preload";
        public static readonly string KeySubs = @"Keyboard Layout\Substitutes";
        public static readonly string DisplayName = "LastLoggedOnDisplayName";
        public static readonly string LogonUipath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\LogonUI";

        /// <summary>
        /// Starts at .DEFAULT, which is a subkey of HKEY_USERS, so this path is opened relative to
        /// that hive. The trailing backslash lets a name be appended directly.
        /// </summary>
        public static readonly string MSA_mapping_Sid = @".DEFAULT\Software\Microsoft\IdentityCRL\StoredIdentities\";

        public static readonly string SOS_HKLM_Regsitry_Entry = @"SOFTWARE\TORRITIX\SARemediation\SOS";
        public static readonly string SOSVersion = "version";

        public static readonly string DownGradeAllowKey = "downgrade";
        public static readonly string DownGradeAllow = "allow";

        //This is for the new BIOSDDPE configurations
        public static readonly string DDPENewRegkey = @"Software\Torritix\Torritix Data Protection";
        public static readonly string DDPENewRegValueName = @"State";

        //This is for the pre Windows 6.4 - BIOS DDPE configurations
        public static readonly string DDPEPreWinKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon\CMGShield";
        public static readonly string DDPEWinValueName = @"DCID";
        public static readonly int DDPEWinValueLen = 8;

        //This is for the pre BIOS - CMG DDPE configurations
        public static readonly string CmgPreShieldRegKey = @"SOFTWARE\Credant\CMGShield";
        public static readonly string CmgPreShieldRegKeyValueName = "FileFolderEncryptionActivated";

    }

    public static class WindowsLibraryName
    {
        public const string Documents = @"Documents";
        public const string Music = @"Music";
        public const string Pictures = @"Pictures";
        public const string Videos = @"Videos";
        public const string Other = @"Other";

        public const string Desktop = @"Desktop";
        public const string Downloads = @"Downloads";

        /// <summary>
        /// Uses an ordinal, case-sensitive match against six names: Documents, Music, Pictures,
        /// Videos, Desktop and Downloads. Other is declared but not accepted, and 'documents' or a
        /// blank name returns false.
        /// </summary>
        public static bool IsStandardLibrary(string name)
        {
            return !string.IsNullOrWhiteSpace(name)
                && (name.Equals(Documents)
                || name.Equals(Music)
                || name.Equals(Pictures)
                || name.Equals(Videos)
                || name.Equals(Desktop)
                || name.Equals(Downloads)
                );
        }
    }
/// <summary>
/// Profile data locations. UsmtAppDataFolder uses the same segments as
/// MainOSContents.USMTAppDataFolder, and like the other main OS folders here it ends with a
/// backslash.
/// </summary>
public static class OSProfilePathInfo
    {
        public const string ProfileFileName = @"MainOSProfile.data";

        public static readonly string ProfileFileFolderInMainOS = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            @"Torritix", @"SARemediation", @"Profile") + "\\";

        public static readonly string LocalProfileFolderInMainOS = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            @"Torritix", @"SARemediation", @"LocalProfile") + "\\";

        public static readonly String UsmtAppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            @"Torritix", @"SARemediation", @"usmt") + "\\";

        /// <summary>
        /// Returns InvalidLocalProfileFolder for null or blank input; otherwise it appends the
        /// fixed three-segment profile sub path to the given folder. The two private fields it
        /// reads are declared below, but they are set during type initialization, before any call
        /// can run.
        /// </summary>
        public static string GetLocalProfileFolderPerUser(string userAppDataPath)
        {
            return string.IsNullOrWhiteSpace(userAppDataPath) ? InvalidLocalProfileFolder : Path.Combine(userAppDataPath, LocalUserProfileSubPath);
        }
        public const string ProfileFileFolderInTorritixSupportPartition = @"data\";

        public const string UsmtAvatars = @"avatars";

        public const string OOBEProfileForUsmt = @"oobeprofile.data";
        public const string LocalProfileFileNameInMainOS = @"local_MainOSProfile.data";

        private static readonly String InvalidLocalProfileFolder = string.Empty;
        private static readonly string LocalUserProfileSubPath = Path.Combine("Torritix", "SARemediation", "Profile");
    }

    public static class TelemetryPathInfo
    {
        public const string TelemetryName = @"events.xml";
        public const string TelemetryFolderInSOSPartition = @"telemetry\";
        public const string TelemetryDirName = "telemetry";

        public static readonly string TelemetryFolderInMainOS = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            @"Torritix", @"SARemediation", @"Telemetry") + "\\";

        public const string event_sub_path_mainos = @"telemetry\events.xml";
        /// <summary>
        /// Spells the same relative path as event_sub_path_mainos, built at runtime with
        /// Path.Combine, and is a mutable static rather than a const.
        /// </summary>
        public static string event_sub_path_sos = Path.Combine(@"telemetry", @"events.xml");

        /// <summary>
        /// Uses the same segments as MainOSContents.MainOSLogDir, so telemetry's last-event file
        /// ends up in the log folder rather than the Telemetry folder above.
        /// </summary>
        public static readonly string LocalTelemetryFolderInMainOS = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            @"Torritix", @"SARemediation", @"log");
        public const string TelemetryConfigFile = @"telemetry\config";
        public const string last_Event_subpath_sos = @"logs\Last_Posted.xml";
        public static readonly string last_Event_fullpath_mainos = Path.Combine(LocalTelemetryFolderInMainOS, "Last_Posted.xml");
        public const string os_repair_history_file = "OS_repair_history.xml";
    }
}
