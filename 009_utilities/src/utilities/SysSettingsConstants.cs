/*
 * Defines the names of configuration keys as string constants, along with a few value tokens, one
 * separator array and one integer. Most keys are dotted lowercase paths, and many end in
 * ".disabled" or ".enabled", so the name tells a caller which boolean polarity the stored value
 * has. Members are a mix of const and static readonly, and none of them depends on another.
 * Nothing in the class reads, parses or checks a setting; it only supplies the names and tokens
 * other code uses.
 */
namespace utilities
{
    /// <summary>
    /// Every member is const or static readonly, so callers reach them through the class name and
    /// never need an instance.
    /// </summary>
    public class SysSettingsConstants
    {
        /// <summary>
        /// A static readonly field is read at runtime, so unlike the const members it cannot appear
        /// in a switch case label or an attribute argument.
        /// </summary>
        public static readonly string WIFI_INFO_CAPTURE_DISABLED_TAG = "network.captureapinfo.disabled";
        public const string CLOUDSOSURL_TAG = "cloudsos.url";
        public const string WIMHEALTHCHECK_INTERVAL_TAG = "wimhealthcheck.interval";
        public const string UPDATESILENTMODE_TAG = "updater.hidden";

        /// <summary>
        /// This key ends in ".enabled", while HARDWAREDIAGS_STAT_TAG below is a separate key ending
        /// in ".disabled"; the same split exists between RepairWindowHealthStat_Tag and
        /// OSREPAIR_WINDOWHEALTH_STAT_TAG, so the value's meaning flips depending on which constant
        /// a caller picks.
        /// </summary>
        public const string HardwareDiagsStat_Tag = "feature.hardwarediags.enabled";
        public const string RepairWindowHealthStat_Tag = "feature.repair.windowhealth.enabled";

        public const string SOSDisableTag = "sos.disabled";
        public const string TelemetryDisableTag = "telemetry.disabled";
        public const string BiosConnectDisableTag = "biosconnect.disabled";
        public const string AgentServiceDisableTag = "agentservice.disabled";

        public const string HostSilentUpdateName = "plugin.host.issilent";
        public const string AGENT_MAX_HEAP_SIZE = "agent.maxheapsize";

        public const string TELEMETRY_RESEND_ENABLED_TAG = "telemetry.resend.enabled";
        public const string TELEMETRY_RESEND_DATE_TAG = "telemetry.resend.date";
        /// <summary>
        /// In a .NET custom format string, '/' stands for the current culture's date separator, not
        /// a literal slash, so formatting and parsing with this pattern only round-trip reliably
        /// when the same culture, such as the invariant culture, is used on both sides.
        /// </summary>
        public const string TELEMETRY_RESEND_DATE_FORMAT = "yyyy/MM/dd";
        public const string LOG_UPLOAD_CONTROL = "log.upload.control";
        public static readonly string FEATURE_OSRI_APPS_EXCLUEDED = "feature.osri.apps.exclude";
        /// <summary>
        /// Splitting a value on these characters breaks it at commas and whitespace, including line
        /// breaks. For example, "app1, app2" yields "app1", "" and "app2", because the comma and
        /// the space each split. The empty entry only goes away if
        /// StringSplitOptions.RemoveEmptyEntries is passed.
        /// </summary>
        public static readonly char[] FEATURE_OSRI_APPS_EXCLUEDED_VARIABLE_SEPARATORs = new char[] { ',', ' ', '\r', '\n', '\t' };

        //New KeyName for telemetry DTMlite staging URL
        public const string TELEMETRY_DTMLITE_STAGING_DMF_URL = "telemetry.dtmlite.staging.dmf.url";
        public const string TELEMETRY_DTMLITE_STAGING_ASTRA_URL = "telemetry.dtmlite.staging.astra.url";

        //cli tag
        //HardwareDisgnostics
        public const string HARDWAREDIAGS_STAT_TAG = "feature.hardwarediags.disabled";
        //OSRepair
        public const string OSREPAIR_STAT_TAG = "feature.osrepair.disabled";
        //Backup
        public const string BACKUP_STAT_TAG = "feature.backup.disabled";
        //Instance Restore
        public const string IMAGERESTORE_STAT_TAG = "feature.imagerestore.disabled";
        //CloudOSRI
        public const string CLOUDOSRI_STAT_TAG = "feature.cloudosri.disabled";

        //Telemetry
        public const string TELEMETRY_STAT_TAG = "feature.telemetry.disabled";
        //Telemetry BIOSIQ
        public const string TELEMETRY_BIOSIQ_STAT_TAG = "telemetry.biosiq.disabled";

