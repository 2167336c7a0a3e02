using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Configuration;
using Torritix.Pla.P1.Common.Dto;
using Torritix.Pla.P1.Common.Fileutilities;
using Torritix.Pla.P1.MessageClient.Exceptions;
using System.Security.AccessControl;


namespace Torritix.Pla.P1.MessageClient
{
    /// <summary>
    /// Reads client settings from App.config first, then from Platinum.config, and falls back to
    /// the built-in defaults. Integer lookups never throw to callers. Only the folder path lookup
    /// throws.
    /// </summary>
    internal class SettingHelper
    {
        /// <summary>
        /// Default Schedular Interval value of 3 minutes
        /// </summary>
        private const int Default_MessageSchedularInterval = 180;

        /// <summary>
        /// Default profile refresh interval of 1 day
        /// </summary>
        private const int Default_ProfileRefereshInterval = 86400;

        /// <summary>
        /// Default Cleanup Interval Value of 16 minutes
        /// </summary>
        private const int Default_CleanupInterval = 240 * 4;

        /// <summary>
        /// Default profile expiration of 2 days
        /// </summary>
        private const int Default_ProfileExpiration = 172800;

        /// <summary>
        /// Default batch size of 25
        /// </summary>
        private const int Default_Batch_Size = 25;

        /// <summary>
        /// Default send threshold of 15 minutes
        /// </summary>
        private const int Default_Send_Threshold = 900;

        /// <summary>
        /// Default File name for profile
        /// </summary>
        private const string Platinum_Setting_Filename = "profile.xml";

        /// <summary>
        /// Serializes every opening of Platinum.config, both from GetIntegerValueFromConfig and
        /// from GetFolderPath.
        /// </summary>
        private static object _externalConfigLock = new object();

        // Indicate location where additional application settings can be defined off the standard app.config
        private const string ExternalConfigName = "Platinum.config";

        /// <summary>
        /// Default file extension for file transfer component
        /// </summary>
        private const string App_File_Ext = ".txt";

        /// <summary>
        /// Default Delayed start of processors by 60 seconds
        /// </summary>
        private const int Default_Platinum_Delayed_Start = 60;

        /// <summary>
        /// Platinum New Service Base URI
        /// </summary>
        private const string Default_WebSvc_GetEndpointInfo = "api/v{0}/GetEndpointInfo";

        /// <summary>
        /// Platinum Webservice API version
        /// </summary>
        private const string Api_Version = "2";

        /// <summary>
        /// Platinum Schema Version
        /// </summary>
        private const string Schema_Version = "1.0.0.0";

        /// <summary>
        /// Default DeadLetter threshold of 5
        /// </summary>
        private const int Default_DeadLetter_Threshold = 5;

        /// <summary>
        /// Returns true only when the folder exists, or can be created, and passes
        /// FileHelper.CheckPathAccess. A null, malformed or forbidden path, or any other exception,
        /// gives false instead of an exception.
        /// </summary>
        internal static bool CheckPath(string path)
        {
            try
            {
                //Folder Writablility check
                if (Directory.Exists(path))
                {
                    return FileHelper.CheckPathAccess(path);
                }
                else
                {
                    // Creating the folder is a side effect of the check. A configured folder that
                    // does not exist yet is made here rather than rejected.
                    Directory.CreateDirectory(path);
                    return FileHelper.CheckPathAccess(path);
                }
            }
            catch (System.Exception)
            {
                return false;
            }
         
        }

