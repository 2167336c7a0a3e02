/*
 * Builds the telemetry settings once and exposes typed getters over them. Init fills two
 * string-keyed collections: a main one (keys, app name, post interval and event limits) and a
 * smaller feedback one with the same limit keys. A static flag makes every later Init call return
 * early. The numeric getters parse the stored strings on each read, and the key getters
 * Base64-decode values taken from environment variables.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using utilities;

namespace Excal.Telemetry
{
    public class ConfigManager : Singleton<ConfigManager>
    {
        const char kvDelim = ':';
        object _mutex = new object();
        /// <summary>
        /// Keys are the CONFIG_IDX constants. Values are kept as strings and converted only when a
        /// getter reads them.
        /// </summary>
        protected NameValueCollection _configs = null;
        /// <summary>
        /// Filled by Init with its own lower event limits and no API or secret key entries, so
        /// ApiKey-style lookups on it return null.
        /// </summary>
        public NameValueCollection _feedbackconfigs = null;
        protected List<string> _allowed_item = new List<string> { API_KEY, SEC_KEY, MAX_EVENT_NR, POST_INTERVAL, MAX_EVENT_POST, APP_NAME };
        /// <summary>
        /// Static, so it is shared by every instance, while _configs and _feedbackconfigs belong to
        /// the instance whose Init ran first.
        /// </summary>
        private static bool _initialized = false;

        #region CONFIG_IDX

        protected const string API_KEY = "api.key";
        protected const string SEC_KEY = "sec.key";
        protected const string APP_NAME = "app.name";
        protected const string MAX_EVENT_NR = "max.event.nr";
        protected const string POST_INTERVAL = "post.interval";
        protected const string MAX_EVENT_POST = "max.event.post";

        #endregion

        public NameValueCollection Config
        {
            get
            {
                return _configs;
            }
        }

        public NameValueCollection FeedbackConfig
        {
            get
            {
                return _feedbackconfigs;
            }
        }

        /// <summary>
        /// Reads through ConfigManager.Instance rather than this instance. Convert.ToInt32 gives 0
        /// when the key is absent (null) and throws FormatException for non-numeric text; "5000"
        /// gives 5000.
        /// </summary>
        public int MaxEventNr
        {
            get
            {
                return Convert.ToInt32(ConfigManager.Instance.Config[MAX_EVENT_NR]);
            }
        }

        /// <summary>
        /// Same parsing as MaxEventNr but on the feedback collection, so it yields 15 with the
        /// values Init sets.
        /// </summary>
        public int FDMaxEventNr
        {
            get
            {
                return Convert.ToInt32(ConfigManager.Instance.FeedbackConfig[MAX_EVENT_NR]);
            }
        }

        /// <summary>
        /// Returns seconds as stored ("5" gives 5); EventManagerBase.PostInterval multiplies by
        /// 1000 when it is assigned.
        /// </summary>
        public int PostInterval
        {
            get
            {
                return Convert.ToInt32(ConfigManager.Instance.Config[POST_INTERVAL]);
            }
        }

        public int MaxEventPost
        {
            get
            {
                return Convert.ToInt32(ConfigManager.Instance.Config[MAX_EVENT_POST]);
            }
        }

        /// <summary>
        /// Decoded on every read, so a variable value that is not valid Base64 throws
        /// FormatException each time the key is requested.
        /// </summary>
        public string ApiKey
        {
            get
            {
                return Decode(Config[API_KEY]);
            }
        }

        public string SecKey
        {
            get
            {
                return Decode(Config[SEC_KEY]);
            }
        }

        public string AppName
        {
            get
            {
                return Config[APP_NAME];
            }
        }

        /// <summary>
        /// Only the setter takes the lock; reads are unsynchronized.
        /// </summary>
        protected bool Initialized
        {
            get
            {
                return _initialized;
            }

            set
            {
                lock (_mutex)
                {
                    _initialized = value;
                }
            }
        }

        /// <summary>The DAWS keys (Base64) come from the settings SAR_DAWS_APIKEY and SAR_DAWS_SECRET (environment variables).</summary>
        public const string ApiKeySetting = "SAR_DAWS_APIKEY";
        public const string SecretKeySetting = "SAR_DAWS_SECRET";

        /// <summary>
        /// Turns an unset environment variable into an empty string so the collection never stores
        /// null for the key entries.
        /// </summary>
        private static string DawsKey(string setting)
        {
            return Environment.GetEnvironmentVariable(setting) ?? string.Empty;
        }

        /// <summary>
        /// Converts Base64 text to bytes, then interprets those bytes as UTF-8; nothing is cached.
        /// </summary>
        private static string Decode(string encodedText)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(encodedText));
        }

        /// <summary>
        /// Running Init here means the collections are populated before any getter can be reached
        /// through this instance.
        /// </summary>
        public ConfigManager()
        {
            Init(null);
        }

        public void Init(string pathBase = null)
        {
            Utils.Log.Debug(String.Format("ConfigManager.Init(): Initialized={0}", Initialized));

            // Once the static flag is set, repeated calls leave the existing collections
            // untouched.
            if (Initialized)
                return;

            bool isDAWSBackendInt = ExcalDebugSwitcher.GetDawsBackendType();
            string excalName = "Excalibur";
            // The branch is taken only for a release build whose backend switch returns false;
            // every other combination uses the else branch.
            if (Utils.IsReleaseBuild() && !isDAWSBackendInt)
            { 
                _configs = new NameValueCollection()
                {
                    {API_KEY, DawsKey(ApiKeySetting)},
                    {SEC_KEY, DawsKey(SecretKeySetting)},
                    {APP_NAME, excalName},
                    {POST_INTERVAL, "5"},
                    {MAX_EVENT_NR, "5000"},
                    {MAX_EVENT_POST, "50"},
                }; 
            }
            else
            {
                _configs = new NameValueCollection()
                {
                    {API_KEY, DawsKey(ApiKeySetting)},
                    {SEC_KEY, DawsKey(SecretKeySetting)},
                    {APP_NAME, excalName},
                    {POST_INTERVAL, "5"},
                    {MAX_EVENT_NR, "5000"},
                    {MAX_EVENT_POST, "50"},
                }; 
            }

            // Feedback events are capped at 15 stored and 15 per post, with the same 5-second
            // interval as the main settings.
            _feedbackconfigs = new NameValueCollection()
            {
                {APP_NAME, ""},
                {POST_INTERVAL, "5"},
                {MAX_EVENT_NR, "15"},
                {MAX_EVENT_POST, "15"},
            };

            // Set last, so an exception while building the collections leaves the flag false and a
            // later Init can try again.
            Initialized = true;
        }
    }
}
