using System;
using Microsoft.Win32;
using SystemHelper;

namespace utilities
{
    /// <summary>
    /// Facts about this machine. Its identity (service tag, platform id) comes from the firmware's SMBIOS table
    /// through SystemHelper (026), whose factory the program starts (SystemHelperFactory.Instance.Initializer).
    /// </summary>
    public static class SystemInfo
    {
        private const string CurrentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        public static string GetServiceTag()
        {
            return Smbios().GetServiceTag();
        }

        /// <summary>The BIOS platform id (SMBIOS OEM string tagged 1).</summary>
        public static string GetPlatformID()
        {
            return Smbios().GetBiosPlatformID();
        }

        /// <summary>The running Windows' version as "major.minor.build", or empty when it can't be read.</summary>
        public static string GetOsVer()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CurrentVersionKey))
                {
                    object major = key?.GetValue("CurrentMajorVersionNumber");
                    object minor = key?.GetValue("CurrentMinorVersionNumber");
                    object build = key?.GetValue("CurrentBuildNumber");
                    if (major != null && minor != null && build != null)
                        return major + "." + minor + "." + build;
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("GetOsVer failed: " + ex.Message);
            }
            return string.Empty;
        }

        private static TorritixSystemInfo Smbios()
        {
            return SystemHelperFactory.Instance?.SystemInfo
                ?? throw new InvalidOperationException("SystemHelperFactory is not started: call Initializer first.");
        }
    }
}
