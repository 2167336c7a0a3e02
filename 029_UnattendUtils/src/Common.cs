/*
 * Null-tolerant string equality. Two nulls are equal, and a single null is unequal and logs a
 * warning. Otherwise the strings are compared with the given comparison, which defaults to
 * ignoring case under the current culture.
 */
using System;


namespace UnattendUtils
{
    public class Common
    {
        public static bool Equal(string first, string second, StringComparison comparison = StringComparison.CurrentCultureIgnoreCase, bool ignoreWhiteSpace = true)
        {
            if (first == null && second == null)
            {
                LogWrapper.Logger.Info("Common Equal, first and second are null.");
                return true;
            }
            if (first == null || second == null)
            {
                LogWrapper.Logger.Warn("Common Equal, first or second is null.");
                return false;
            }

            if (!ignoreWhiteSpace)
            {
                return first.Equals(second, comparison);
            }

            // The default path trims both strings, so " abc" equals "ABC ".
            return first.Trim().Equals(second.Trim(), comparison);
        }
    }
}