        //HardwareDiags.Battery
        public const string HARDWAREDIAGS_BATTERY_STAT_TAG = "feature.hardwarediags.battery.disabled";
        //HardwareDiags.Cable
        public const string HARDWAREDIAGS_CABLE_STAT_TAG = "feature.hardwarediags.cable.disabled";
        //HardwareDiags.Fan
        public const string HARDWAREDIAGS_FAN_STAT_TAG = "feature.hardwarediags.fan.disabled";
        //HardwareDiags.HardDisk
        public const string HARDWAREDIAGS_HARDDISK_STAT_TAG = "feature.hardwarediags.harddisk.disabled";
        //HardwareDiags.Memory
        public const string HARDWAREDIAGS_MEMORY_STAT_TAG = "feature.hardwarediags.memory.disabled";
        //OSRepair.PartitionTable
        public const string OSREPAIR_PARTITIONTABLE_STAT_TAG = "feature.repair.partiontable.disabled";
        //OSRepair.OSBootFiles
        public const string OSREPAIR_BOOTFILES_STAT_TAG = "feature.repair.bootfiles.disabled";
        //OSRepair.WindowsHealthCheck
        public const string OSREPAIR_WINDOWHEALTH_STAT_TAG = "feature.repair.windowhealth.disabled";
        //Backup.USB
        public const string BACKUSB_STAT_TAG = "feature.backup.usbmedia.disabled";
        //Backup.SD
        public const string BACKUPSD_STAT_TAG = "feature.backup.sdmedia.disabled";
        //WATCHDOG
        public const string KEY_SOS_WATCHDOG_DISABLED = "sos.watchdog.disabled";
        /// <summary>
        /// The launcher keys come in path/args pairs, custom and home, and each pair is meant to be
        /// read together.
        /// </summary>
        public const string KEY_SOS_CUSTOM_LAUNCHER_PATH = "sos.custom.launcher.path";
        public const string KEY_SOS_CUSTOM_LAUNCHER_ARGS = "sos.custom.launcher.args";
        public const string KEY_SOS_HOME_LAUNCHER_PATH = "sos.home.launcher.path";
        public const string KEY_SOS_HOME_LAUNCHER_ARGS = "sos.home.launcher.args";
        public const string SOS_LOGIN_ENABLED = "sos.login.enabled";
        public const string SOS_MIN_VERSION = "sos.minversion";
        public const string SOS_VERSION = "sos.version";

        public const string SOS_OS_VERSION = "osri.os.win10.version"; //SOSRescue,	CloudOSRI, OSRI and Recovery Media

        /// <summary>
        /// These bracketed strings are tokens rather than key names; they contain no dots, so they
        /// cannot collide with any key defined here.
        /// </summary>
        public const string CUSTOM_LAUNCHER_PATTERN_MAINOS = "[mainos]";
        public const string CUSTOM_LAUNCHER_PATTERN_DSP = "[dsp]";
        public const string CUSTOM_LAUNCHER_PATTERN_ESP = "[esp]";
        public const string CUSTOM_LAUNCHER_PATTERN_EXTERNAL = "[external]";

        public const string OSRI_SOURCE_TYPE = "feature.osri.contentsource.type";
        public const string OSRI_SOURCE_ROOT = "feature.osri.contentsource.root";
        public const string OSRI_STAGING_VER = "feature.osri.staging.ver";
        //cosri excluded locales
        public const string COSRI_EXCLUDE_LANG = "cosri.locales.excluded";
        public const string SOS_STARTUP_NOTICE = "feature.startup.notification.enabled";

        //Auto start app feature
        public const string AUTOSTARTAPP_ENABLED = "sos.launcher.autostartapp.enabled";
        public const string AUTOSTARTAPP_NAME = "sos.launcher.autostartapp.name";
        public const string AUTOSTARTAPP_ARGS = "sos.launcher.autostartapp.args";
        /// <summary>
        /// These short lowercase words sit with the autostart keys but are plain tokens, not keys,
        /// so comparing them against a key name never matches.
        /// </summary>
        public const string AUTOSTARTAPP_HWDIAGS = "hwdiags";
        public const string AUTOSTARTAPP_REPAIR = "repair";
        public const string AUTOSTARTAPP_BACKUP = "backup";
        public const string AUTOSTARTAPP_NETWORKSETUP = "networksetup";
        public const string AUTOSTARTAPP_ARGS_WIRED = "wired";
        public const string AUTOSTARTAPP_FIR = "fir";
        public const string AUTOSTARTAPP_CIR = "cir";
        //OSRI  self-update features
        public const string DISABLE_SELFUPDATE_BIOS_CONNECT = "disable_selfupdate_bios_connect";
        /// <summary>
        /// These three names use underscores, whereas the self-update keys further down use dots. A
        /// name like "disable_selfupdate_usb" therefore does not match
        /// "disable.selfupdate.usb.drivers", and each spelling must be used exactly as written.
        /// </summary>
        public const string DISABLE_SELFUPDATE_ON_THE_BOX = "disable_seflupdate_on_the_box";
        public const string DISABLE_SELFUPDATE_USB = "disable_selfupdate_usb";

