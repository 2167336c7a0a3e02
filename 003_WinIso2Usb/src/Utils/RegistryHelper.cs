/*
 * Reads and writes this application's settings as named values under one key in
 * HKEY_LOCAL_MACHINE, whose path is built from a fixed vendor folder and the running assembly's
 * name. Each typed GetSetting and SaveSetting overload first calls EnsureDefaultSubKeyExists, then
 * opens the key read-only for reads or writable for writes, and disposes it after the single value
 * operation. Exceptions from each value operation are caught, logged and turned into the default
 * value or a silent return. The named getters near the end wrap GetSetting with fixed value names
 * and defaults, turning 0/1 DWORDs into booleans.
 */
using Microsoft.Win32;
using System;
using System.Reflection;

namespace WinIso2Usb.Utils
{
    public static class RegistryHelper
    {
        static readonly RegistryKey DefaultBaseKey = Registry.LocalMachine;
        /// <summary>
        /// The entry assembly can be null when the code is not started from a managed executable,
        /// so the executing assembly's name is used instead.
        /// </summary>
        static readonly String AppName = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name;

        const String ManufacturerName = "Torritix";
        /// <summary>
        /// Yields SOFTWARE\&lt;vendor&gt;\&lt;AppName&gt;, for example
        /// SOFTWARE\&lt;vendor&gt;\WinIso2Usb when the entry assembly is named WinIso2Usb.
        /// </summary>
        static readonly String DefaultSubKey = String.Format("SOFTWARE\\{0}\\{1}", ManufacturerName, AppName);

        /// <summary>
        /// The read-only probe comes first so that an existing key never needs write access;
        /// creating the key under LocalMachine needs write rights, and any exception here is
        /// swallowed, so callers continue whether or not the key exists.
        /// </summary>
        static void EnsureDefaultSubKeyExists()
        {
            try
            {
                using (RegistryKey rk = DefaultBaseKey.OpenSubKey(DefaultSubKey))
                {
                    if (rk != null) return;
                }
                using (RegistryKey rk = DefaultBaseKey.OpenSubKey(DefaultSubKey,true))
                {
                    if (rk == null)
                        DefaultBaseKey.CreateSubKey(DefaultSubKey);
                }
            }
            catch (Exception ex)
            {
                string.Format("Error ensuring that default registry settings key exists: {0} (user: {1})", ex.Message, Environment.UserName);
            }
        }

        /// <summary>
        /// If the key still cannot be opened, rk is null and SetValue throws inside the try, so the
        /// failure is logged and the method returns normally.
        /// </summary>
        public static void SaveSetting(String settingName, String settingValue)
        {
            EnsureDefaultSubKeyExists();
            // OpenSubKey(DefaultSubKey, true) => open registry key in writable mode
            using (RegistryKey rk = DefaultBaseKey.OpenSubKey(DefaultSubKey, true))
            {
                try
                {
                    rk.SetValue(settingName, settingValue, RegistryValueKind.String);
                }
                catch (Exception ex)
                {
                    LogWrapper.Logger.Error(String.Format("SaveSetting():settingName={0}, settingValue={1} " +
                                                "Exception on saving setting:{2}",
                                                settingName, settingValue, ex));
                }
            }
        }

        public static void SaveSetting(String settingName, int settingValue)
        {
            EnsureDefaultSubKeyExists();
            // OpenSubKey(DefaultSubKey, true) => open registry key in writable mode
            using (RegistryKey rk = DefaultBaseKey.OpenSubKey(DefaultSubKey, true))
            {
                try
                {
                    // Stored as a DWORD so that GetSetting(String, int) can read it back with a
                    // plain int cast.
                    rk.SetValue(settingName, settingValue, RegistryValueKind.DWord);
                }
                catch (Exception ex)
                {
                    LogWrapper.Logger.Error(String.Format("SaveSetting():settingName={0}, settingValue={1} " +
                                                "Exception on saving setting:{2}",
                                                settingName, settingValue, ex));
                }
            }
        }

