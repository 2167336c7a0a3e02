/*
 * Sets up and owns one message-queue client that posts telemetry events, and tracks the folder
 * where events are written. Init must run first: under a static lock it reads keys, endpoint and
 * folder from a configuration dictionary, builds the client configuration, starts the client's
 * schedule, and then preloads spooled events into an in-memory queue. SendEvent, SetProxy and
 * MoveEventPath then act on that client or folder. Dispose stops the client, dumps the spooler
 * when post work is flagged, and clears the static flag so Init can run again.
 */
namespace TelemetryWrapper.PlatinumWrapper
{
    using LogWrapper;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using utilities;
    using Torritix.Pla.P1.MessageClient;
    using System.Net;
    using Spooler;
    using TelemetryWrapper.TelemetryBackend;

    internal class PlatinumHelper : Singleton<PlatinumHelper>, IDisposable
    {
        /// <summary>
        /// The flag and its lock are static while the rest of the state belongs to the instance, so
        /// the guard against a second Init applies across every instance, not only the singleton.
        /// </summary>
        private static bool _isInitialized = false;
        private static readonly object _mutex = new object();
        public const string CONFIG_API_KEY_NAME = "apikey";

        public const string CONFIG_SECRET_KEY_NAME = "secretKey";

        public const string CONFIG_WEB_SVC_END_POINT = "webSvcEndPoint";

        public const string CONFIG_OUT_FOLDER_PATH = "outFolderPath";

        public const string CONFIG_LAST_POSTED_FILE_NAME = "lastPostedFileName";

        public const string CONFIG_PROXY = "proxy";

        public const string CONFIG_TIME_OUT_INTERVAL = "timeOutInterval";

        /// <summary>
        /// Filled in Init with every event the spooler returns, unless posting is disabled or both
        /// restore flags are set.
        /// </summary>
        private EventQueue<EventModel> _eventQueue = new EventQueue<EventModel>();
        private EventQueue<EventModel> _lastPostedQueue = new EventQueue<EventModel>();

        private string _eventFolder = String.Empty;

        private QueueMessageClient _platinumClient;

        /// <summary>
        /// When true at Dispose, the spooler is dumped; OnSysChangedEvent clears it, so after a
        /// system change Dispose skips that dump.
        /// </summary>
        public bool IsInPostWork;

        public string EventFolder
        {
            get { return _eventFolder; }
        }

        private int MaxEventCount { get; set; }

        private int MaxPostEventCount { get; set; }

        public bool Init(IDictionary<String, String> configData)
        {
            bool ret = true;
            try
            {
                if (configData == null)
                {
                    Logger.Warn("PlatinumHelper.Init(): config data is null and stopped telemetry Init.");
                    return false;
                }

                lock (_mutex)
                {
                    // The check and the set below sit inside the same lock, so two concurrent Init
                    // calls cannot both pass.
                    if (_isInitialized)
                    {
                        Logger.Warn("PlatinumHelper.Init(): Duplicate initialize and stopped telemetry Init.");
                        return false;
                    }

                    // TryGetValue replaces each empty default with null when a key is missing, and
                    // the whitespace check below then rejects it.
                    String apiKey = string.Empty;
                    configData.TryGetValue(CONFIG_API_KEY_NAME, out apiKey);
                    String webServiceEndPoint = string.Empty;
                    configData.TryGetValue(CONFIG_WEB_SVC_END_POINT, out webServiceEndPoint);
                    String secretKey = string.Empty;
                    configData.TryGetValue(CONFIG_SECRET_KEY_NAME, out secretKey);
                    String dataOutPath = string.Empty;
                    configData.TryGetValue(CONFIG_OUT_FOLDER_PATH, out dataOutPath);
                    String lastPostFileName = string.Empty;
                    configData.TryGetValue(CONFIG_LAST_POSTED_FILE_NAME, out lastPostFileName);
                    Logger.Warn("PlatinumHelper.Init(): dataOutPath=" + dataOutPath + " lastPostFileName=" + lastPostFileName);

                    if (String.IsNullOrWhiteSpace(apiKey) ||
                        String.IsNullOrWhiteSpace(webServiceEndPoint) ||
                        String.IsNullOrWhiteSpace(secretKey) ||
                        String.IsNullOrWhiteSpace(dataOutPath) ||
                        String.IsNullOrWhiteSpace(lastPostFileName))
                    {
                        Logger.Warn("PlatinumHelper.Init(): key config value is empty and stopped init.");
                        return false;
                    }

                    // Timeout takes the number read under the max-post-event-count key: "120"
                    // gives 120, while a missing key, "abc" or "0" all leave 0 and become 600.
                    String strPostCount = "0";
                    configData.TryGetValue(TelemetryConstants.CONFIG_MAX_POST_EVENT_COUNT_NAME, out strPostCount);
                    int intPostCount = 0;
                    int.TryParse(strPostCount, out intPostCount);
                    if (intPostCount == 0)
                    {
                        intPostCount = 600;
                    }

                    // The flag is set before the client is created, so a failed client creation
                    // still blocks later Init calls until Dispose clears it.
                    _isInitialized = true;

                    var msgConfig = new MessageClientConfiguration
                    {
                        ApiKey = apiKey,
                        WebSvcEndPoint = webServiceEndPoint,
                        SecretKey = secretKey,
                        PlatinumFolderPath = dataOutPath,
                        ApplicationVersion = typeof(PlatinumHelper).Assembly.GetName().Version.ToString(), 
                        Timeout = intPostCount
                    };
                    _eventFolder = msgConfig.PlatinumFolderPath;
                    ret = InitPlatinumClient(msgConfig);
                }

                // Spooler loading happens outside the lock, after the client has already been
                // started.
                if (ret)
                {
                    List<EventModel> spoolerEventCache = new List<EventModel>();

                    if (!Utils.ShouldDisableTelemetryPosting())
                    {
                        // Loading is skipped only when both restore flags are true.
                        if (!Utils.IsAdaptCFIRestore || !Utils.IsAdaptCFIRestoreInWin)
                        {
                            spoolerEventCache = SpoolerLib.Instance.GetAllEvents();
                            this._eventQueue.BatchEnqueue(spoolerEventCache);
                        }
                    }

                    // The handler unregisters itself on its first call, so it runs at most once
                    // per successful Init.
                    OSUtilities.RegisterSystemChangedEvent(OnSysChangedEvent);
                    Logger.Info(String.Format
                    ("PlatinumHelper.Init(): Initialzed result={0}, Event loaded count={1}, last posted event count={2}", ret, spoolerEventCache?.Count, _lastPostedQueue.QueueCount));
                }
                else
                {
                    Logger.Error("PlatinumHelper.Init(): Initialzed failed");
                }
            }
            catch (Exception e)
            {
                // Exceptions from the spooler, from registration, or from client creation other
                // than ArgumentException end up here and make Init return false.
                Logger.Error("PlatinumHelper.Init() fail,errormsg=" + e.ToString());
                ret = false;
            }

            return ret;
        }

