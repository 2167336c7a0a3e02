using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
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

        /// <summary>True on a Cyberel (formerly Alware) branded system: its BIOS version string says so.</summary>
        public static bool IsCyberel()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SystemDescriptionKey))
                {
                    string[] systemBios = key?.GetValue(SystemBiosVersionValue) as string[];
                    return systemBios != null && systemBios.Length > 0 &&
                        (systemBios[0].StartsWith("ALWARE", StringComparison.CurrentCultureIgnoreCase) ||
                         systemBios[0].StartsWith("CYBEREL", StringComparison.CurrentCultureIgnoreCase));
                }
            }
            catch (Exception ex)
            {
                Log.Error("IsCyberel failed: " + ex.Message);
                return false;
            }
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

        private static string ToHex(byte[] hash)
        {
            return BitConverter.ToString(hash).Replace("-", "");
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
        }

        /// <summary>Shortcuts to the suite's logger (LogWrapper).</summary>
        public static class Log
        {
            public static void Error(string message)
            {
                LogWrapper.Logger.Error(message);
            }
        }
    }
}
