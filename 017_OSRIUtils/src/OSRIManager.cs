/*
 * Defines the shared names, relative paths and command-line templates used to install OSRI apps
 * and locate unattend settings. ExcaliburAppType supplies the lookup keys for
 * ExcludedExcaliburAppDict, which maps each key to an installer file name and the directory
 * holding it. APPS_INSTALLER_Description_Dicts maps installer base names to display descriptions,
 * two of which come from DorviNor.MainOSContents. All lookups in both dictionaries ignore case.
 */
using System;
using System.Collections.Generic;

namespace OSRIUtils
{
    /// <summary>
    /// Lowercase key strings; because both dictionaries use StringComparer.OrdinalIgnoreCase,
    /// callers may pass any casing and still hit the same entry.
    /// </summary>
    public struct ExcaliburAppType
    {
        public static readonly string Agent = "agent";
        public static readonly string Plugin = "plugin";
        public static readonly string Helper = "helper";
        public static readonly string WinreUtility = "winre";
    }

    public struct AuditInstallerConsts
    {
        /// <summary>
        /// Pairs an installer file name with the directory it lives in, as used by
        /// ExcludedExcaliburAppDict.
        /// </summary>
        public struct AppInfo
        {
            public string Name;
            public string RelativePath;
            public AppInfo(string name, string relativePath)
            {
                Name = name;
                RelativePath = relativePath;
            }
        }

        /// <summary>
        /// These directory constants carry no drive letter or leading separator, so they only
        /// become usable once combined with a root or drive path.
        /// </summary>
        public const string INSTALLER_DIR = @"torritix\apps";
        public const string AUDIT_DIR = @"torritix\audit";
        public const string AUDIT_OEM_DIR = @"torritix\audit\OEM";
        public const string DRIVERS_DIR = @"torritix\drivers";
        public const string USMTTOOL_DIR = @"torritix\usmt_tool";
        public const string INSTALLER_DOWNLOAD_DIR = @"osri\manifest";
        public const string AUDIT_INSTALLER_PATH = @"osri\AuditInstaller.zip";
        public const string INSTALLATION_LOG_PATH = @"torritix\apps\logs";
        public const string MSIEXEC_NAME = "msiexec.exe";
        /// <summary>
        /// Format template where {0} is the package path and {1} the log file; msiexec /i installs
        /// the package, /QN runs with no UI and /Le writes only errors to the log.
        /// </summary>
        public const string MSIEXEC_PARAMETERS = "/i {0} /QN /Le {1}";
        /// <summary>
        /// Same layout as MSIEXEC_PARAMETERS, but /p applies a patch package instead of installing
        /// one.
        /// </summary>
        public const string MSPEXEC_PARAMETERS = "/p {0} /QN /Le {1}";
        public const string EXE_PARAMETERS = @"/quiet /s /norestart";
        public const string AUDIT_INSTALLER_PROCESS_NAME = "AuditInstaller.exe";
        public const string UNATTEND_XML_PATH = @"Windows\panther\Unattend.xml";
        /// <summary>
        /// XPath that selects the RunSynchronous element of the Deployment component inside the
        /// auditUser pass of the unattend file.
        /// </summary>
        public const string RUN_SYNCHRONOUS_XPATH = @"//settings[@pass='auditUser']/component[@name='Microsoft-Windows-Deployment']/RunSynchronous";
        public const string RUN_OOBE_SETTING_INTERNATIONAL_CORE_XPATH = @"//settings[@pass='oobeSystem']/component[@name='Microsoft-Windows-International-Core']";
        public const string FIRST_APP_DIR = @"Windows\panther\audit_control";
        public const string FIRST_APP_NAME = "LaunchAudit.exe";
        public const string FIRST_INNER_APP_NAME = @"CustomAudit.exe";
        public const string AFTERIMAGE_APP_NAME = @"AfterImage.exe";
        /// <summary>
        /// Starts with a space, so appending it straight to an executable path still yields
        /// separate arguments.
        /// </summary>
        public const string EXE_INSTALLER_PARAM = @" /quiet /s /norestart /install";
        public static readonly string MAIN_OS_AGENT_INSTALLER_NAME = @"TorritixSupportAssistRemediationServiceInstaller";
        public static readonly string MAIN_OS_PLUGIN_INSTALLER_NAME = @"PrisaRixSupportAssistPlugin";
        public static readonly string HELPER_INSTALLER_NAME = @"HelperTool";

