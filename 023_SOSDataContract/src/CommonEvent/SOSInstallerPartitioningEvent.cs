/*
 * Reports one partitioning run of the installer as a status event named
 * APP_SUMMARY_SOS_PARTITIONING. The constructor copies seven caller-supplied values into
 * properties with private setters, so once built the event can be changed only by
 * GenerateDummyData. That method resets every field to "N/A", zero or false.
 */
using SOSDataContract.BusinessData;
using TelemetryWrapper.CoreData;

namespace SOSDataContract.CommonEvent
{
    public class SOSInstallerPartitioningEvent : SOSBaseEvent
    {
        private const string _evtName = "APP_SUMMARY_SOS_PARTITIONING";
        
        /// <summary>
        /// Status, reason and disk type are free text; nothing here checks them against a fixed
        /// set.
        /// </summary>
        [TelemetryEvent(Name = "Status", IsEventData = true)]
        public string Status { get; private set; }

        [TelemetryEvent(Name = "PartitioningReason", IsEventData = true)]
        public string PartitioningReason { get; private set; }

        [TelemetryEvent(Name = "PartitioningDuration", IsEventData = true)]
        public int PartitioningDuration { get; private set; }

        [TelemetryEvent(Name = "DiskType", IsEventData = true)]
        public string DiskType { get; private set; }

        [TelemetryEvent(Name = "DiskSize", IsEventData = true)]
        public int DiskSize { get; private set; }

        [TelemetryEvent(Name = "RequireMovingPartitions", IsEventData = true)]
        public bool RequireMovingPartitions { get; private set; }

        [TelemetryEvent(Name = "TotalNumberOperations", IsEventData = true)]
        public int TotalNumberOperations { get; private set; }

        /// <summary>
        /// Values are stored exactly as passed; a null string or a negative number is kept
        /// unchanged.
        /// </summary>
        public SOSInstallerPartitioningEvent(string status, string partitioningReason, int partitioningDuration, string diskType, int diskSize, bool requireMovingPartitions,
            int totalNumberOperations) : base()
        {
            EventName = _evtName;
            EventType = EventTypeEnum.Status;
            Status = status;
            PartitioningReason = partitioningReason;
            PartitioningDuration = partitioningDuration;
            DiskType = diskType;
            DiskSize = diskSize;
            RequireMovingPartitions = requireMovingPartitions;
            TotalNumberOperations = totalNumberOperations;
        }

        /// <summary>
        /// Resets all seven fields, so a sample event carries no values from the constructor.
        /// </summary>
        public override void GenerateDummyData()
        {
            Status = "N/A";
            PartitioningReason = "N/A";
            PartitioningDuration = 0;
            DiskType = "N/A";
            DiskSize = 0;
            RequireMovingPartitions = false;
            TotalNumberOperations = 0;
        }
    }
}
