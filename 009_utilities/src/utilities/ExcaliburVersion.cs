using System;
using System.Linq;

namespace utilities
{
    /// <summary>
    /// A Service OS version: dotted numbers, as many as the manifest gives (a four-part version with its build
    /// number appended has five, which System.Version can't hold).
    /// </summary>
    public class ExcaliburVersion
    {
        private readonly int[] parts;

        /// <summary>Parses "4.2.0.12.3456"; throws FormatException (or ArgumentNullException) when it is not such a version.</summary>
        public ExcaliburVersion(string version)
        {
            if (version == null)
                throw new ArgumentNullException(nameof(version));
            parts = version.Trim().Split('.').Select(p => int.Parse(p, System.Globalization.NumberStyles.None)).ToArray();
        }

        public override string ToString()
        {
            return string.Join(".", parts);
        }
    }
}
