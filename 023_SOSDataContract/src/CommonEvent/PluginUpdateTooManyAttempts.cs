/*
 * Defines an error-type telemetry event named ERR_UPDATE_TOO_MANY_ATTEMPTS that carries a build
 * string, a download count and an error code as event data. The constructor sets all three along
 * with the name and type. Posting goes through SOSBaseEvent, which fills the shared core fields
 * first.
 */
using System;

namespace SOSDataContract.CommonEvent
{
    public class PluginUpdateTooManyAttempts : SOSDataContract.BusinessData.SOSBaseEvent
    {
        private const string _evtName = "ERR_UPDATE_TOO_MANY_ATTEMPTS";

        [TelemetryWrapper.CoreData.TelemetryEvent(Name = "Version", IsEventData = true)]
        public string Version { get; protected set; }

        [TelemetryWrapper.CoreData.TelemetryEvent(Name = "DownloadCount", IsEventData = true)]
        public string DownloadCount { get; protected set; }

        [TelemetryWrapper.CoreData.TelemetryEvent(Name = "ErrCode", IsEventData = true)]
        public string ErrCode { get; protected set; }

        public PluginUpdateTooManyAttempts(string build, string count, string errCode)
        {
            // The base constructor runs first and sets EventType to Success, so this line
            // overrides that default.
            this.EventName = _evtName;
            this.EventType = TelemetryWrapper.CoreData.EventTypeEnum.Error;

            this.Version = build;
            this.DownloadCount = count;
            this.ErrCode = errCode;
        }

        /// <summary>
        /// Replaces only the three data values with fixed samples and keeps the constructor's name
        /// and type.
        /// </summary>
        public override void GenerateDummyData()
        {
            Version = "4.4.0.1000";
            DownloadCount = "23";
            ErrCode = "Test Code Error";
        }
    }
}
