using System;
using System.IO;
using Microsoft.Win32;

namespace utilities
{
    /// <summary>
    /// Helpers of the support-partition updater.
    /// </summary>
    public static class UpdaterUtils
    {
        internal const string PluginKey = @"SOFTWARE\TORRITIX\SARemediation\Plugin";
        private const string PluginDebugKey = PluginKey + @"\Debug";
        private const string PostInstallerKey = PluginKey + @"\PostInstaller";
        private const string BackendReleasePathValue = "BackendReleasePath";

        /// <summary>The backend's host, the base of the driver-set and base-SOS manifests' URLs.</summary>
        public static string BackendDomainURL => "https://updater.example";

        /// <summary>"release", or the debug switch BackendSelector ("staging", "devlocal") in other builds.</summary>
        public static string getBackendType()
        {
            return ExcalDebugSwitcher.getKeyAsString(PluginDebugKey, "BackendSelector", "release");
        }

        /// <summary>The staging switch: the in-app staging flag of the debug switcher.</summary>
        public static bool IsStageEnabled()
        {
            return ExcalDebugSwitcher.IsInAppStageType();
        }

        /// <summary>
        /// The backend base URL: the debug BackendBaseURL for a devlocal backend, else the release path saved by
        /// SetBackendReleasePath, else defaultURL.
        /// </summary>
        public static string BackendURLInRegistry(string defaultURL)
        {
            if (getBackendType() == "devlocal")
                return ExcalDebugSwitcher.getKeyAsString(PluginDebugKey, "BackendBaseURL", defaultURL);
            object value;
            if (Utils.GetLocalMachineRegistryString(PluginKey, BackendReleasePathValue, out value, RegistryView.Registry64) &&
                !string.IsNullOrEmpty(value as string))
                return (string)value;
            return defaultURL;
        }