        //OS BootMode check feature
        public const string OSRI_BOOTMODECTL_DISABLED = "feature.osri.bootmodectl.disabled";
        public const string DISABLE_SELFUPDATE_LOCAL = "disable.seflupdate.local";
        public const string DISABLE_SELFUPDATE_EXTERNAL = "disable.selfupdate.external";
        public const string DISABLE_SELFUPDATE_USB_KEY = "disable.selfupdate.usb.drivers";

        //Recovery progress notification
        public const string RECOVERY_PROGRESS_GUIDE_SEAMLESS_EXPERIENCE_ENABLED = "feature.seamless.diagpopup.enabled";

        //USMT feature
        public const string USMT_FEATURE_DISABLED = "feature.usmt.disabled";
        public const string USMT_FEATURE_WIM_MINVERSION = "feature.usmt.wim.minversion";

        //Prerequisites for setup.exe
        public const string PLUGIN_FEATURE_PRESETUP_DISABLED = "feature.plugin.presetup.disable";
        public const string PLUGIN_FEATURE_BASESOSUPDATE_DISABLED = "feature.plugin.basesosupdate.disable";
        public const string PLUGIN_FEATURE_SPCHECKS_ENABLED = "feature.plugin.enabledspchecks";
        public const string PLUGIN_FEATURE_DSPSIZE_MIN_MB = "feature.plugin.dspsizembmin";
        /// <summary>
        /// This is the only integer member; it is a numeric value and not a key name, even though
        /// it sits next to the dspsizembmin key.
        /// </summary>
        public const int MINIMUM_DSPSIZE_MB = 1174;

        //OOBE STATE
        public const string OOBE_HideEULAPage = "oobe.HideEULAPage";
        /// <summary>
        /// The part after "oobe." is mixed case, unlike almost every other key, so any
        /// case-sensitive lookup must use this exact casing.
        /// </summary>
        public const string OOBE_HideLocalAccountScreen = "oobe.HideLocalAccountScreen";
        public const string OOBE_HideOEMRegistrationScreen = "oobe.HideOEMRegistrationScreen";
        public const string OOBE_HideOnlineAccountScreens = "oobe.HideOnlineAccountScreens";
        public const string OOBE_HideWirelessSetupInOOBE = "oobe.HideWirelessSetupInOOBE";
        public const string OOBE_ProtectYourPC = "oobe.ProtectYourPC";

        /// <summary>
        /// These switches are static readonly like the WiFi key at the top, so they are read at
        /// runtime and cannot be used where a compile-time constant is required.
        /// </summary>
        public static readonly string KEY_INSTANT_RESTORE_FEATURE_SWITCH = "feature.instantrestore.disabled";
        public static readonly string KEY_SECURE_RESET_SWITCH = "feature.securereset.enabled";
        public static readonly string KEY_SOS_INSTALLER_SWITCH = "feature.sosinstallerservice.enable";

        public const string KEY_SOS_DRIVERS_FORCELOADING = "sos.drivers.forceloading";
        public static readonly string KEY_PRIVACY_SWITCH = "feature.privacy.disabled";

        //Add a seperate exclude Drivers Self-update option 
        public const string DISABLE_SELFUPDATE_DRIVER_24HOURS_CHECKING = "disable.seflupdate.driver.24hours.checking";

        //3 configure items for OSRI ToolKit
        public const string OSRI_TOOL_MIN_VERSION_NAME = "osritool.minversion";
        /// <summary>
        /// This has the same string value as COSRI_EXCLUDE_LANG, so both constants name one and the
        /// same key; a value written through either is found through the other.
        /// </summary>
        public const string OSRI_TOOL_COSRI_LOCALES_EXCLUDE_NAME = "cosri.locales.excluded";
        public const string OSRI_TOOL_SOS_Drivers_EXCLUDE_NAME = "sos.drivers.exclude";

        public static readonly string SECURE_ERASE_RAID_FILTER = "secure.erase.raid.filter";
        public static readonly string KEY_DISK_CLONING_SWITCH = "feature.diskcloning.enable";
    }
}
