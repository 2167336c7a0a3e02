/*
 * Wraps an offline registry hive file that is parsed by an external library, aliased so its
 * Registry namespace stays separate. Callers construct it with a hive path, call LoadHive, and
 * then read keys and values by path.
 */
extern alias OfflineRegistry;
using System.Collections.Generic;
using System.IO;
using OfflineRegistry::Registry;
using OfflineRegistry::Registry.Abstractions;

namespace utilities
{
    public class Registry_Utilities
    {
        private RegistryHive _registryhive;

        /// <summary>
        /// A path that does not name an existing file leaves the hive null, which LoadHive then
        /// reports as false.
        /// </summary>
        public Registry_Utilities(string hivepath)
        {
            if (File.Exists(hivepath))
                _registryhive = new RegistryHive(hivepath);
            else
                _registryhive = null;
        }

        public bool LoadHive()
        {
            return _registryhive != null && _registryhive.ParseHive();
        }

        /// <summary>
        /// Returns the data of the first value whose name matches case-sensitively, as text; a
        /// missing key or value gives the empty string, which cannot be told apart from a value
        /// with empty data.
        /// </summary>
        public string GetKeyValue(string keyPath, string valueName)
        {
            var key = _registryhive.FindKey(keyPath);
            if (key == null) return string.Empty;
            foreach (var kv in key.Values)
                if (kv.ValueName.Equals(valueName))
                    return kv.ValueData.ToString();
            return string.Empty;
        }

        /// <summary>
        /// Does the same lookup as GetKeyValue but returns the library's value object, or null when
        /// the key or value is missing.
        /// </summary>
        public KeyValue GetKeyValueAsObject(string keyPath, string valueName)
        {
            var key = _registryhive.FindKey(keyPath);
            if (key == null) return null;
            foreach (var kv in key.Values)
                if (kv.ValueName.Equals(valueName))
                    return kv;
            return null;
        }

        /// <summary>
        /// Passes the path straight to the library's FindKeySubset and returns its list unchanged.
        /// </summary>
        public List<RegistryKey> GetAllKeyValues(string keyPath)
        {
            return _registryhive.FindKeySubset(keyPath);
        }
    }
}
