using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Win32;

namespace utilities
{
    /// <summary>
    /// Shared helpers of the suite: build flavour, brand, hashes, install path, HKLM values and log shortcuts.
    /// </summary>
    public static class Utils
    {
        private const string SystemDescriptionKey = @"HARDWARE\DESCRIPTION\System";
        private const string SystemBiosVersionValue = "SystemBiosVersion";

        /// <summary>True in a Release build; debug switches and unsigned settings work only in other builds.</summary>
        public static bool IsReleaseBuild()
        {
#if DEBUG
            return false;
#else
            return true;
#endif
        }

        public const long SIZE_MB = 1024 * 1024;
        public const long SIZE_GB = 1024 * SIZE_MB;

        /// <summary>A GPT GUID in the form the suite compares: upper case, without braces.</summary>
        public static string NormalizeGPTID(string gptId)
        {
            return gptId.Trim().TrimStart('{').TrimEnd('}').ToUpperInvariant();
        }

        /// <summary>True on a Cyberel (formerly Alware) branded system: its BIOS version string says so.</summary>
        public static bool IsCyberel()
        {
            object value;
            GetLocalMachineRegistryString(SystemDescriptionKey, SystemBiosVersionValue, out value, RegistryView.Default);
            string[] systemBios = value as string[];
            return systemBios != null && systemBios.Length > 0 &&
                (systemBios[0].StartsWith("ALWARE", StringComparison.CurrentCultureIgnoreCase) ||
                 systemBios[0].StartsWith("CYBEREL", StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>MD5 of the data as an upper-case hex string.</summary>
        public static string GetMD5(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
                return ToHex(md5.ComputeHash(data));
        }

        /// <summary>MD5 of the file's content as an upper-case hex string.</summary>
        public static string GenerateMD5FromFile(string filePath)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(filePath))
                return ToHex(md5.ComputeHash(stream));
        }

        /// <summary>SHA-256 of the file's content as an upper-case hex string.</summary>
        public static string GenSHA256HashStringFromFile(string filePath)
        {
            return CryptoUtilities.CryptoUtils.GenSHA256HashStringFromFile(filePath);
        }

        /// <summary>The folder that the suite's programs and libraries are installed in.</summary>
        public static string GetInstallPath()
        {
            return Path.GetDirectoryName(typeof(Utils).Assembly.Location);
        }

        public static bool isStringEqualIgoreCase(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Set once the SupportAssist EULA is known to be accepted (the mailbox holds the flag).</summary>
        public static bool IsEulaAccepted { get; set; }

        /// <summary>Set when the user chose to erase the disks securely before the OS recovery.</summary>
        public static bool IsSecureErase { get; set; }

        /// <summary>Set when the user's files were backed up the traditional way (not USMT) before the OS recovery.</summary>
        public static bool IsTraditionalBackup { get; set; }

        /// <summary>The folder of the running program.</summary>
        public static readonly string ApplicationCurrentFolder = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>True when both are the same GUID, whatever their case and braces; false when either is empty.</summary>
        public static bool CompareGuids(string a, string b)
        {
            return !string.IsNullOrWhiteSpace(a) && !string.IsNullOrWhiteSpace(b) && NormalizeGPTID(a) == NormalizeGPTID(b);
        }

        // The BIOS recovery files that the firmware keeps on the ESP, and where they wait while the disk is rebuilt.
        private const string EspBiosFolder = @"EFI\Torritix\BIOS";
        private static readonly string EspBiosBackupFolder = Path.Combine(Path.GetTempPath(), "EspBiosBackup");

        /// <summary>Copies the BIOS recovery files from the mounted ESP to a temporary folder; false when there are none.</summary>
        public static bool BackupEspBios()
        {
            string espRoot = SoltaDor.PartitionInfoMng.GetMountedDriveRoot(SoltaDor.PartitionType.ESP);
            string source = string.IsNullOrEmpty(espRoot) ? null : Path.Combine(espRoot, EspBiosFolder);
            if (source == null || !Directory.Exists(source))
            {
                Log.Warn("BackupEspBios: no BIOS folder on the ESP (" + espRoot + ")");
                return false;
            }
            return FileUtils.CreateDirQuietly(EspBiosBackupFolder, true) && FileUtils.CopyDirectory(source, EspBiosBackupFolder);
        }

        /// <summary>Copies the BIOS recovery files backed up by BackupEspBios to the (new) ESP at espRoot.</summary>
        public static bool RecoveryEspBios(string espRoot)
        {
            if (!Directory.Exists(EspBiosBackupFolder))
            {
                Log.Warn("RecoveryEspBios: nothing was backed up");
                return false;
            }
            return FileUtils.CopyDirectory(EspBiosBackupFolder, Path.Combine(espRoot, EspBiosFolder));
        }

        /// <summary>
        /// Decrypts a Wi-Fi profile that was encrypted for this machine: base64 of AES-256-CBC, key and IV derived
        /// with PBKDF2 (1000 rounds) from the service tag (upper case) as password, salted with the tag written twice.
        /// False when it can't.
        /// </summary>
        public static bool DecryptedWifiProfile(string data, string serviceTag, out string profileXml)
        {
            profileXml = string.Empty;
            try
            {
                string tag = serviceTag.ToUpperInvariant();
                byte[] keyAndIv = CryptographyUtils.PBKDF2GenerateHashValue(tag, System.Text.Encoding.UTF8.GetBytes(tag + tag), 1000, 48);
                byte[] plain = CryptographyUtils.AES256_Decrypt(Convert.FromBase64String(data), keyAndIv.Take(32).ToArray(), keyAndIv.Skip(32).ToArray());
                profileXml = System.Text.Encoding.UTF8.GetString(plain);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("DecryptedWifiProfile failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>True once Windows has left setup (audit mode, OOBE): its ImageState is IMAGE_STATE_COMPLETE.</summary>
        public static bool IsInUserMode()
        {
            object imageState;
            return GetLocalMachineRegistryString(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Setup\State", "ImageState",
                out imageState, RegistryView.Default) && "IMAGE_STATE_COMPLETE".Equals(imageState as string);
        }

        /// <summary>True when both arrays hold the same bytes (or both are null).</summary>
        public static bool IsByteArrayEqual(byte[] a, byte[] b)
        {
            return a == b || (a != null && b != null && a.SequenceEqual(b));
        }

        /// <summary>
        /// The pages of newData (pageSize bytes each, the last one filled up with padding) that differ from the same
        /// page of oldData, by page index; with no oldData every page counts as changed.
        /// </summary>
        public static SortedDictionary<int, List<byte>> GetModifiedBytePages(byte[] newData, byte[] oldData, int pageSize, byte padding)
        {
            SortedDictionary<int, List<byte>> pages = new SortedDictionary<int, List<byte>>();
            for (int index = 0; newData != null && pageSize > 0 && index * pageSize < newData.Length; index++)
            {
                List<byte> page = new List<byte>(pageSize);
                bool modified = false;
                for (int i = index * pageSize; i < (index + 1) * pageSize; i++)
                {
                    byte value = i < newData.Length ? newData[i] : padding;
                    page.Add(value);
                    modified |= oldData == null || i >= oldData.Length || oldData[i] != value;
                }
                if (modified)
                    pages.Add(index, page);
            }
            return pages;
        }

        /// <summary>Reads a [DataContract] object of the given type from its JSON bytes.</summary>
        public static object AsJSONObject(byte[] buffer, Type type)
        {
            using (MemoryStream stream = new MemoryStream(buffer))
                return new DataContractJsonSerializer(type).ReadObject(stream);
        }

        /// <summary>Writes a [DataContract] object as JSON bytes (UTF-8).</summary>
        public static byte[] AsJSONBytes(object value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new DataContractJsonSerializer(value.GetType()).WriteObject(stream, value);
                return stream.ToArray();
            }
        }

        /// <summary>An IPv4 address held in a UInt32 as the bytes of the address in network order ("a.b.c.d" -> a is the low byte).</summary>
        public static string ConvertUInt32ToIPv4String(uint ip)
        {
            return new IPAddress(BitConverter.GetBytes(ip)).ToString();
        }

        /// <summary>The UInt32 form of an IPv4 address string; 0 when the string is not an IPv4 address.</summary>
        public static uint ConvertIPv4StringToUInt32(string ip)
        {
            IPAddress address;
            if (ip == null || !IPAddress.TryParse(ip, out address) || address.AddressFamily != AddressFamily.InterNetwork)
                return 0;
            return BitConverter.ToUInt32(address.GetAddressBytes(), 0);
        }

        /// <summary>False for 0 (0.0.0.0), the value of an address that is not set.</summary>
        public static bool IsValidIPv4AddressUInt32(uint ip)
        {
            return ip != 0;
        }

        /// <summary>A 48-bit MAC address held in a UInt64 as "XX-XX-XX-XX-XX-XX", the high byte first.</summary>
        public static string ConvertUInt64ToMacString(ulong mac)
        {
            return string.Join("-", Enumerable.Range(0, 6).Select(i => ((mac >> (8 * (5 - i))) & 0xFF).ToString("X2")));
        }

        /// <summary>The UInt64 form of a MAC address written with '-', ':' or no separators; 0 when it is not one.</summary>
        public static ulong ConvertMacStringToUInt64(string mac)
        {
            string hex = (mac ?? "").Replace("-", "").Replace(":", "");
            ulong value;
            return hex.Length == 12 && ulong.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        /// <summary>A MAC address is set (not 0) and fits in 48 bits.</summary>
        public static bool IsValidMacAddressUInt64(ulong mac)
        {
            return mac != 0 && mac <= 0xFFFFFFFFFFFFUL;
        }

        /// <summary>Reads a value under HKLM\path in the given registry view; false when the key or value is absent.</summary>
        public static bool GetLocalMachineRegistryString(string path, string keyName, out object value, RegistryView view)
        {
            value = null;
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                using (RegistryKey key = baseKey.OpenSubKey(path))
                    value = key?.GetValue(keyName);
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("GetLocalMachineRegistryString({0}, {1}) failed: {2}", path, keyName, ex.Message));
            }
            return value != null;
        }

        /// <summary>Writes a value under HKLM\path in the given registry view, creating the key; false on failure.</summary>
        public static bool SetLocalMachineRegistryKey(string path, string keyName, object value, RegistryValueKind valueKind, RegistryView view)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                using (RegistryKey key = baseKey.CreateSubKey(path))
                    key.SetValue(keyName, value, valueKind);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("SetLocalMachineRegistryKey({0}, {1}) failed: {2}", path, keyName, ex.Message));
                return false;
            }
        }

