using System;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Win32;

namespace utilities
{
    /// <summary>
    /// Information about a program: the running one, or one installed on the machine.
    /// </summary>
    public class ProgramInfo
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        public ProgramInfo(string displayName, string displayVersion, string publisher)
        {
            DisplayName = displayName;
            DisplayVersion = displayVersion;
            Publisher = publisher;
        }

        public string DisplayName { get; }
        public string DisplayVersion { get; }
        public string Publisher { get; }

        /// <summary>
        /// True unless a program of this name is installed (64- or 32-bit view) at this version or a later one.
        /// </summary>
        public bool IsUpdateNeeded()
        {
            string installed;
            if (!IsAppInstalled(DisplayName, out installed, RegistryView.Registry64) &&
                !IsAppInstalled(DisplayName, out installed, RegistryView.Registry32))
                return true;
            Version installedVersion, version;
            if (Version.TryParse(installed, out installedVersion) && Version.TryParse(DisplayVersion, out version))
                return installedVersion < version;
            return !string.Equals(installed, DisplayVersion, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when an entry of HKLM's Uninstall list (in the given view) has a DisplayName starting with
        /// displayName; version is its DisplayVersion.
        /// </summary>
        public static bool IsAppInstalled(string displayName, out string version, RegistryView view)
        {
            version = null;
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                using (RegistryKey uninstall = baseKey.OpenSubKey(UninstallKey))
                {
                    foreach (string name in uninstall?.GetSubKeyNames() ?? new string[0])
                    {
                        using (RegistryKey app = uninstall.OpenSubKey(name))
                        {
                            string appName = app?.GetValue("DisplayName") as string;
                            if (appName != null && appName.StartsWith(displayName, StringComparison.OrdinalIgnoreCase))
                            {
                                version = app.GetValue("DisplayVersion") as string;
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("IsAppInstalled(" + displayName + ") failed: " + ex.Message);
            }
            return false;
        }

        /// <summary>The full path of the running program's executable.</summary>
        public static string GetCurrentProcessFileName()
        {
            string location = Assembly.GetEntryAssembly()?.Location;
            return string.IsNullOrEmpty(location) ? Process.GetCurrentProcess().MainModule.FileName : location;
        }
    }
}
