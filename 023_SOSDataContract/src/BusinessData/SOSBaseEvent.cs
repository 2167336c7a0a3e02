// SOSBaseEvent.cs
using System;
using System.Text;
using LogWrapper;
using TelemetryWrapper;
using TelemetryWrapper.CoreData;
using SOSDataContract.CommonEvent;
using utilities;

namespace SOSDataContract.BusinessData
{
    /// <summary>
    /// The base class for telemetry event definition in SupportAssist OS Recovery application.
    /// You must derive your own Event Definition class from this class
    /// </summary>
    public abstract class SOSBaseEvent : BaseEvent
    {
        /// <summary>
        /// These fields are static, so every event instance and every derived event type shares one
        /// cached set of core values for the whole process.
        /// </summary>
        private static string _sosVersion = string.Empty;
        private static string _agentVersion = string.Empty;
        private static string _pluginVersion = string.Empty;
        private static string _appSessionID = string.Empty;
        private static string _sosStatus = string.Empty;
        private static string _wreStatus = string.Empty;
        private static string _imageStatus = string.Empty;
        private static string _sosInvocationType = string.Empty;
        private static string _sender = string.Empty;
        private static bool _isSOSSupportedByBIOS = false;
        private static bool _isSOSEnabled = false;

        /// <summary>
        /// These hold shared singleton instances, so each event reads the same utility and service
        /// state.
        /// </summary>
        private TelemetryUtils _telemetryUtils = Singleton<TelemetryUtils>.Instance;
        private TelemetryService _telemetryService = TelemetryService.Instance;

        /// <summary>
        /// Constructor that initializes the base class fields
        /// </summary>
        public SOSBaseEvent()
        {
            this.EventName = string.Empty;
            this.EventType = EventTypeEnum.Success;
        }

        #region PrivateMethods
        /// <summary>
        /// Null, empty, whitespace and the exact string "NA" (case-sensitive) all count as unset
        /// and cause a refetch.
        /// </summary>
        private bool ShouldReset(string val)
        {
            return string.IsNullOrWhiteSpace(val) || "NA".Equals(val);
        }

        private bool InitCoreFields()
        {
            bool result = false;

            // The version source depends on the current app: the plugin reports its running
            // version, anything else asks for the SOS version.
            if (_telemetryService.CurrentApp == AppEnum.Plugin)
            {
                if (ShouldReset(_sosVersion))
                {
                    _sosVersion = _telemetryUtils.GetRunningVersion();
                }
            }
            else
            {
                if(ShouldReset(_sosVersion))
                {
                    _sosVersion = _telemetryUtils.GetSOSVersion(); // sos loads its own version
                }
            }

            // Each of these values is fetched once, then reused until it is unset or set to "NA"
            // again.
            if (ShouldReset(_sosInvocationType))
            {
                _sosInvocationType = _telemetryUtils.SosInvocationType;
            }

            if (ShouldReset(_pluginVersion))
            {
                _pluginVersion = TorritixApplicationInfoHelper.GetPluginVersion();
            }

            if (ShouldReset(_agentVersion))
            {
                _agentVersion = TorritixApplicationInfoHelper.GetAgentVersion();
            }

            if (ShouldReset(_appSessionID))
            {
                _appSessionID = _telemetryUtils.GetAppsessionId(_telemetryService.CurrentApp);
            }

            // Partition statuses are refetched on every post unless they already equal "Good", so
            // only a good status stays cached.
            if (ShouldReset(_sosStatus) || !SOSEnums.PartitionStatus.Good.ToString().Equals(_sosStatus))
            {
                _sosStatus = _telemetryUtils.GetDellsupportStatus();
            }

            if (ShouldReset(_wreStatus) || !SOSEnums.PartitionStatus.Good.ToString().Equals(_wreStatus))
            {
                _wreStatus = _telemetryUtils.GetWreStatus();
            }

            if (ShouldReset(_imageStatus) || !SOSEnums.PartitionStatus.Good.ToString().Equals(_imageStatus))
            {
                _imageStatus = _telemetryUtils.GetImagePartitionStatus();
            }

            //checking if sos is supported on this machine by calling the biosiqlib
            _isSOSSupportedByBIOS = _telemetryUtils.GetBiosCapablility();

            //checking if sos is enabled
            _isSOSEnabled = _telemetryUtils.IsSOSEnabled();

            // The sender is cached like the versions and is only looked up when unset.
            if (ShouldReset(_sender))
            {
                _sender = _telemetryUtils.GetSenderName(_telemetryService.CurrentApp);
            }

            // This always reaches true; no step above sets it false.
            result = true;
            Logger.Debug(new StringBuilder("SOSBaseEvent.InitCoreFields(): sos=" + _sosVersion + " plugin=" + _pluginVersion + " agent= " + _agentVersion)
                                .Append("sos=" + _sosStatus + " wre=" + Wrestatus + " image=" + _imageStatus + " sosInvType=" + _sosInvocationType)
                                .Append(string.Format(" supported={0} sosEnabled={1} sender={2} appSessionId={3}", _isSOSSupportedByBIOS, _isSOSEnabled, _sender, _appSessionID))
                                .ToString());

            return result;
        }
        #endregion

