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

        public string Key { get; set; }

        public string Value { get; set; }
    }
}
