using System;
using System.IO;
using Microsoft.Win32;
using NativeWrapper;

namespace utilities
{
    /// <summary>
    /// Operations on the installed Windows (the main OS), also from the Service OS.
    /// </summary>
    public static class OSUtilities
    {
        private const string SoftwareHive = @"Windows\System32\Config\SOFTWARE";
        private const string ImageSecurityDatabaseGuid = "{d719b2cb-3d3a-4596-a3bc-dad00e67656f}";

        /// <summary>
        /// Which Microsoft certificates the UEFI Secure Boot databases (db, dbx) hold. A database that can't be read
        /// counts as empty.
        /// </summary>
        public static SecureBootDatabaseInfo GetSecureBootDatabaseInfo()
        {
            byte[] db = ReadImageSecurityDatabase("db");
            byte[] dbx = ReadImageSecurityDatabase("dbx");
            return SecureBootDatabaseInfo.ParseBuffer(db, (uint)db.Length, dbx, (uint)dbx.Length);
        }

        /// <summary>
        /// Reads the UEFI variable name {guid} into buffer (allocated with maxLength bytes when null); returns its
        /// length, 0 when it can't be read.
        /// </summary>
        public static uint ReadUEFIVariable(string name, string guid, int maxLength, ref byte[] buffer)
        {
            buffer = buffer ?? new byte[maxLength];
            try
            {
                return WinAPI.GetFirmwareEnvironmentVariable(name, guid, buffer, (uint)buffer.Length);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                LogWrapper.Logger.Warn("ReadUEFIVariable: " + name + " can't be read here: " + ex.Message);
                return 0;
            }
        }

        /// <summary>The battery's state (SYSTEM_POWER_STATUS.BatteryFlag: its charge level, charging bit 8).</summary>
        public enum BatteryStatus : byte
        {
            Normal = 0, High = 1, Low = 2, Critical = 4, Charging = 8, ChargingAndNormal = 8, ChargingAndHigh = 9,
            ChargingAndLow = 10, ChargingAndCritical = 12, NoSystemBattery = 128, Unknown = 255
        }

        /// <summary>The battery's state now.</summary>
        public static BatteryStatus GetBatteryStatus() => (BatteryStatus)BatteryChecker.GetPowerStatus().BatteryFlag;

        private const string BcUrlName = "BcUrl";
        private const string BcGuid = "{65cbd9d9-ab77-4a61-b288-2763405d588a}"; // the BIOS Connect variables' vendor (BcInfo)

        /// <summary>The BIOS Connect base URL that the firmware holds (UEFI variable BcUrl); null when it holds none.</summary>
        public static string GetBcURL()
        {
            byte[] buffer = null;
            uint length = ReadUEFIVariable(BcUrlName, BcGuid, 2048, ref buffer);
            return length == 0 ? null : System.Text.Encoding.UTF8.GetString(buffer, 0, (int)length);
        }

        /// <summary>Stores the BIOS Connect base URL (UTF-8 bytes) in the firmware; false when it can't be written.</summary>
        public static bool SetBcURL(byte[] url)
        {
            try
            {
                return WinAPI.SetFirmwareEnvironmentVariable(BcUrlName, BcGuid, url, (uint)url.Length);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                LogWrapper.Logger.Warn("SetBcURL: the firmware can't be written here: " + ex.Message);
                return false;
            }
        }

        private static readonly object SystemChangedLock = new object();
        private static SystemChangedEventHandler s_systemChanged;
        private static bool s_sessionEndingSubscribed;

        /// <summary>Calls the handler when Windows shuts down (the session ends for a shutdown).</summary>
        public static void RegisterSystemChangedEvent(SystemChangedEventHandler handler)
        {
            lock (SystemChangedLock)
            {
                if (!s_sessionEndingSubscribed)
                {
                    try
                    {
                        SystemEvents.SessionEnding += OnSessionEnding;
                        s_sessionEndingSubscribed = true;
                    }
                    catch (Exception ex)
                    {
                        LogWrapper.Logger.Warn("RegisterSystemChangedEvent: no session notifications here: " + ex.Message);
                    }
                }
                s_systemChanged += handler;
            }
        }

        public static void UnRegisterSystemChangedEvent(SystemChangedEventHandler handler)
        {
            lock (SystemChangedLock)
            {
                s_systemChanged -= handler;
            }
        }

        private static void OnSessionEnding(object sender, SessionEndingEventArgs e)
        {
            if (e.Reason == SessionEndReasons.SystemShutdown)
                s_systemChanged?.Invoke(new SystemChangedEventArgs(SystemChangedEventArgs.SystemStatus.Shutdown));
        }