        public const string PATH_SEPARATOR_WINDOWS_STRING = "\\";
        public const string HTTP_URL_PATH_SEPARATOR = "/";

        /// <summary>The child element named tag, whatever its namespace (a signed manifest's content sits in the signature's Object); null when none.</summary>
        public static XmlNode SelectSingleNode(XmlNode node, string tag)
        {
            return node?.SelectSingleNode("*[local-name()='" + tag + "']");
        }

        /// <summary>The child elements named tag, whatever their namespace; null when there is none.</summary>
        public static XmlNodeList SelectNodes(XmlNode node, string tag)
        {
            XmlNodeList nodes = node?.SelectNodes("*[local-name()='" + tag + "']");
            return nodes != null && nodes.Count > 0 ? nodes : null;
        }

        /// <summary>
        /// XPath, relative to node, of all the elements named tag below it, whatever their namespace; with
        /// attributeName, only those whose attribute has attributeValue.
        /// </summary>
        public static string MakeupAllSubFilesXPathSearchCondition(XmlNode node, string tag, string attributeName, string attributeValue)
        {
            string xpath = ".//*[local-name()='" + tag + "']";
            if (!string.IsNullOrEmpty(attributeName))
                xpath += attributeValue == null ? "[@" + attributeName + "]" : "[@" + attributeName + "='" + attributeValue + "']";
            return xpath;
        }

