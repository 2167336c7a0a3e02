namespace utilities
{
    /// <summary>A name and its value, as telemetry events carry them (key parameters, last status fields).</summary>
    public class KeyPair
    {
        public KeyPair()
        {
        }

        public KeyPair(string key, string value)
        {
            Key = key;
            Value = value;
        }

        /// <summary>A status parameter with the value it has until it first changes (then nothing is to report).</summary>
        public KeyPair(string key, string value, string defaultValue) : this(key, value)
        {
            DefaultValue = defaultValue;
        }

        public string Key { get; set; }

        public string Value { get; set; }

        public string DefaultValue { get; set; }
    }
}