        private static byte[] ReadImageSecurityDatabase(string name)
        {
            byte[] buffer = null;
            uint size = ReadUEFIVariable(name, ImageSecurityDatabaseGuid, 256 * 1024, ref buffer);
            Array.Resize(ref buffer, (int)size);
            return buffer;
        }

        /// <summary>
        /// The root (e.g. "C:\") of the first fixed drive that holds a Windows installation, or null. A Service OS
        /// runs from a RAM drive, so this finds the main OS from there too.
        /// </summary>
        public static string GetMainOSPartitionLetter()
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType == DriveType.Fixed && drive.IsReady &&
                    File.Exists(Path.Combine(drive.RootDirectory.FullName, SoftwareHive)))
                    return drive.RootDirectory.FullName;
            }
            LogWrapper.Logger.Warn("GetMainOSPartitionLetter: no Windows installation found");
            return null;
        }
    
        /// <summary>The version of the Service OS installed on the support partition, or empty.</summary>
        public static string GetMainSOSVersion()
        {
            return UpdaterUtils.GetLocalBaseSOSWimVersion()?.ToString() ?? string.Empty;
        }

        /// <summary>Restarts the computer now.</summary>
        public static void Reboot()
        {
            Reboot(0);
        }

        /// <summary>Restarts the computer after the delay in seconds (shutdown.exe).</summary>
        public static void Reboot(int delaySeconds)
        {
            try
            {
                ProcessHelper.LaunchApp(Path.Combine(System.Environment.SystemDirectory, "shutdown.exe"), "/r /t " + delaySeconds, 30);
            }
            catch (System.Exception ex)
            {
                LogWrapper.Logger.Error("Reboot failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Makes the support partition's firmware boot entry (its description names SupportAssist) the next boot, once
        /// (bcdedit bootsequence); false when there is none or bcdedit fails.
        /// </summary>
        public static bool SetBootToDSP()
        {
            try
            {
                string bcdedit = Path.Combine(System.Environment.SystemDirectory, "bcdedit.exe");
                string output = ReadOutput(bcdedit, "/enum firmware /v");

                foreach (string entry in output.Split(new[] { "\r\n\r\n" }, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    var id = System.Text.RegularExpressions.Regex.Match(entry, @"identifier\s+(\{[0-9a-fA-F-]+\})");
                    if (id.Success && entry.IndexOf("SupportAssist", System.StringComparison.OrdinalIgnoreCase) >= 0)
                        return ProcessHelper.LaunchApp(bcdedit, "/set {fwbootmgr} bootsequence " + id.Groups[1].Value, 60) == 0;
                }
                LogWrapper.Logger.Warn("SetBootToDSP: no support partition boot entry");
            }
            catch (System.Exception ex)
            {
                LogWrapper.Logger.Error("SetBootToDSP failed: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Adds a firmware boot entry "SupportAssist OS Recovery" to the BCD store (the ESP's EFI\Microsoft\Boot\BCD)
        /// that starts the Service OS's boot manager copy, EFI\Torritix\SOS\bootmgfw.efi on that ESP, and puts it last in
        /// the firmware's boot order (bcdedit). False when bcdedit fails.
        /// </summary>
        public static bool CreateSOSBootEntry(string bcdStorePath)
        {
            try
            {
                string bcdedit = Path.Combine(System.Environment.SystemDirectory, "bcdedit.exe");
                string store = "/store \"" + bcdStorePath + "\" ";
                string output = ReadOutput(bcdedit, store + "/copy {bootmgr} /d \"SupportAssist OS Recovery\"");
                var id = System.Text.RegularExpressions.Regex.Match(output, @"\{[0-9a-fA-F-]+\}");
                if (!id.Success)
                {
                    LogWrapper.Logger.Error("CreateSOSBootEntry: bcdedit made no entry: " + output);
                    return false;
                }
                string esp = Path.GetPathRoot(bcdStorePath).TrimEnd('\\');
                return ProcessHelper.LaunchApp(bcdedit, store + "/set " + id.Value + " device partition=" + esp, 60) == 0
                    && ProcessHelper.LaunchApp(bcdedit, store + "/set " + id.Value + " path \\EFI\\Torritix\\SOS\\bootmgfw.efi", 60) == 0
                    && ProcessHelper.LaunchApp(bcdedit, store + "/set {fwbootmgr} displayorder " + id.Value + " /addlast", 60) == 0;
            }
            catch (System.Exception ex)
            {
                LogWrapper.Logger.Error("CreateSOSBootEntry failed: " + ex.Message);
                return false;
            }
        }

        // Runs the program hidden and returns what it wrote to its standard output.
        private static string ReadOutput(string program, string arguments)
        {
            var startInfo = new System.Diagnostics.ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
            using (var process = System.Diagnostics.Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