        #region OverrideMethods
        /// <summary>
        /// Builds the JSON with all the properties for this event, Send the Event json to
        /// telemetry event manager for further processing.
        /// </summary>
        /// <returns>true, if the event was posted successfully, false otherwise.</returns>
        public override bool PostEvent()
        {
            DateTime dateTime = DateTime.Now;

            // The core fields must be filled before the base call builds the event, or the first
            // event would carry empty values.
            InitCoreFields();
            
            // call the base class method.
            bool result = base.PostEvent();

            // The elapsed time covers both the core field lookup and the base post.
            TimeSpan dt = DateTime.Now - dateTime;
            Logger.Debug(string.Format("Post event {0}, time taken {1} seconds.", this.EventName, dt.TotalSeconds));
            return result;
        }

        public override bool DirectSendEvent()
        {
            DateTime dateTime = DateTime.Now;

            // This runs before the base send for the same reason as in PostEvent.
            InitCoreFields();

            // call the base class method.
            bool result = base.DirectSendEvent();

            TimeSpan dt = DateTime.Now - dateTime;

            if (result)
            {
                Logger.Debug(string.Format("Directly posted event '{0}' successfully, time taken {1} seconds.", this.EventName, dt.TotalSeconds));
            }
            else
            {
                Logger.Debug(string.Format("Failed to post event '{0}', time taken {1} seconds.", this.EventName, dt.TotalSeconds));
            }

            return result;
        }
        #endregion

        #region Properies
        /// <summary>
        /// sos version
        /// </summary>
        public string SOSVersion
        {
            get { return _sosVersion; }
            // Setting this on any instance changes it for all events; setting empty or "NA" makes
            // the next post fetch it again.
            set { _sosVersion = value; }
        }

        /// <summary>
        /// Agent version
        /// </summary>
        public string AgentVersion
        {
            get { return _agentVersion; }
            set { _agentVersion = value; }
        }

        /// <summary>
        /// plugin version
        /// </summary>
        public string PluginVersion
        {
            get { return _pluginVersion; }
            set { _pluginVersion = value; }
        }

        /// <summary>
        /// app session ID to track whether events belong to same session
        /// </summary>
        public string AppSessionID
        {
            get { return _appSessionID; }
            set { _appSessionID = value; }
        }

        /// <summary>
        /// True if SOS is supported by BIOS else False
        /// </summary>
        public bool IsSOSSupportedByBIOS
        {
            get { return _isSOSSupportedByBIOS; }
            // The next post always overwrites this value with a fresh BIOS query.
            set { _isSOSSupportedByBIOS = value; }
        }

        /// <summary>
        /// true if sos capability is enabled from SA; else false
        /// </summary>
        public bool IsSOSEnabled
        {
            // The next post always overwrites this value.
            get { return _isSOSEnabled; }
            set { _isSOSEnabled = value; }
        }

        /// <summary>
        /// SOS partition status
        /// </summary>
        public string Sosstatus
        {
            get { return _sosStatus; }
            // Any value other than "Good" is replaced by a fresh lookup on the next post.
            set { _sosStatus = value; }
        }
        
        /// <summary>
        /// WRE partition status
        /// </summary>
        public string Wrestatus
        {
            get { return _wreStatus; }
            set { _wreStatus = value; }
        }

        /// <summary>
        /// Image partition status
        /// </summary>
        public string Imagestatus
        {
            get { return _imageStatus; }
            set { _imageStatus = value; }
        }

        /// <summary>
        /// SOS invocation type
        /// </summary>
        public string SOSInvocationType
        {
            get { return _sosInvocationType; }
            set { _sosInvocationType = value; }
        }

        /// <summary>
        /// either plugin, scheduled task, boot entry etc
        /// </summary>
        public string Sender
        {
            get { return _sender; }
            set { _sender = value; }
        }
        #endregion
    }
}
