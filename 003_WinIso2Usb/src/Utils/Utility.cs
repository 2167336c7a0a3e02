using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using utilities;

namespace WinIso2Usb.Utils
{
    /// <summary>Helpers of the OS Recovery Tool: its folders, this computer, the drives and the power settings.</summary>
    public static class Utility
    {
        /// <summary>The tool's help page, opened by the help links.</summary>
        public const string HelpDocUrl = "https://support.example/drivers/osiso/recoverytool/win";

        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        public static void OpenHelpDoc()
        {
            try
            {
                Process.Start(HelpDocUrl);
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("OpenHelpDoc occur error:" + e.Message + "\r\n" + e.StackTrace);
            }
        }

        /// <summary>True on a computer of the maker: its SMBIOS table carries the maker's platform id.</summary>
        public static bool IsTorritix()
        {
            return !string.IsNullOrEmpty(SMbios_utils.getPlatformID());
        }

        /// <summary>Where the picture of the computer with this service tag is kept.</summary>
        public static string GetSystemImageLocalPath(string serviceTag)
        {
            return Path.Combine(Path.GetTempPath(), "OSRecoveryTool", (serviceTag ?? string.Empty) + ".png");
        }

        /// <summary>The user's Downloads folder, where images and bundles are downloaded to.</summary>
        public static string GetDownloadsPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        }

        /// <summary>Gives all users full control of the folder and what it holds.</summary>
        public static void SetFolderToAdmin(string path)
        {
            try
            {
                var info = new DirectoryInfo(path);
                DirectorySecurity security = info.GetAccessControl();
                security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                info.SetAccessControl(security);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("SetFolderToAdmin(" + path + ") failed: " + ex.Message);
            }
        }

        /// <summary>Keeps the computer from sleeping while a download or a burn runs.</summary>
        public static void DisableSleepMode() => SetExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED);

        public static void EnableSleepMode() => SetExecutionState(ES_CONTINUOUS);

        /// <summary>True when nothing can be written to the drive (e.g. a write-protected USB key).</summary>
        public static bool IsReadOnly(string driveLetter)
        {
            string probe = Path.Combine(driveLetter.TrimEnd('\\') + "\\", Guid.NewGuid().ToString("N") + ".tmp");
            try
            {
                File.WriteAllBytes(probe, new byte[0]);
                File.Delete(probe);
                return false;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                LogWrapper.Logger.Warn("IsReadOnly(" + driveLetter + "): " + ex.Message);
                return true;
            }
        }

        /// <summary>e.g. 1536 -> "1.50 KB".</summary>
        public static string LongSizetoString(long size)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double value = size;
            int unit = 0;
            while (value >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }

            return string.Format("{0:0.00} {1}", value, units[unit]);
        }

        /// <summary>True when Windows has the ISO file attached as a drive (Storage WMI, MSFT_DiskImage).</summary>
        public static bool IsISOMounted(string isoPath)
        {
            try
            {
                var scope = new ManagementScope(@"root\Microsoft\Windows\Storage");
                var query = new ObjectQuery("SELECT Attached FROM MSFT_DiskImage WHERE ImagePath='" + isoPath.Replace("\\", "\\\\").Replace("'", "\\'") + "'");
                using (var searcher = new ManagementObjectSearcher(scope, query))
                {
                    foreach (ManagementBaseObject image in searcher.Get())
                    {
                        if (image["Attached"] is bool attached && attached)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Warn("IsISOMounted(" + isoPath + ") can't be asked: " + ex.Message);
            }

            return false;
        }

        public static string GetSHA256HASH(string filePath)
        {
            return utilities.Utils.GenSHA256HashStringFromFile(filePath);
        }

        private static void SetExecutionState(uint flags)
        {
            try
            {
                SetThreadExecutionState(flags);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                LogWrapper.Logger.Warn("SetThreadExecutionState is not available here: " + ex.Message);
            }
        }
    }
}
