using System;
using System.Collections.Generic;
using TelemetryWrapper.CoreData;

namespace TelemetryWrapper
{
    /// <summary>The configuration that TelemetryService.Init takes.</summary>
    public static class ConfigurationData
    {
        /// <summary>The P1 message client's web service (an http(s) address): environment variable SAR_TELEMETRY_URL.</summary>
        public const string EndPointSetting = "SAR_TELEMETRY_URL";

        /// <summary>The application's P1 API key: environment variable SAR_TELEMETRY_APIKEY.</summary>
        public const string ApiKeySetting = "SAR_TELEMETRY_APIKEY";

        /// <summary>The secret that signs the application's P1 messages: environment variable SAR_TELEMETRY_SECRET.</summary>
        public const string SecretKeySetting = "SAR_TELEMETRY_SECRET";

        /// <summary>
        /// Events are spooled in outFolderPath; lastPostedFileName names the record of the last posted events. The
        /// P1 client's address and keys come from the settings above; without them the backend is RENLABEX.
        /// </summary>
        public static IDictionary<string, string> GetConfigData(AppEnum app, string outFolderPath, string lastPostedFileName)
        {
            var configData = new Dictionary<string, string>
            {
                { TelemetryConstants.CONFIG_OUT_FOLDER_PATH, outFolderPath },
                { TelemetryConstants.CONFIG_LAST_POSTED_FILE_NAME, lastPostedFileName },
                { TelemetryConstants.CONFIG_MAX_EVENT_COUNT_NAME, TelemetryConstants.CONFIG_MAX_EVENT_COUNT_VALUE.ToString() },
                { TelemetryConstants.CONFIG_MAX_POST_EVENT_COUNT_NAME, TelemetryConstants.CONFIG_MAX_POST_EVENT_COUNT_VALUE.ToString() },
                { TelemetryConstants.APP_ENUM_NAME, app.ToString() },
            };
            AddSetting(configData, TelemetryConstants.CONFIG_WEB_SVC_END_POINT, EndPointSetting);
            AddSetting(configData, TelemetryConstants.CONFIG_API_KEY_NAME, ApiKeySetting);
            AddSetting(configData, TelemetryConstants.CONFIG_SECRET_KEY_NAME, SecretKeySetting);
            return configData;
        }

        private static void AddSetting(IDictionary<string, string> configData, string key, string setting)
        {
            string value = Environment.GetEnvironmentVariable(setting);
            if (!string.IsNullOrWhiteSpace(value))
            {
                configData[key] = value;
            }
        }
    }
}
