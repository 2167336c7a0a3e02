using System;
using System.Collections.Specialized;
using System.IO;

namespace utilities
{
    /// <summary>
    /// Registry reads, including the offline hives of a Windows installation that is not the running one.
    /// </summary>
    public static class RegistryHelper
    {
        private const string OfflineSoftwareHive = @"Windows\System32\Config\SOFTWARE";

        /// <summary>
        /// Reads the named values of a key in the SOFTWARE hive of the Windows installed on osPartition.
        /// Never throws: values that can't be read are absent from the result.
        /// </summary>
        public static StringDictionary QueryItemsValuesFromOfflineRegistrySafely(string osPartition, string keyPath, string[] valueNames)
        {
            var values = new StringDictionary();
            try
            {
                var hive = new Registry_Utilities(Path.Combine(osPartition, OfflineSoftwareHive));
                if (hive.LoadHive())
                {
                    foreach (string name in valueNames)
                        values[name] = hive.GetKeyValue(keyPath, name);
                }
                else
                {
                    LogWrapper.Logger.Warn("QueryItemsValuesFromOfflineRegistrySafely: no hive loaded from " + osPartition);
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("QueryItemsValuesFromOfflineRegistrySafely failed: " + ex.Message);
            }
            return values;
        }

        // Where LoadOfflineHive loads a hive: HKEY_USERS\OfflineTempHiveRoot.
        private const string OfflineHiveKey = @"HKU\OfflineTempHiveRoot";

        /// <summary>Loads the hive file under HKEY_USERS\OfflineTempHiveRoot (reg load); false when it can't.</summary>
        public static bool LoadOfflineHive(string hiveFile)
        {
            return File.Exists(hiveFile) && RunReg($"load {OfflineHiveKey} \"{hiveFile}\"");
        }

        /// <summary>Unloads the hive that LoadOfflineHive loaded, writing its changes back.</summary>
        public static bool UnLoadOfflineHive()
        {
            return RunReg("unload " + OfflineHiveKey);
        }

        private static bool RunReg(string arguments)
        {
            try
            {
                return ProcessHelper.LaunchApp(Path.Combine(Environment.SystemDirectory, "reg.exe"), arguments, 60) == 0;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("reg " + arguments + " failed: " + ex.Message);
                return false;
            }
        }
    }
}
