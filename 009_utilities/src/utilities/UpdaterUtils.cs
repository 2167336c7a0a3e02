using System;
using Microsoft.Win32;

namespace utilities
{
    /// <summary>
    /// Helpers of the support-partition updater.
    /// </summary>
    public static class UpdaterUtils
    {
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
    }
}
