/*
 * Describes a failure in the instant-restore snapshot feature as an Error-type telemetry event.
 * Private string constants supply the telemetry field names, so every key in the attributes
 * matches its property name. A nested struct holds the allowed FailureCode strings. All ten data
 * properties carry both IsEventData and IsStatusEvent. Callers create the event with the default
 * constructor, then set the properties they know.
 */
using SOSDataContract.BusinessData;
using TelemetryWrapper.CoreData;

namespace SOSDataContract.CommonEvent
{
    public class InstantRestoreErrorEvent : SOSBaseEvent
    {
        private const string INSTANTRESTORE_ERROR_EVENT_NAME = "CMD_INSTANTRESTORE_ERROR";
        /// <summary>
        /// Used only by GenerateDummyData, as the filler for string fields.
        /// </summary>
        private const string DefaultValue = "NA";
        /// <summary>
        /// Public labels for the failing system. Nothing in this class assigns them, so a caller
        /// sets them into FailureSystem itself.
        /// </summary>
        public const string MainOSFail = "MAIN OS";
        public const string SOSFail = "SOS";
        /// <summary>
        /// These names feed the attribute arguments below; changing one renames the telemetry field
        /// but not the C# property.
        /// </summary>
        private const string Def_ClientName = "ClientName";
        private const string Def_FailureSystem = "FailureSystem";
        private const string Def_Method = "Method";
        private const string Def_IsEnable = "IsEnable";
        private const string Def_SnapshotsCount = "SnapshotsCount";
        private const string Def_CurrentUsageMB = "CurrentUsageMB";
        private const string Def_SnapshotQuotaMB = "SnapshotQuotaMB";
        private const string Def_FreeSpaceMB = "FreeSpaceMB";
        private const string Def_CurrentUsagePercent = "CurrentUsagePercent";
        private const string Def_FailureCode = "FailureCode";

        /// <summary>
        /// Used only as a holder for constant strings for FailureCode; the class never creates an
        /// instance.
        /// </summary>
        public struct InstantRestoreFailureCodes
        {
            public const string NO_ENOUGH_DISK_SPACE_FOR_SNAPSHOT = "NoSpaceForSnapshot";
            public const string NO_SNAPSHOT_CREATION_METHOD = "SnapshotMethodsNotFound";
            public const string SNAPSHOT_CREATION_NOT_INITIALIZED = "SnapshotCreationNotInitialized";
        }

        public InstantRestoreErrorEvent() : base()
        {
            EventName = INSTANTRESTORE_ERROR_EVENT_NAME;
            EventType = EventTypeEnum.Error;
        }

        [TelemetryEvent(Name = Def_ClientName, IsEventData = true, IsStatusEvent = true)]
        public string ClientName { get; set; }

        [TelemetryEvent(Name = Def_FailureSystem, IsEventData = true, IsStatusEvent = true)]
        public string FailureSystem { get; set; }

        [TelemetryEvent(Name = Def_Method, IsEventData = true, IsStatusEvent = true)]
        public string Method { get; set; }

        /// <summary>
        /// An int rather than a bool; GenerateDummyData sets it to 0.
        /// </summary>
        [TelemetryEvent(Name = Def_IsEnable, IsEventData = true, IsStatusEvent = true)]
        public int IsEnable { get; set; }

        [TelemetryEvent(Name = Def_SnapshotsCount, IsEventData = true, IsStatusEvent = true)]
        public int SnapshotsCount { get; set; }

        [TelemetryEvent(Name = Def_CurrentUsageMB, IsEventData = true, IsStatusEvent = true)]
        public int CurrentUsageMB { get; set; }

        [TelemetryEvent(Name = Def_SnapshotQuotaMB, IsEventData = true, IsStatusEvent = true)]
        public int SnapshotQuotaMB { get; set; }

        [TelemetryEvent(Name = Def_FreeSpaceMB, IsEventData = true, IsStatusEvent = true)]
        public int FreeSpaceMB { get; set; }

        [TelemetryEvent(Name = Def_CurrentUsagePercent, IsEventData = true, IsStatusEvent = true)]
        public int CurrentUsagePercent { get; set; }

        [TelemetryEvent(Name = Def_FailureCode, IsEventData = true, IsStatusEvent = true)]
        public string FailureCode { get; set; }

        /// <summary>
        /// Besides filling sample data, this resets EventType to Error and replaces EventName with
        /// the NA filler, so after the call the event no longer carries the
        /// CMD_INSTANTRESTORE_ERROR name set in the constructor.
        /// </summary>
        public override void GenerateDummyData()
        {
            EventType = EventTypeEnum.Error;
            EventName = DefaultValue;
            ClientName = DefaultValue;
            FailureSystem = DefaultValue;
            Method = DefaultValue;
            IsEnable = 0;
            SnapshotsCount = 0;
            CurrentUsageMB = 0;
            SnapshotQuotaMB = 0;
            FreeSpaceMB = 0;
            CurrentUsagePercent = 0;
            FailureCode = "";
        }
    }
}