        /// <summary>
        /// Check whether file exists
        /// </summary>
        private static bool CheckFileExists(string fileName)
        {
            try
            {
                return FileHelper.FileExists(fileName);
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// An App.config value is used only if it parses as Int32. A missing or unparseable value
        /// falls through to Platinum.config. If neither yields a number, the default is returned.
        /// Zero and negative numbers are accepted as they are. Example: App.config "abc" and
        /// Platinum.config "300" gives 300.
        /// </summary>
        private static int GetIntegerValueFromConfig(string configurationName, int defaultValue)
        {
            int configValue = defaultValue;
            bool keyFound = false;
            try
            {
              
                // A failed TryParse sets configValue to 0, so keyFound, not configValue, decides
                // whether a value was read.
                if ((ConfigurationManager.AppSettings[configurationName] != null) 
                    && Int32.TryParse(ConfigurationManager.AppSettings[configurationName], out configValue))
                {
                    keyFound = true;
                }

                if (!keyFound)
                {
                    lock (_externalConfigLock)
                    {
                        var fileMap = new ExeConfigurationFileMap();
                        fileMap.ExeConfigFilename = ExternalConfigName;
                        // Unlike GetFolderPath, this does not check first that the file exists.
                        // Any failure opening it ends in the catch below and returns the default.
                        var config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

                        if ((config.AppSettings.Settings[configurationName] != null)
                            &&  (Int32.TryParse(config.AppSettings.Settings[configurationName].Value, out configValue)))
                        {
                            keyFound = true;
                        }
                    }
                }                

                // Needed because a failed TryParse in the second lookup has left configValue at 0
                // rather than the default.
                configValue = (keyFound) ? configValue : defaultValue;
            }
            catch (Exception ex)
            {
                // The error is traced and the default returned, so a bad config file never stops
                // the caller.
                Trace.TraceError("Get {0} error:{1}", configurationName, ex);
                configValue = defaultValue;
            }

            return configValue;
        }

        /// <summary>
        /// Gets folder path for the platinum installation
        /// First check in the executible config(App.config) for PlatinumFolderPath key, if exists and accessible, then use the value for path
        /// else check in Platinum.config for PlatinumFolderPath key, if exists and accessible, then use the value for path
        /// else, throw a FolderPathException
        /// </summary>
        /// <returns> Platinum Folder path</returns>
        internal static string GetFolderPath()
        {
            bool keyFound = false;
            string path = string.Empty;
           
            try
            {
                //Check for path in executable config (App.config)
                if (ConfigurationManager.AppSettings[Settings.PlatinumFolderPath] != null) 
                {
                    path = ConfigurationManager.AppSettings[Settings.PlatinumFolderPath];                    

                    // An App.config path that fails CheckPath is not used, but it stays in path.
                    // If Platinum.config has no usable key, the exception below reports that
                    // App.config value.
                    if (CheckPath(path))
                    {
                        keyFound = true;
                    }
                }

                //Check for path in Platinum.config
                if (!keyFound && CheckFileExists(ExternalConfigName))
                {
                    lock (_externalConfigLock)
                    {
                        var fileMap = new ExeConfigurationFileMap();
                        fileMap.ExeConfigFilename = ExternalConfigName;
                        var config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

                        // The null-conditional guards against the key being absent. The indexer
                        // returns null for a missing key.
                        if (config.AppSettings.Settings[Settings.PlatinumFolderPath]?.Value != null)
                        {
                            path = config.AppSettings.Settings[Settings.PlatinumFolderPath].Value;

                            if (CheckPath(path))
                            {
                                keyFound = true;
                            }
                        }
                    }
                }

                // An empty path means no key was found in either file. A non-empty path means a
                // key was found but could not be created or written. Both exceptions are caught
                // below and rewrapped, so callers only ever see FolderPathException.
                if (!keyFound)
                {
                    //If Path was found but path is not valid, throw exception                   
                    if (string.IsNullOrEmpty(path))
                    {
                        throw new FolderPathException("Platinum Folder Path (" + path + ") not available", new ArgumentNullException("Platinum Folder Path (" + path + ") not configured"));
                    }
                    else
                    {
                        throw new DirectoryNotFoundException("Platinum Folder Path (" + path + ") not accessible", new System.AccessViolationException("Platinum Folder Path(" + path + ") not accessible"));
                    }
                }
            }
            catch(System.Exception ex)
            {
                Trace.TraceError("GetFolderPath:{0}", ex);
                // Every failure in this method, including ones thrown above on purpose, leaves as
                // FolderPathException with the cause as inner exception.
                throw new FolderPathException("Platinum Folder Path configuration not available", ex);
            }

            return path;
        }

        /// <summary>
        /// Gets message Scheduler Interval from the executable config
        /// If the key is not found there it tries to read from Platinum.config else it returns default
        ///</summary>
        /// <returns></returns>
        internal static int GetMessageSchedulerIntervalInSeconds()
        {
            int scheduledInterval = 0;
            try
            {
                // GetIntegerValueFromConfig already returns the default on error. This catch only
                // keeps the result at the default if anything still throws.
                scheduledInterval = GetIntegerValueFromConfig(Settings.BatchSendInterval, Default_MessageSchedularInterval);
            }
            catch
            {
                scheduledInterval = Default_MessageSchedularInterval;
            }
            return scheduledInterval;
        }

        /// <summary>
        /// Gets message Profile refresh timer Interval from the executable config
        /// If the key is not found there it tries to read from Platinum.config else it returns default
        /// </summary>
        /// <returns></returns>
        internal static int GetProfileRefreshIntervalInSeconds()
        {
            int scheduledInterval = 0;
            try
            {
                scheduledInterval = GetIntegerValueFromConfig(Settings.ProfileRefereshInterval, Default_ProfileRefereshInterval);
            }
            catch
            {
                scheduledInterval = Default_ProfileRefereshInterval;
            }
            return scheduledInterval;
        }

        /// <summary>
        /// Gets sub folder name
        /// </summary>
        /// <param name="apiKey"></param>
        /// <returns> Sub folder name</returns>
        internal static string GetSubFolderName(string apiKey)
        {
            // The API key is used unchanged as the folder name, so each key gets its own
            // subfolder.
            return apiKey;
        }

        /// <summary>
        /// Gets Settings File name
        /// </summary>
        /// <returns> Settings File Name</returns>
        internal static string GetSettingsFileName()
        {
            return Platinum_Setting_Filename;
        }


        /// <summary>
        /// Gets Profile Refresh Threshold value from config
        /// </summary>
        /// <returns> Refresh Threshold</returns>
        internal static int GetProfileRefreshThresholdInSeconds()
        {
            int refreshThreshold = 0;

            try
            {
                refreshThreshold = GetIntegerValueFromConfig(Settings.ProfileExpiration, Default_ProfileExpiration);
            }
            catch
            {
                refreshThreshold = Default_ProfileExpiration;
            }

            return refreshThreshold;
        }

        /// <summary>
        /// Gets batch size from config
        /// </summary>
        /// <returns> Batch size</returns>
        internal static int GetBatchSize()
        {
            int batchSize = 0;
            try
            {
                batchSize = GetIntegerValueFromConfig(Settings.BatchSize, Default_Batch_Size);

                // Values are capped at Max_BatchSize but have no lower bound. Config 50 gives 30,
                // config 20 gives 20, and 0 or negative values pass through unchanged.
                if (batchSize > Max_BatchSize)
                    batchSize = Max_BatchSize;
            }
            catch
            {
                batchSize = Default_Batch_Size;
            }
            return batchSize;
        }

        /// <summary>
        /// Get File extention for TF component
        /// </summary>
        /// <returns></returns>
        internal static string GetApplicationFileExtention()
        {
            return App_File_Ext;
        }

        /// <summary>
        /// Gets send threshold value from config
        /// </summary>
        /// <returns>Send Threshold in seconds</returns>
        internal static int GetSendThresholdInSeconds()
        {
            int sendThres = 0;
            try
            {
                sendThres = GetIntegerValueFromConfig(Settings.SendThreshold, Default_Send_Threshold);
            }
            catch
            {
                sendThres = Default_Send_Threshold;
            }
            return sendThres;
        }

        /// <summary>
        /// Gets delayed start value from config
        /// </summary>
        /// <returns>Delayed start in seconds</returns>
        internal static int GetDelayedStartTimeInSeconds()
        {
            int delayedStart = 0;
            try
            {
                delayedStart = GetIntegerValueFromConfig(Settings.DelayedStart, Default_Platinum_Delayed_Start);
            }
            catch
            {
                delayedStart = Default_Platinum_Delayed_Start;
            }
            return delayedStart;
        }

        /// <summary>
        /// Gets Platinum API path
        /// </summary>
        /// <returns></returns>
        internal static string GetApiPath()
        {
            // Gives "api/v2/GetEndpointInfo" with Api_Version "2".
            return string.Format(Default_WebSvc_GetEndpointInfo, Api_Version);
        }

        /// <summary>
        /// Gets Schema Version
        /// </summary>
        /// <returns></returns>
        internal static string GetSchemaVersion()
        {
            return Schema_Version;
        }

        /// <summary>
        /// Reads the limit on stored messages, 1000 when the key is missing or unparseable. Unlike
        /// the batch size, no upper cap is applied.
        /// </summary>
        internal static int GetMaxStoredMessages()
        {
            int maxStoredMessages = 0;
            try
            {
                maxStoredMessages = GetIntegerValueFromConfig(Settings.MaxStoredMessages, Default_MaxMessages);
            }
            catch
            {
                maxStoredMessages = Default_MaxMessages;
            }
            return maxStoredMessages;
        }

        private const int Default_MaxMessages = 1000;
        /// <summary>
        /// Upper bound applied by GetBatchSize to whatever value was configured.
        /// </summary>
        private const int Max_BatchSize = 30;
    }
}
