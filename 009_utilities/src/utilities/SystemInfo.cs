using System;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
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

        /// <summary>The BIOS version (SMBIOS).</summary>
        public static string GetBiosVersion()
        {
            return Smbios().GetBiosVersion();
        }

        /// <summary>Windows' product name ("Windows 10 Pro"), else the runtime's description of the OS.</summary>
        public static string GetOSFriendlyName()
        {
            return ReadLocalMachine(CurrentVersionKey, "ProductName") ?? Environment.OSVersion.VersionString;
        }

        /// <summary>Windows' edition (EditionID: Professional, Core...), or empty.</summary>
        public static string GetOsSKU()
        {
            return ReadLocalMachine(CurrentVersionKey, "EditionID") ?? string.Empty;
        }

        public static string GetOsType()
        {
            return Environment.Is64BitOperatingSystem ? "x64" : "x86";
        }

        /// <summary>The program of the default web browser (the http open command's executable), or empty.</summary>
        public static string GetDefBrowser()
        {
            try
            {
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"http\shell\open\command"))
                {
                    string command = (key?.GetValue(null) as string ?? string.Empty).Trim();
                    string program = command.StartsWith("\"") ? command.Substring(1, Math.Max(0, command.IndexOf('"', 1) - 1)) : command.Split(' ')[0];
                    return File.Exists(program) ? program : string.Empty;
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("GetDefBrowser failed: " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>Free space of the Windows drive in GB; 0 when it can't be read.</summary>
        public static long GetMainDriveFreeSize()
        {
            try
            {
                return new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory)).AvailableFreeSpace / Utils.SIZE_GB;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("GetMainDriveFreeSize failed: " + ex.Message);
                return 0;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private class MemoryStatusEx
        {
            public uint Length = (uint)Marshal.SizeOf(typeof(MemoryStatusEx));
            public uint MemoryLoad;
            public ulong TotalPhys;
            public ulong AvailPhys;
            public ulong TotalPageFile;
            public ulong AvailPageFile;
            public ulong TotalVirtual;
            public ulong AvailVirtual;
            public ulong AvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GlobalMemoryStatusEx([In, Out] MemoryStatusEx buffer);

        /// <summary>The physical memory in MB; 0 when it can't be read.</summary>
        public static long GetTotalMemSize()
        {
            try
            {
                var status = new MemoryStatusEx();
                return GlobalMemoryStatusEx(status) ? (long)(status.TotalPhys / Utils.SIZE_MB) : 0;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                LogWrapper.Logger.Error("GetTotalMemSize: " + ex.Message);
                return 0;
            }
        }

        /// <summary>The date Windows was set up (its InstallDate), as yyyy-MM-dd, or empty.</summary>
        public static string GetOOBETimeStamp()
        {
            long seconds;
            return long.TryParse(ReadLocalMachine(CurrentVersionKey, "InstallDate"), out seconds)
                ? DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime.ToString("yyyy-MM-dd") : string.Empty;
        }

        public static string GetProcessorName()
        {
            return ReadLocalMachine(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0", "ProcessorNameString") ?? string.Empty;
        }

        /// <summary>The version of the .NET Framework 4 installed, or empty.</summary>
        public static string GetLatestDNetVer()
        {
            return ReadLocalMachine(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Version") ?? string.Empty;
        }

        /// <summary>The version of the update plug-in (DU): the file at path, or the installed plug-in when path is null.</summary>
        public static string GetDUVersion(string path)
        {
            if (path == null)
                return TorritixApplicationInfoHelper.GetPluginVersion();
            return File.Exists(path) ? FileVersionInfo.GetVersionInfo(path).FileVersion ?? string.Empty : string.Empty;
        }

        /// <summary>True when a network connection is up.</summary>
        public static bool hasConnection()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        private static string ReadLocalMachine(string path, string name)
        {
            object value;
            return Utils.GetLocalMachineRegistryString(path, name, out value, RegistryView.Default) ? value.ToString() : null;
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
