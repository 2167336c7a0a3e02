/*
 * Reports the result of a system update as a status telemetry event. The constructor fixes the
 * event name and type, then copies six caller-supplied strings into properties that TelemetryEvent
 * attributes mark as event data. GenerateDummyData overwrites the same six properties with fixed
 * sample strings and leaves the name and type as set.
 */
using SOSDataContract.BusinessData;
using TelemetryWrapper.CoreData;

namespace SOSDataContract.CommonEvent
{
    public class DeployerUpdateEvent : SOSBaseEvent
    {
        private const string _evtName = "SYSTEM_UPDATE_STATUS";

        /// <summary>
        /// The setters are protected, so after construction only this class, a subclass or
        /// GenerateDummyData can change the reported values.
        /// </summary>
        [TelemetryEvent(Name = "WinResult", IsEventData = true)]
        public string WinResult { get; protected set; }

        [TelemetryEvent(Name = "WreResult", IsEventData = true)]
        public string WreResult { get; protected set; }

        [TelemetryEvent(Name = "SosResult", IsEventData = true)]
        public string SosResult { get; protected set; }

        [TelemetryEvent(Name = "CurrentSOSVersion", IsEventData = true)]
        public string CurrentSOSVersion { get; protected set; }

        [TelemetryEvent(Name = "CurrentWinAppVersion", IsEventData = true)]
        public string CurrentWinAppVersion { get; protected set; }

        [TelemetryEvent(Name = "TargetVersion", IsEventData = true)]
        public string TargetVersion { get; protected set; }

        /// <summary>
        /// Each argument is stored as given, with no check for null or format.
        /// </summary>
        public DeployerUpdateEvent(string winResutlt, string wreResult, string sosResult, string currentSosVersion, string currentWInAppVersion, string targetVersion) : base()
        {
            EventName = _evtName;
            EventType = EventTypeEnum.Status;
            WinResult = winResutlt;
            WreResult = wreResult;
            SosResult = sosResult;
            CurrentSOSVersion = currentSosVersion;
            CurrentWinAppVersion = currentWInAppVersion;
            TargetVersion = targetVersion;
        }

        public override void GenerateDummyData()
        {
            WinResult = "Success";
            WreResult = "Success";
            SosResult = "Success";
            CurrentSOSVersion = "5.1.0.11202";
            CurrentWinAppVersion = "5.1.0.11202";
            TargetVersion = "5.1.1.11871";
        }
    }
}