        /// <summary>The path with '\' and '/' both made this system's separator, and repeated separators made one.</summary>
        public static string UnifyFileFullName(string path)
        {
            return path == null ? null : Regex.Replace(path, @"[\\/]+", Path.DirectorySeparatorChar.ToString());
        }

        /// <summary>Creates the folder that the file is to be written in; false when it can't be.</summary>
        public static bool CreateFileDirectory(string fileFullPath)
        {
            try
            {
                string dir = Path.GetDirectoryName(fileFullPath);
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("CreateFileDirectory(" + fileFullPath + ") failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>Copies a file over any older one, creating the target folder; false on failure.</summary>
        public static bool CopyFile(string sourceFile, string targetFile)
        {
            return FileUtils.CopyFileQuietly(sourceFile, targetFile);
        }

        /// <summary>True for an absolute http or https URL.</summary>
        public static bool IsCompleteHttpURL(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>The platform's name in the backend's file names: its BIOS platform id (SMBIOS).</summary>
        public static string GetPlatformName()
        {
            return SMbios_utils.getPlatformID();
        }

        /// <summary>A four-part product version gets the build number as its fifth part.</summary>
        public static bool IsAppendingBuildNumberRequired(string version)
        {
            return !string.IsNullOrWhiteSpace(version) && version.Trim().Split('.').Length == 4;
        }

        /// <summary>The build number of the installed Service OS (value "build" beside its version in the SOS key); 0 when none is recorded.</summary>
        public static int GetBuildNumber()
        {
            object value;
            int build;
            if (GetLocalMachineRegistryString(DorviNor.RegistryContents.SOS_HKLM_Regsitry_Entry, "build", out value, RegistryView.Registry32) &&
                int.TryParse(value.ToString(), out build))
                return build;
            return 0;
        }

        /// <summary>
        /// True when Windows' trust check (WinVerifyTrust) accepts the file's Authenticode signature and its
        /// certificate is issued to Torritix and chains to a root that this machine trusts. False without wintrust (Mono).
        /// </summary>
        public static bool IsSignedByTorritix(string filePath)
        {
            try
            {
                if (!NativeWrapper.WinTrust.VerifyFile(filePath))
                {
                    Log.Error("IsSignedByTorritix(" + filePath + "): the Authenticode signature is not trusted");
                    return false;
                }
                var signer = new X509Certificate2(X509Certificate.CreateFromSignedFile(filePath));
                if (!signer.GetNameInfo(X509NameType.SimpleName, false).StartsWith("Torritix", StringComparison.OrdinalIgnoreCase))
                    return false;
                using (var chain = new X509Chain())
                    return chain.Build(signer);
            }
            catch (Exception ex)
            {
                Log.Error("IsSignedByTorritix(" + filePath + "): " + ex.Message);
                return false;
            }
        }

        /// <summary>True when the file's MD5 is the given hex string (any case).</summary>
        public static bool isFileMD5Matched(string filePath, string md5)
        {
            try
            {
                return isStringEqualIgoreCase(GenerateMD5FromFile(filePath), md5);
            }
            catch (Exception ex)
            {
                Log.Error("isFileMD5Matched(" + filePath + ") failed: " + ex.Message);
                return false;
            }
        }

        private static string ToHex(byte[] hash)
        {
            return BitConverter.ToString(hash).Replace("-", "");
        }

        /// <summary>True when the language is written right to left (Arabic, Hebrew...).</summary>
        public static bool IsRightToLeft(System.Globalization.CultureInfo culture)
        {
            return culture != null && culture.TextInfo.IsRightToLeft;
        }

        private const string WinPEKey = @"SYSTEM\CurrentControlSet\Control\MiniNT";

        /// <summary>True in the Service OS (Windows PE: HKLM\SYSTEM\CurrentControlSet\Control\MiniNT exists).</summary>
        public static bool IsSOSEnvironment()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(WinPEKey))
                    return key != null;
            }
            catch (Exception ex)
            {
                Log.Error("IsSOSEnvironment failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>True when the system settings (sys_settings_win or, in the Service OS, sys_settings_sos) say telemetry.disabled.</summary>
        public static bool ShouldDisableTelemetryPosting()
        {
            SysSettingsParser settings = IsSOSEnvironment() ? (SysSettingsParser)SysSosSettingsParser.GetInstace() : SysWinSettingsParser.GetInstace();
            return settings.GetBoolValue(SysSettingsConstants.TelemetryDisableTag, false);
        }

        /// <summary>Internal testing (debug builds): an adapted CFI restore runs in the Service OS; no telemetry is posted.</summary>
        public static bool IsAdaptCFIRestore
        {
            get { return ExcalDebugSwitcher.getKeyAsBoolean(ExcalDebugSwitcher.Common_Debug_HKLM_Regsitry_Entry, "AdaptCFIRestore", false); }
        }

        /// <summary>Internal testing (debug builds): an adapted CFI restore runs in Windows; no telemetry is posted.</summary>
        public static bool IsAdaptCFIRestoreInWin
        {
            get { return ExcalDebugSwitcher.getKeyAsBoolean(ExcalDebugSwitcher.Common_Debug_HKLM_Regsitry_Entry, "AdaptCFIRestoreInWin", false); }
        }

        /// <summary>True for a network interface that is up and is not the loopback or a tunnel.</summary>
        public static bool isLegalIface(System.Net.NetworkInformation.NetworkInterface iface)
        {
            return iface != null && iface.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up &&
                iface.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback &&
                iface.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Tunnel;
        }

        /// <summary>True when telemetry goes to the staging servers (the debug switch StagingDawsBackend).</summary>
        public static bool ShouldUseStagingTelemetryBackend()
        {
            return ExcalDebugSwitcher.GetDawsBackendType();
        }

        /// <summary>How many update checks found the local manifests missing (value UpdateRequestCount of the plug-in's key).</summary>
        public static int GetUpdateRequestCount() => GetPluginCount("UpdateRequestCount");

        public static void SetUpdateRequestCount(int count) => SetLocalMachineRegistryKey(UpdaterUtils.PluginKey, "UpdateRequestCount", count, RegistryValueKind.DWord, RegistryView.Registry64);

        /// <summary>How many update checks in a row failed to download the manifests (value DownloadFailCount).</summary>
        public static int GetDownloadFailCount() => GetPluginCount("DownloadFailCount");

        public static void SetDownloadFailCount(int count) => SetLocalMachineRegistryKey(UpdaterUtils.PluginKey, "DownloadFailCount", count, RegistryValueKind.DWord, RegistryView.Registry64);

        /// <summary>A DWORD value of the plug-in's key; 0 when it is absent.</summary>
        internal static int GetPluginCount(string name)
        {
            object value;
            return GetLocalMachineRegistryString(UpdaterUtils.PluginKey, name, out value, RegistryView.Registry64) && value is int ? (int)value : 0;
        }

        /// <summary>The system setting plugin.spacecheck.minmb: when set, updates need a support partition of at least that many MB.</summary>
        public static bool IsSpaceCheckEnabled(out int minMB)
        {
            minMB = SysWinSettingsParser.GetInstace().GetIntValue("plugin.spacecheck.minmb", 0);
            return minMB > 0;
        }

        /// <summary>True when the system settings say agentservice.disabled.</summary>
        public static bool ShouldDisableAgentService()
        {
            return SysWinSettingsParser.GetInstace().GetBoolValue(SysSettingsConstants.AgentServiceDisableTag, false);
        }

        /// <summary>Reads a value (and its kind) under hive\key in the given view; false when the key or value is absent.</summary>
        public static bool GetRegistryInfo(RegistryHive hive, string key, string name, out object value, out RegistryValueKind kind, RegistryView view)
        {
            value = null;
            kind = RegistryValueKind.Unknown;
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
                using (RegistryKey subKey = baseKey.OpenSubKey(key))
                {
                    value = subKey?.GetValue(name);
                    if (value != null)
                        kind = subKey.GetValueKind(name);
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("GetRegistryInfo({0}, {1}) failed: {2}", key, name, ex.Message));
            }
            return value != null;
        }

        /// <summary>The bytes of a hex string ("0A1B..."); null when it is not one.</summary>
        public static byte[] HexStrToByte(string hex)
        {
            if (hex == null || hex.Length % 2 != 0)
                return null;
            try
            {
                return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>A new empty folder under the temp folder, its name starting with prefix.</summary>
        public static string GenerateRandomTempPath(string prefix)
        {
            string path = Path.Combine(Path.GetTempPath(), prefix + Path.GetRandomFileName());
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Copies a file (replacing it) or a folder with its content to dest, making the folders; throws when it can't.</summary>
        public static void copy_entry(string src, string dest)
        {
            if (Directory.Exists(src))
            {
                foreach (string file in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
                    copy_entry(file, Path.Combine(dest, file.Substring(src.TrimEnd(Path.DirectorySeparatorChar).Length + 1)));
                Directory.CreateDirectory(dest);
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dest)));
            File.Copy(src, dest, true);
        }

        /// <summary>Masks personal data before it is logged.</summary>
        public static class ObfuscateMsg
        {
            /// <summary>Keeps the first and last character of a user name and masks the rest.</summary>
            public static string ObfuscateUsername(string userName)
            {
                if (string.IsNullOrEmpty(userName))
                    return userName;
                if (userName.Length <= 2)
                    return new string('*', userName.Length);
                return userName[0] + new string('*', userName.Length - 2) + userName[userName.Length - 1];
            }

            /// <summary>Masks a Wi-Fi access point name (SSID) the same way.</summary>
            public static string ObfuscateAPname(string apName)
            {
                return ObfuscateUsername(apName);
            }
        }

        /// <summary>Shortcuts to the suite's logger (LogWrapper).</summary>
        public static class Log
        {
            public static void Error(string message)
            {
                LogWrapper.Logger.Error(message);
            }

            public static void Debug(string message)
            {
                LogWrapper.Logger.Debug(message);
            }

            public static void Info(string message)
            {
                LogWrapper.Logger.Info(message);
            }

            public static void Warn(string message)
            {
                LogWrapper.Logger.Warn(message);
            }

            public static void Warning(string message)
            {
                LogWrapper.Logger.Warn(message);
            }

            public static void Fatal(string message)
            {
                LogWrapper.Logger.Fatal(message);
            }
        }
    }
}
