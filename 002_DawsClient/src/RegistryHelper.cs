namespace DawsClient
{
    using System;
    using Microsoft.Win32;
    using utilities;

    public class RegistryHelper
    {
        public const string AppName = "SARemediation";
        public const string ManufacturerName = "Torritix";

        private static readonly RegistryKey DefaultBaseKey = Registry.LocalMachine;
        /// <summary>
        /// Settings live under
        /// HKEY_LOCAL_MACHINE\SOFTWARE\&lt;ManufacturerName&gt;\&lt;AppName&gt;. Writing there
        /// normally needs administrative rights.
        /// </summary>
        private static readonly string DefaultSubKey = string.Format("SOFTWARE\\{0}\\{1}", ManufacturerName, AppName);

        /// <summary>
        /// Ensures that the default subkey exists. If it doesn't already exist, it WILL be created
        /// </summary>
        private static void EnsureDefaultSubKeyExists()
        {
            // The read-only probe comes first, so a process that can read but not write does not
            // fail when the key already exists.
            try
            {
                using (var defaultSubKey = DefaultBaseKey.OpenSubKey(DefaultSubKey))
                {
                    if (defaultSubKey != null)
                    {
                        return;
                    }
                }

                // Write access is requested only when the key is missing. Any exception in this
                // method is caught and not rethrown, so callers carry on and meet the missing key
                // themselves.
                using (var defaultSubKey = DefaultBaseKey.OpenSubKey(DefaultSubKey, true))
                {
                    if (defaultSubKey == null)
                    {
                        DefaultBaseKey.CreateSubKey(DefaultSubKey);
                    }
                }
            }
            catch (Exception ex)
            {
                string.Format("Error ensuring that default registry settings key exists: {0} (user: {1})", ex.Message, Environment.UserName);
            }
        }

        /// <summary>
        /// Determines whether the specified setting exists in the registry
        /// </summary>
        /// <param name="settingName"></param>
        /// <returns></returns>
        public static bool SettingExists(string settingName)
        {
            // Does not create the key; a missing key just reports false.
            return ValueExists(DefaultBaseKey, DefaultSubKey, settingName);
        }

        /// <summary>
        /// Saves the specified settings value to the registry subkey
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="settingValue"></param>
        public static void SaveSetting(string settingName, string settingValue)
        {
            EnsureDefaultSubKeyExists();
            // If the key still can't be opened, subkey is null and SetValue throws inside the try.
            // That logs the error and returns without saving.
            using (RegistryKey subkey = DefaultBaseKey.OpenSubKey(DefaultSubKey, true))
            {
                try
                {
                   subkey.SetValue(settingName, settingValue, RegistryValueKind.String);
                }
                catch (Exception e)
                {
                    Utils.Log.Error(string.Format("SaveSetting():settingName={0}, settingValue={1} Exception on saving setting:{2}", settingName, settingValue, e));
                }
            }
        }

        /// <summary>
        /// Saves the specified settings value to the registry subkey
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="settingValue"></param>
        public static void SaveSetting(string settingName, int settingValue)
        {
            EnsureDefaultSubKeyExists();
            using (RegistryKey subkey = DefaultBaseKey.OpenSubKey(DefaultSubKey, true))
            {
                try
                {
                    // Stored as a DWORD so GetSetting(string, int) can unbox it straight back to
                    // int.
                    subkey.SetValue(settingName, settingValue, RegistryValueKind.DWord);
                }
                catch (Exception e)
                {
                    Utils.Log.Error(string.Format("SaveSetting():settingName={0}, settingValue={1} Exception on saving setting:{2}", settingName, settingValue, e));
                }
            }
        }

        /// <summary>
        /// Saves the specified settings value to the registry subkey
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="settingValue"></param>
        public static void SaveSetting(string settingName, DateTime settingValue)
        {
            // Only the date part is kept and the time of day is lost. GetSetting(string, DateTime)
            // expects exactly this 8-digit layout.
            EnsureDefaultSubKeyExists();
            using (RegistryKey subkey = DefaultBaseKey.OpenSubKey(DefaultSubKey, true))
            {
                try
                {
                    // Save as YYYYMMDD.
                    subkey.SetValue(settingName, settingValue.ToString("yyyyMMdd"), RegistryValueKind.String);
                }
                catch (Exception e)
                {
                    Utils.Log.Error(string.Format("SaveSetting():settingName={0}, settingValue={1} Exception on saving setting:{2}", settingName, settingValue, e));
                }
            }
        }

        /// <summary>
        /// Gets the setting value from the registry or the specified default if the setting doesn't yet exist
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="defaultValue"></param>
        public static string GetSetting(string settingName, string defaultValue)
        {
            EnsureDefaultSubKeyExists();
            // A null default becomes empty, so this overload never returns null.
            if (defaultValue == null)
            {
                defaultValue = "";
            }

            using (RegistryKey subkey = DefaultBaseKey.OpenSubKey(DefaultSubKey))
            {
                try
                {
                    if (subkey != null)
                    {
                        // A value stored as another kind, such as a DWORD, fails the string cast.
                        // The exception is logged and the default returned.
                        string result = (string)subkey.GetValue(settingName);
                        if (result != null)
                            return result;
                    }
                }
                catch (Exception e)
                {
                    Utils.Log.Error(string.Format("GetSetting():settingName={0}, defaultValue={1} Exception on getting setting:{2}", settingName, defaultValue, e));
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets the setting value from the registry or the specified default if the setting doesn't yet exist
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="defaultValue"></param>
        public static int GetSetting(string settingName, int defaultValue)
        {
            EnsureDefaultSubKeyExists();

            using (RegistryKey subkey = DefaultBaseKey.OpenSubKey(DefaultSubKey))
            {
                try
                {
                    if (subkey != null)
                    {
                        // A missing value returns the default. A value that is not a boxed int,
                        // such as a string, fails the cast and also ends at the default after
                        // logging.
                        return (int)subkey.GetValue(settingName, defaultValue);
                    }
                }
                catch (Exception e)
                {
                    Utils.Log.Error(string.Format("GetSetting():settingName={0}, defaultValue={1} Exception on getting setting:{2}", settingName, defaultValue, e));
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets the setting value from the registry or the specified default if the setting doesn't yet exist
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="defaultValue"></param>
        public static DateTime GetSetting(string settingName, DateTime defaultValue)
        {
            EnsureDefaultSubKeyExists();

            using (RegistryKey subkey = DefaultBaseKey.OpenSubKey(DefaultSubKey))
            {
                try
                {
                    if (subkey != null)
                    {
                        // Expects the yyyyMMdd string written by SaveSetting; characters after the
                        // eighth are ignored. A missing value, a shorter string or an impossible
                        // month or day throws, is logged, and gives the default.
                        string settingValue = (string)subkey.GetValue(settingName);
                        int year = Int32.Parse(settingValue.Substring(0, 4));
                        int month = Int32.Parse(settingValue.Substring(4, 2));
                        int day = Int32.Parse(settingValue.Substring(6, 2));
                        return new DateTime(year, month, day);
                    }
                }
                catch (Exception e)
                {
                    Utils.Log.Error(string.Format("GetSetting():settingName={0}, defaultValue={1} Exception on getting setting:{2}", settingName, defaultValue, e));
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets the registry setting value for the specified base key path, subkey path, and value name.
        /// If the subkey can not be found, null will be returned.
        /// </summary>
        /// <param name="baseKey"></param>
        /// <param name="subKey"></param>
        /// <param name="valueName"></param>
        /// <returns></returns>
        public static object GetValue(RegistryKey baseKey, string subKey, string valueName)
        {
            // OpenSubKey sits outside the try, so its exceptions reach the caller; only failures
            // while reading the value are logged. A missing subkey returns null.
            using (RegistryKey key = baseKey.OpenSubKey(subKey))
            {
                try
                {
                    if (key != null)
                    {
                        var result = key.GetValue(valueName);
                        return result;
                    }
                }
                catch (Exception e)
                {
                    Utils.Log.Error(string.Format("GetSetting():baseKey={0}, subKey={1}, valueName={2} Exception on getting setting:{3}", baseKey, subKey, valueName, e));
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the registry setting value for the specified key path, and value name.
        /// If the subkey can not be found, null will be returned.
        /// </summary>
        public static object GetValue(string key, string valueName)
        {
            // The 64-bit view is tried first and the 32-bit view only when that open fails, so a
            // key present in both views is read from the 64-bit one. A name without a known root
            // or a subkey yields null.
            try
            {
                // Unfortunately, Registry.GetValue doesn't use wow6432 node, so we have to open it separately, first as 64bit, then if it doesn't exist, as 32bit
                var rkey =
                    RegistryFake4.GetKeyFromKeyName(key, RegistryFake4.RegistryView.Registry64, false) ??
                    RegistryFake4.GetKeyFromKeyName(key, RegistryFake4.RegistryView.Registry32, false);

                if (rkey != null)
                    return rkey.GetValue(valueName);
            }
            catch (Exception e)
            {
                Utils.Log.Error(string.Format("GetSetting():key={0}, valueName={1}, Exception on getting setting:{2}", key, valueName, e));
            }
            return null;
        }

        /// <summary>
        /// Determines whether the specified registry value name exists under the subkey
        /// </summary>
        /// <param name="baseKey"></param>
        /// <param name="subKey"></param>
        /// <param name="valueName"></param>
        /// <returns></returns>
        public static bool ValueExists(RegistryKey baseKey, string subKey, string valueName)
        {
            // Nothing here is caught; registry exceptions reach the caller.
            using (RegistryKey key = baseKey.OpenSubKey(subKey))
            {
                if (key != null && key.GetValue(valueName) != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns True if the System is in Audit Mode, False OTW.
        /// </summary>
        /// <returns></returns>
        public static bool SystemIsInAuditMode()
        {
            var imageState = RegistryHelper.GetValue(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Setup\State", "ImageState");

            // A missing value or any state other than "IMAGE_STATE_COMPLETE" counts as audit mode.
            if (imageState == null || ((string) imageState != "IMAGE_STATE_COMPLETE"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns True if the System is in OOBE, False OTW.
        /// NOTE: the OOBE 'OOBEInProgress': 0=Not in OOBE, 1=in OOBE; there is also 'SetupPhase':9=Complete, 11=InOOBE
        /// </summary>
        /// <returns></returns>
        public static bool SystemOobeIsInProgress()
        {
            var oobeInProgress = RegistryHelper.GetValue(Registry.LocalMachine, @"SYSTEM\Setup", "OOBEInProgress");

            // Only a value of exactly 1 counts; a missing value means not in OOBE.
            if (oobeInProgress != null && ((int) oobeInProgress == 1))
            {
                return true;
            }

            return false;
        }
    }
}