        public static String GetSetting(String settingName, String defaultValue)
        {
            EnsureDefaultSubKeyExists();
            // A null default becomes an empty string, so string getters such as GetServerURL
            // return "" rather than null when the value is missing.
            if (defaultValue == null) defaultValue = "";
            // OpenSubKey(DefaultSubKey) => open registry key in read-only mode
            using (RegistryKey rk = DefaultBaseKey.OpenSubKey(DefaultSubKey))
            {
                try
                {
                    if (rk != null)
                    {
                        // A value stored with a non-string kind, such as a DWORD, makes this cast
                        // throw; the exception is logged and the default is returned.
                        String value = (String)rk.GetValue(settingName);
                        if (value != null ) return value;
                    }
                }
                catch (Exception ex)
                {
                    LogWrapper.Logger.Error(String.Format("GetSetting():settingName={0}, defaultValue={1} " +
                                                "Exception on getting setting:{2}",
                                                settingName, defaultValue, ex));
                }
            }
            return defaultValue;
        }

        public static int GetSetting(String settingName, int defaultValue)
        {
            EnsureDefaultSubKeyExists();
            // OpenSubKey(DefaultSubKey) => open registry key in read-only mode
            using (RegistryKey rk = DefaultBaseKey.OpenSubKey(DefaultSubKey))
            {
                try
                {
                    if (rk != null)
                    {
                        // GetValue returns defaultValue when the name is absent; a value stored as
                        // a string makes the int cast throw, which falls through to the default.
                        return (int)rk.GetValue(settingName, defaultValue);
                    }
                }
                catch (Exception ex)
                {
                    LogWrapper.Logger.Error(String.Format("GetSetting():settingName={0}, defaultValue={1} " +
                                                "Exception on getting setting:{2}",
                                                settingName, defaultValue, ex));
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Unlike the getters, this does not create the key first, so it returns false when the
        /// whole key is missing.
        /// </summary>
        public static bool CheckIfKeyExists(String settingName)
        {
            // OpenSubKey(DefaultSubKey) => open registry key in read-only mode
            bool keyExist = false;
            using (RegistryKey rk = DefaultBaseKey.OpenSubKey(DefaultSubKey))
            {
                try
                {
                    if ((rk != null) && (rk.GetValue(settingName) != null))
                    {
                        keyExist = true;
                    }
                }
                catch (Exception ex)
                {
                    LogWrapper.Logger.Error(String.Format("GetSetting():settingName={0}," +
                                                "Exception on getting setting:{1}",
                                                settingName, ex));
                }
            }
            return keyExist;
        }

        public static string GetServerURL()
        {
            return GetSetting("ServerUrl", null);
        }

        public static bool GetServerURLEnabled()
        {
            // Only a stored 1 counts as enabled; 0, 2 or a missing value all give false.
            return GetSetting("Enable", 0) == 1 ? true : false;
        }
        public static bool GetStagingFlag()
        {
            
            return GetSetting("IsStaging", 0) == 1 ? true : false;
        }

        public static string GetStagingVersion()
        {
            return GetSetting("StagingVerison", null);
        }

        public static string GetBIOSId()
        {
            return GetSetting("BiosId", null);
        }

        public static string GetOSCode()
        {
            return GetSetting("OSCode", null);
        }

        public static string GetOSSubCode()
        {
            return GetSetting("OSSubCode", null);
        }

        public static string GetOSLanguage()
        {
            return GetSetting("OSLanguage", null);
        }

        public static bool GetUseFullEAPIFlag()
        {
            // The default here is 1, so this flag is true when the value has never been written,
            // unlike the other flags.
            return GetSetting("UseFullEAPI", 1) == 1 ? true : false;
        }

        public static string GetLocalUSBKEYPath()
        {
            return GetSetting("LocalUSBKeyPath", null);
        }
        public static bool GetPrivacyConsentFlag()
        {
            return GetSetting("PrivacyConsent", 0) == 1 ? true : false;
        }

        public static string GetOSBuildVersion()
        {
            string buildversion = string.Empty;
            string registryKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            string ubr = @"UBR";
            // Reads the Windows update build revision from the system's own key, not from the
            // application's settings key.
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(registryKey))
            {
                try
                {
                    if (rk != null)
                    {
                        // A missing UBR value makes GetValue return null, so ToString throws; the
                        // error is logged and the empty string is returned.
                        buildversion = rk.GetValue(ubr).ToString();
                    }
                }
                catch (Exception ex)
                {
                    LogWrapper.Logger.Error(String.Format("GetOSBuildVersion():Exception on getting setting:{0}",
                                                ex));
                }
            }
            return buildversion;
          
        }

    }
}
