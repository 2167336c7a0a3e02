namespace Mailbox
{
    using System;

    /// <summary>
    /// The time zone as the mailbox stores it: the string form of TimeZoneInfo (TimeZoneInfo.ToSerializedString).
    /// </summary>
    public static class TimeZoneSARemediation
    {
        /// <summary>The stored string of a time zone; empty when none is set.</summary>
        public static string GenSerializedString(TimeZoneInfo timeZone)
        {
            return timeZone == null ? string.Empty : timeZone.ToSerializedString();
        }

        /// <summary>The time zone from its stored string; null when the string is empty or not a time zone.</summary>
        public static TimeZoneInfo FromSerializedString(string serialized)
        {
            if (string.IsNullOrEmpty(serialized))
            {
                return null;
            }

            try
            {
                return TimeZoneInfo.FromSerializedString(serialized);
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("TimeZoneSARemediation.FromSerializedString failed: " + e.Message);
                return null;
            }
        }
    }
}
