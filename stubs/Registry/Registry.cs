// Plain stand-in for the offline registry-hive parser (namespaces Registry and Registry.Abstractions) that
// utilities.Registry_Utilities reads an offline Windows hive file (Windows\System32\Config\SOFTWARE) with.
// The parser is not served by a package registry. This stand-in opens the hive file and says that it can't
// parse it: ParseHive returns false, and Registry_Utilities' callers take their "hive not loaded" path.
using System.Collections.Generic;
using System.IO;
using Registry.Abstractions;

namespace Registry
{
    public class RegistryHive
    {
        public RegistryHive(string hivePath)
        {
            if (!File.Exists(hivePath))
                throw new FileNotFoundException("Hive file not found", hivePath);
        }

        /// <summary>Parses the hive; this stand-in parses nothing and returns false.</summary>
        public bool ParseHive() => false;

        public RegistryKey FindKey(string keyPath) => null;

        public List<RegistryKey> FindKeySubset(string keyPath) => new List<RegistryKey>();
    }
}

namespace Registry.Abstractions
{
    public class RegistryKey
    {
        public List<KeyValue> Values { get; } = new List<KeyValue>();
    }

    public class KeyValue
    {
        public string ValueName { get; set; }
        public object ValueData { get; set; }
    }
}
