/*
 * Holds shared constants: a timestamp format pattern, configuration key names, default limits,
 * identifiers and server addresses used across the telemetry wrapper.
 */
namespace TelemetryWrapper
{
    public class TelemetryConstants
    {
        /// <summary>
        /// The pattern uses a 24-hour clock with millisecond precision and carries no time-zone
        /// marker.
        /// </summary>
        public const string DATA_FORMAT = "yyyy-MM-dd HH:mm:ss.fff";

        // Platinum configuration data id
        public const string CONFIG_API_KEY_NAME = "apikey";
        /// <summary>
        /// These key names match the copies declared in PlatinumHelper, which reads its dictionary
        /// with those copies, so both sets must stay the same.
        /// </summary>
        public const string CONFIG_SECRET_KEY_NAME = "secretKey";
        public const string CONFIG_WEB_SVC_END_POINT = "webSvcEndPoint";
        public const string CONFIG_OUT_FOLDER_PATH = "outFolderPath";
        public const string CONFIG_LAST_POSTED_FILE_NAME = "lastPostedFileName";
        public const string CONFIG_PROXY = "proxy";
        public const string CONFIG_TIME_OUT_INTERVAL = "timeOutInterval";

        // RENLABEX CID id
        public const string APP_ENUM_NAME = "APP_ENUM_NAME";

        // Max supported client data file count
        public const string CONFIG_MAX_EVENT_COUNT_NAME = "maxEventCount";
        public const int CONFIG_MAX_EVENT_COUNT_VALUE = 5000;

        // Max supported server transaction file count
        public const string CONFIG_MAX_POST_EVENT_COUNT_NAME = "maxPostEventCount";
        public const int CONFIG_MAX_POST_EVENT_COUNT_VALUE = 50;

        public const string CLIENT_EXCALIBUR_APP_ID = "00000000-0000-0000-0000-000000000000";

        public const string PLUGIN_ID = "00000000-0000-0000-0000-000000000000";

        public const string PLUGIN_VERSION = "1.0.0";

        public const string PRODUCT_NAME = "Excalibur";

        public const string DMF_STAGING_SERVER_URL = "https://svt-coresvcs.example";

        public const string ASTRA_STAGING_SERVER_URL = "https://agent.api.astra-stage.example/";
    }
}
