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
    
        /// <summary>The name of the user running the program.</summary>
        public static string GetCurrentLogonName()
        {
            return Environment.UserName;
        }

        /// <summary>True on Windows 10 or later (the version that the registry gives, which no manifest hides).</summary>
        public static bool IsWin10orLater()
        {
            Version version;
            return Version.TryParse(GetOsVer(), out version) && version.Major >= 10;
        }

        /// <summary>The computer's model name (SMBIOS system product name as Windows records it), or empty.</summary>
        public static string GetPlatformName()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS"))
                    return key?.GetValue("SystemProductName") as string ?? string.Empty;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("GetPlatformName failed: " + ex.Message);
                return string.Empty;
            }
        }
    }
}
