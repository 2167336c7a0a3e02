/*
 * A plain name/value string pair, with no validation on either.
 */
using System.Xml.Serialization;

namespace utilities
{
    public class Settings
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
