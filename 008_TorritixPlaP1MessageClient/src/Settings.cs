using System.Linq;

namespace Torritix.Pla.P1.MessageClient
{
    /// <summary>
    /// Names of the configuration keys. Each name is looked up first in App.config, then in
    /// Platinum.config. All keys except PlatinumFolderPath must parse as Int32, otherwise their
    /// default applies; MaxStoredMessages falls back to 1000. The intervals and thresholds are read
    /// as seconds. The folder given by PlatinumFolderPath is created if it is missing. The fields
    /// are static but not readonly, so assigning one at runtime changes which key every later
    /// lookup reads.
    /// </summary>
    internal class Settings
    {
        /// <summary>
        /// The configuration key that library will try to read this value from in application configuration 
        /// and/or the Platinum.config
        /// 
        /// Value needs to be a valid path within the context of the software
        /// </summary>
        internal static string PlatinumFolderPath = "PlatinumFolderPath";

        /// <summary>
        /// The configuration key that library will try to read this value from in application configuration 
        /// and/or the Platinum.config
        /// 
        /// This key represents the Message Scheduler interval based on which the messages are sent
        /// Default value of 3 minutes is considered when the value is not found in config
        /// </summary>
        internal static string BatchSendInterval = "BatchSendIntervalInSeconds";

        /// <summary>
        /// The configuration key that library will try to read this value from in application configuration 
        /// and/or the Platinum.config
        /// 
        /// This key represents the Profile Refresh interval based on which the profile is refreshed
        /// Default value of 1 day is considered when the value is not found in config
        /// </summary>
        internal static string ProfileRefereshInterval = "ProfileRefereshIntervalInSeconds";

        /// <summary>
        /// The configuration key that library will try to read this value from in application configuration 
        /// and/or the Platinum.config
        /// 
        /// This key represents the Profile's last refreshed timestamp's expiration threshold in seconds
        /// Default value of 2 day is considered when the value is not found in config
        /// </summary>
        internal static string ProfileExpiration = "ProfileExpirationInSeconds";

        /// <summary>
        /// The configuration key that library will try to read this value from in application configuration 
        /// and/or the Platinum.config
        /// 
        /// This key represents the batch size to be sent to Platinum
        /// Default value of 25 is considered when the value is not found in config
        /// </summary>
        internal static string BatchSize = "BatchSize";

        /// <summary>
        /// The configuration key that library will try to read this value from in application configuration 
        /// and/or the Platinum.config
        /// 
        /// This key represents the Message's last failed timestamp expiration threshold in seconds
        /// Default value of 15 minutes is considered when the value is not found in config
        /// </summary>       
        internal static string SendThreshold = "SendThresholdInSeconds";

        /// <summary>
        /// The configuration key that library will try to read this value from in application configuration 
        /// and/or the Platinum.config
        /// 
        /// This key represents the Platinum's Delayed start in seconds
        /// Default value of 60 seconds
        /// </summary>       
        internal static string DelayedStart= "DelayedStartInSeconds";

        /// <summary>
        /// Maximum limit on the number of messages stored on the client.
        /// </summary>
        internal static string MaxStoredMessages = "MaxStoredMessages";
    }   
}