        /// <summary>
        /// The LNAME values are full file names with extensions, while the NAME values above omit
        /// the extension and serve as keys in the description dictionary.
        /// </summary>
        public static readonly string MAIN_OS_AGENT_INSTALLER_LNAME = @"TorritixSupportAssistRemediationServiceInstaller.exe";
        public static readonly string MAIN_OS_PLUGIN_INSTALLER_LNAME = @"PrisaRixSupportAssistPlugin.exe";
        public static readonly string HELPER_INSTALLER_LNAME = @"HelperTool.msi";
        public static readonly string WINRE_UTILITY_LNAME = @"winre_util.zip";

        public static readonly string MAINOS_APPS_INSTALLER_DIR = @"apps\bin\osri\mainos";
        public static readonly string HELPER_INSTALLER_DIR = @"apps\bin\osri";
        public static readonly string WINRE_UTILITY_DIR = @"apps\bin\osri\winre";
        /// <summary>
        /// Maps each ExcaliburAppType key to its installer file and folder; the Agent and Plugin
        /// entries share the mainos folder, Helper sits one level up and WinreUtility in its own
        /// folder.
        /// </summary>
        public static Dictionary<string, AppInfo> ExcludedExcaliburAppDict = new Dictionary<string, AppInfo>(StringComparer.OrdinalIgnoreCase) {
                { ExcaliburAppType.Agent,  new AppInfo(MAIN_OS_AGENT_INSTALLER_LNAME, MAINOS_APPS_INSTALLER_DIR)},
                { ExcaliburAppType.Plugin, new AppInfo(MAIN_OS_PLUGIN_INSTALLER_LNAME, MAINOS_APPS_INSTALLER_DIR)},
                { ExcaliburAppType.Helper, new AppInfo(HELPER_INSTALLER_LNAME, HELPER_INSTALLER_DIR)},
                { ExcaliburAppType.WinreUtility, new AppInfo(WINRE_UTILITY_LNAME, WINRE_UTILITY_DIR)},
        };

        // The app name and its description
        public static Dictionary<string, string> APPS_INSTALLER_Description_Dicts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
            {"AfterImage", "Torritix Image Customization" },
            { MAIN_OS_AGENT_INSTALLER_NAME, DorviNor.MainOSContents.WinServiceAppName},
            { MAIN_OS_PLUGIN_INSTALLER_NAME, DorviNor.MainOSContents.SAUpdatePluginName },
            { HELPER_INSTALLER_NAME, "SupportAssist Recovery Assistant" }
        };
        public const string INSTALLER_APPS_PATH_UDISK = @"osri\apps";
        public const string INSTALLER_DRIVER_PATH_UDISK = @"osri\drivers";
        public const string DUP_INSTALLER_DIR = @"torritix\apps\dup";
        public const string SA_INSTALLER_DIR = @"torritix\apps\sa";
        public const string APPX_INSTALLER_DIR = @"torritix\apps\appx";
        /// <summary>
        /// Begins with a space for the same reason as EXE_INSTALLER_PARAM, so it can be appended
        /// directly to a path.
        /// </summary>
        public const string DUP_EXE_INSTALLER_PARAM = @" /factoryinstall /s";
        public const string PSTOOLS_DIR = "PSTools";
        public const string PSEXEC_PROCESS_NAME = "PsExec64.exe";

        public const int MAX_APP_TITLE_LENGTH = 75;
        public const string ELLIPSIS = "...";
    }
}
