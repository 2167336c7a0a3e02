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

        /// <summary>Parses version; false (and null) when it is not a dotted-number version.</summary>
        public static bool TryParse(string version, out ExcaliburVersion result)
        {
            try
            {
                result = new ExcaliburVersion(version);
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentNullException || ex is OverflowException)
            {
                result = null;
                return false;
            }
        }

        /// <summary>Compares part by part; a missing part counts as 0 (4.2.0 equals 4.2.0.0). Any version is greater than null.</summary>
        public int CompareTo(ExcaliburVersion other)
        {
            if (other == null)
                return 1;
            for (int i = 0; i < Math.Max(parts.Length, other.parts.Length); i++)
            {
                int diff = (i < parts.Length ? parts[i] : 0).CompareTo(i < other.parts.Length ? other.parts[i] : 0);
                if (diff != 0)
                    return diff;
            }
            return 0;
        }

        public override string ToString()
        {
            return string.Join(".", parts);
        }
    }
}