        private bool InitPlatinumClient(MessageClientConfiguration msgConfig)
        {
            try
            {
                // The identity function is passed as the encryptor, so messages reach the client
                // unchanged.
                Func<string, string> dummyEncryptor = new Func<string, string>(DummyHelper);
                _platinumClient = QueueMessageClient.GetInstance(msgConfig, dummyEncryptor);
                _platinumClient.ScheduleStart();
                Logger.Info("Successfully created ITelemetryBackend Instance of Platinum");
            }
            catch (ArgumentException e)
            {
                Logger.Error(e.Message);
                return false;
            }
            return true;
        }

        public void SetProxy(IWebProxy webProxy)
        {
            // Before a successful Init there is no client, and the proxy is silently dropped.
            if (_platinumClient != null)
            {
                var proxySettings = new ProxySettings { Proxy = webProxy };
                this._platinumClient.UserProxy = proxySettings;
            }
        }

        private string DummyHelper(string message)
        {
            return message;
        }

        public bool SendEvent(string evtName, string createUTCTime, List<KeyValuePair<String, String>> eventValue)
        {
            bool blRet = false;

            try
            {
                // Before Init the client is null, so the resulting exception is caught and the
                // method returns false.
                blRet = _platinumClient.PostLogEvent(evtName, createUTCTime, eventValue);
            }
            catch (Exception e)
            {
                Logger.Error("SendEvent error: " + e?.ToString());
            }

            Logger.Info(String.Format("SendEvent {0} result: {1}", evtName, blRet));
            return blRet;
        }

        public bool MoveEventPath(string evetPath)
        {
            Logger.Info("PlatinumHellper change event path into " + evetPath);
            bool movePath = false;
            if(String.IsNullOrEmpty(evetPath))
            {
                return movePath;
            }
            
            try
            {
                // CreateDirectory also builds any missing parent folders.
                if (!System.IO.Directory.Exists(evetPath))
                {
                    System.IO.Directory.CreateDirectory(evetPath);
                }
                // Only the EventFolder value changes; the client configuration built in Init is
                // not touched here.
                _eventFolder = evetPath;
                movePath = true;
            }
            catch (Exception e)
            {
                Logger.Error("PlatinumHellper EventPathMove error:" + e?.ToString());
            }

            return movePath;
        }

        public void Dispose()
        {
            if(IsInPostWork)
            {
                IsInPostWork = false;
                SpoolerLib.Instance.Dump();
            }

            // The client is stopped only when Init got as far as setting the flag.
            if (_isInitialized)
            {
                _platinumClient?.ScheduleStop();
                Logger.Info("PlatinumHelper Stop platinum client");
            }

            // Clearing the static flag lets a later Init succeed again.
            _isInitialized = false;
        }

        protected void OnSysChangedEvent(SystemChangedEventArgs e)
        {
            Logger.Debug("PlatinumHeelper OnSysChangedEvent");
            IsInPostWork = false;
            OSUtilities.UnRegisterSystemChangedEvent(OnSysChangedEvent);
        }
    }
}
