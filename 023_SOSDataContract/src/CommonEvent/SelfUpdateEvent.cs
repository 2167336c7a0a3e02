/*
 * Summarizes a self-update run as a status event named SELF_UPDATE_SUMMARY. The constructor takes
 * the new version, status, driver count, update flag and scenario. It then writes an info log
 * entry and posts nothing itself. The three driver-download flags are not constructor parameters
 * and stay false unless a caller sets them afterwards.
 */
using LogWrapper;
using SOSDataContract.BusinessData;
using TelemetryWrapper.CoreData;

namespace SOSDataContract.CommonEvent
{
    public class SelfUpdateEvent : SOSBaseEvent
    {
        private const string _evtName = "SELF_UPDATE_SUMMARY";

        [TelemetryEvent(Name = "NewSosVer", IsEventData = true)]
        public string NewSosVer { get; set; }

        [TelemetryEvent(Name = "Status", IsEventData = true)]
        public string Status { get; set; }

        [TelemetryEvent(Name = "NumDrivers", IsEventData = true)]
        public int NumDrivers { get; set; }

        [TelemetryEvent(Name = "IsSOSUpdated", IsEventData = true)]
        public bool IsSOSUpdated { get; set; }

        [TelemetryEvent(Name = "Scenario", IsEventData = true)]
        public string Scenario { get; set; }

        /// <summary>
        /// This flag and the two below it stay false after construction unless a caller sets them
        /// through their public setters.
        /// </summary>
        [TelemetryEvent(Name = "IsNetworkDrvDownloaded", IsEventData = true)]
        public bool IsNetworkDrvDownloaded { get; set; }

        [TelemetryEvent(Name = "IsStorageDrvDownloaded", IsEventData = true)]
        public bool IsStorageDrvDownloaded { get; set; }

        [TelemetryEvent(Name = "IsAltDrvUsed", IsEventData = true)]
        public bool IsAltDrvUsed { get; set; }

        public SelfUpdateEvent(string version, string status, int numberOfDrivers, bool isSOSUpdated, string scenario) : base()
        {
            EventName = _evtName;
            EventType = TelemetryWrapper.CoreData.EventTypeEnum.Status;
            NewSosVer = version;
            NumDrivers = numberOfDrivers;
            IsSOSUpdated = isSOSUpdated;
            // ToString on a string gives back the same text, and a null status throws
            // NullReferenceException here.
            Status = status.ToString();
            Scenario = scenario;

            // The log line is written each time an instance is built.
            Logger.Info("Posting Self-Update Event.");
        }

        /// <summary>
        /// Sets every property declared in this class, the driver flags included, to sample values.
        /// </summary>
        public override void GenerateDummyData()
        {
            NewSosVer = "5.0.0.1000";
            Status = "Success";
            NumDrivers = 0;
            IsSOSUpdated = false;
            Scenario = "MediaConsolidation";
            IsNetworkDrvDownloaded = false;
            IsStorageDrvDownloaded = false;
            IsAltDrvUsed = false;
        }

    }
}
