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
    }
}