        /// <summary>Saves the release path's URL (isSet) or removes it.</summary>
        public static void SetBackendReleasePath(bool isSet, string url = null)
        {
            if (isSet)
            {
                Utils.SetLocalMachineRegistryKey(PluginKey, BackendReleasePathValue, url ?? string.Empty, RegistryValueKind.String, RegistryView.Registry64);
                return;
            }
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey key = baseKey.OpenSubKey(PluginKey, true))
                    key?.DeleteValue(BackendReleasePathValue, false);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("SetBackendReleasePath(false) failed: " + ex.Message);
            }
        }

        /// <summary>How many times the post-install tool with this signature (its MD5) has run.</summary>
        public static uint GetPostInstallerRunCount(string signature)
        {
            object value;
            if (Utils.GetLocalMachineRegistryString(PostInstallerKey, signature, out value, RegistryView.Registry64) && value is int)
                return (uint)(int)value;
            return 0;
        }

        public static void SetPostInstallerRunCount(string signature, uint count)
        {
            Utils.SetLocalMachineRegistryKey(PostInstallerKey, signature, (int)count, RegistryValueKind.DWord, RegistryView.Registry64);
        }

        /// <summary>
        /// The version of the base Service OS installed on this machine, as the installer records it under
        /// HKLM\SOFTWARE\TORRITIX\SARemediation\SOS (value "version", 32-bit view); null when none is recorded.
        /// </summary>
        public static Version GetLocalBaseSOSWimVersion()
        {
            object value;
            Version version;
            Utils.GetLocalMachineRegistryString(DorviNor.RegistryContents.SOS_HKLM_Regsitry_Entry, DorviNor.RegistryContents.SOSVersion, out value, RegistryView.Registry32);
            return Version.TryParse(value as string, out version) ? version : null;
        }

        /// <summary>Debug builds: the debug value AttachToDebugger makes the plug-in wait for a debugger.</summary>
        public static bool ShouldPluginAttachToDebugger() => ExcalDebugSwitcher.getKeyAsBoolean(PluginDebugKey, "AttachToDebugger", false);

        /// <summary>Debug builds: AllowDowngradeSOS lets an older Service OS replace the installed one.</summary>
        public static bool AllowDowngradeSOS() => ExcalDebugSwitcher.getKeyAsBoolean(PluginDebugKey, "AllowDowngradeSOS", false);

        /// <summary>Debug builds: AllowUnlimitedUpdates lifts the limit of attempts per manifest.</summary>
        public static bool ShouldAllowUnlimitedUpdates() => ExcalDebugSwitcher.getKeyAsBoolean(PluginDebugKey, "AllowUnlimitedUpdates", false);

        /// <summary>Debug builds: DisableBaseSOSUpdate stops the base sos.wim updates (no driver and base-SOS manifests).</summary>
        public static bool ShouldDisableBaseSOSUpdate() => ExcalDebugSwitcher.getKeyAsBoolean(PluginDebugKey, "DisableBaseSOSUpdate", false);

        /// <summary>Debug builds: RunDeployerInUIMode starts the deployer as the plug-in's own child process.</summary>
        public static bool DoRunDeployerInUIMode(bool defaultValue) => ExcalDebugSwitcher.getKeyAsBoolean(PluginDebugKey, "RunDeployerInUIMode", defaultValue);

        /// <summary>Debug builds: PreserveDownloadFolder keeps (renames) the download folder after a successful update.</summary>
        public static bool ShouldPreserveDownloadFolder(bool defaultValue) => ExcalDebugSwitcher.getKeyAsBoolean(PluginDebugKey, "PreserveDownloadFolder", defaultValue);

        /// <summary>The system setting updater.hidden: updates install without windows.</summary>
        public static bool ShouldInstallSilently() => SysWinSettingsParser.GetInstace().GetBoolValue(SysSettingsConstants.UPDATESILENTMODE_TAG, false);

        /// <summary>The platform id of the backend's file names: the debug value PlatformID overrides the machine's.</summary>
        public static string getPlatformID(string platformID) => ExcalDebugSwitcher.getKeyAsString(PluginDebugKey, "PlatformID", platformID);

        /// <summary>The backend credentials (values BackendUserName and BackendPassword, base64 of CommonCipher) of the plug-in's key.</summary>
        public static bool getBackendCredentials(out string userName, out string password)
        {
            object user, pass;
            bool found = Utils.GetLocalMachineRegistryString(PluginKey, "BackendUserName", out user, RegistryView.Registry64) &
                Utils.GetLocalMachineRegistryString(PluginKey, "BackendPassword", out pass, RegistryView.Registry64);
            userName = user as string;
            password = pass as string;
            return found && !string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password);
        }

        /// <summary>Marks (true) or unmarks the download source as not being written: value SourceReadOnly of the plug-in's key.</summary>
        public static void SetSourceToReadOnly(bool readOnly) =>
            Utils.SetLocalMachineRegistryKey(PluginKey, "SourceReadOnly", readOnly ? 1 : 0, RegistryValueKind.DWord, RegistryView.Registry64);

        /// <summary>The signature (combined SHA-256 of the backend manifests) of the last update attempt.</summary>
        public static string GetLastUpdateSignature() => GetPluginString(ExcalDebugSwitcher.ManiSignatureName);

        /// <summary>How many times in a row an update of the same manifests (the last signature) was attempted.</summary>
        public static int GetCountOfUpdateAttempts() => Utils.GetPluginCount(ExcalDebugSwitcher.ManiUpdateCountName);

        /// <summary>The build (version) and signature of the manifests of the last update attempt.</summary>
        public static void GetManyUpdateInfo(out string version, out string signature)
        {
            version = GetPluginString(ExcalDebugSwitcher.ManiBuildName);
            signature = GetPluginString(ExcalDebugSwitcher.ManiSignatureName);
        }

        /// <summary>
        /// Records an update attempt in the plug-in's key (the names that TelemetryUtility reads): its error code, the
        /// manifests' signature and build; counts the attempts of the same build (isSameBuild), else starts at 1.
        /// </summary>
        public static void SaveUpdateInfo(string errorCode, bool isSameBuild, string signature, string version)
        {
            int attempts = isSameBuild ? GetCountOfUpdateAttempts() + 1 : 1;
            Utils.SetLocalMachineRegistryKey(PluginKey, ExcalDebugSwitcher.ManiUpdateCountName, attempts, RegistryValueKind.DWord, RegistryView.Registry64);
            Utils.SetLocalMachineRegistryKey(PluginKey, ExcalDebugSwitcher.ErrorCodeName, errorCode ?? string.Empty, RegistryValueKind.String, RegistryView.Registry64);
            Utils.SetLocalMachineRegistryKey(PluginKey, ExcalDebugSwitcher.ManiSignatureName, signature ?? string.Empty, RegistryValueKind.String, RegistryView.Registry64);
            Utils.SetLocalMachineRegistryKey(PluginKey, ExcalDebugSwitcher.ManiBuildName, version ?? string.Empty, RegistryValueKind.String, RegistryView.Registry64);
        }

        private static string GetPluginString(string name)
        {
            object value;
            return Utils.GetLocalMachineRegistryString(PluginKey, name, out value, RegistryView.Registry64) ? value as string : null;
        }

        /// <summary>The base Service OS version that a local base-SOS manifest records (attribute sosversion of its root); null when none.</summary>
        public static Version GetLocalBaseSOSWimVersionFromManifest(string manifestPath)
        {
            try
            {
                Version version;
                var doc = new System.Xml.XmlDocument();
                doc.LoadXml(File.ReadAllText(manifestPath));
                return Version.TryParse(doc.DocumentElement?.GetAttribute("sosversion"), out version) ? version : null;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("GetLocalBaseSOSWimVersionFromManifest failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>Where a base-SOS file (its target path in the base-SOS manifest) is downloaded from.</summary>
        public static string GetBaseSOSDownloadUrl(string targetPath)
        {
            string baseUrl = getBackendType() == "devlocal" ? ExcalDebugSwitcher.getKeyAsString(PluginDebugKey, "BackendBaseURL", BackendDomainURL) : BackendDomainURL;
            return baseUrl + (IsStageEnabled() ? "/serviceos/staging/basesos/" : "/serviceos/production/basesos/") + targetPath.Replace('\\', '/').TrimStart('/');
        }

        /// <summary>Where a base-SOS file is saved under the download folder rootDir.</summary>
        public static string GetBaseSOSDownloadSavePath(string rootDir, string targetPath) =>
            Path.Combine(rootDir, targetPath.Replace('/', '\\').TrimStart('\\'));

        /// <summary>Debug builds: the debug value ForcePartitioningFailure makes the support-partition setup fail.</summary>
        public static bool ShouldForcePartitioningFailure(bool defaultValue)
        {
            return ExcalDebugSwitcher.getKeyAsBoolean(ExcalDebugSwitcher.Common_Debug_HKLM_Regsitry_Entry, "ForcePartitioningFailure", defaultValue);
        }

        /// <summary>Debug builds: the debug value ForcePreBootPartitioning makes the partitioning run before Windows boots.</summary>
        public static bool ShouldForcePreBootPartitioning(bool defaultValue)
        {
            return ExcalDebugSwitcher.getKeyAsBoolean(ExcalDebugSwitcher.Common_Debug_HKLM_Regsitry_Entry, "ForcePreBootPartitioning", defaultValue);
        }
    }
}
