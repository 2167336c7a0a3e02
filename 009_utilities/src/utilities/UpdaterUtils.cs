using System;
using Microsoft.Win32;

namespace utilities
{
    /// <summary>
    /// Helpers of the support-partition updater.
    /// </summary>
    public static class UpdaterUtils
    {
        private const string PluginKey = @"SOFTWARE\TORRITIX\SARemediation\Plugin";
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
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (RegistryKey key = baseKey.OpenSubKey(DorviNor.RegistryContents.SOS_HKLM_Regsitry_Entry))
                {
                    Version version;
                    if (Version.TryParse(key?.GetValue(DorviNor.RegistryContents.SOSVersion) as string, out version))
                        return version;
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("GetLocalBaseSOSWimVersion failed: " + ex.Message);
            }
            return null;
        }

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
