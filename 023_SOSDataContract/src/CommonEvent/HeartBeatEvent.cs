/*
 * Collects a wide snapshot of one machine into a single Mixed-type telemetry event named
 * HEARTBEAT. The properties cover firmware and OS versions, network settings, disk and partition
 * sizes, installed backup and sync clients and Secure Boot certificate state. Each one carries a
 * TelemetryEvent attribute with IsEventData set. The constructor sets only the name and type, so
 * every value stays at its type default until a caller assigns it. GenerateDummyData fills every
 * property declared here, except AgentVersion, with sample values.
 */
using SOSDataContract.BusinessData;
using TelemetryWrapper.CoreData;

namespace SOSDataContract.CommonEvent
{
    public class HeartBeatEvent : SOSBaseEvent
    {
        const EventTypeEnum EVENT_TYPE = EventTypeEnum.Mixed;
        private const string EVENT_NAME = "HEARTBEAT";
        
        [TelemetryEvent(Name = "BIOSVer", IsEventData = true)]
        public string BIOSVer { get; set; }

        [TelemetryEvent(Name = "EPSAVer", IsEventData = true)]
        public string EPSAVer { get; set; }

        /// <summary>
        /// Only DUVer, WinVer and AgentVersion in this class also carry IsStatusEvent = true; the
        /// others are event data alone.
        /// </summary>
        [TelemetryEvent(Name = "DUVer", IsEventData = true, IsStatusEvent = true)]
        public string DUVer { get; set; }

        [TelemetryEvent(Name = "WinEdition", IsEventData = true)]
        public string WinEdition { get; set; }

        [TelemetryEvent(Name = "WinVer", IsEventData = true, IsStatusEvent = true)]
        public string WinVer { get; set; }

        [TelemetryEvent(Name = "WinDesc", IsEventData = true)]
        public string WinDesc { get; set; }

        [TelemetryEvent(Name = "WinReEnabled", IsEventData = true)]
        public bool WinReEnabled { get; set; }

        [TelemetryEvent(Name = "ManufactureDate", IsEventData = true)]
        public string ManufactureDate { get; set; }

        [TelemetryEvent(Name = "FirstPowerOnDate", IsEventData = true)]
        public string FirstPowerOnDate { get; set; }

        [TelemetryEvent(Name = "SACVer", IsEventData = true)]
        public string SACVer { get; set; }

        [TelemetryEvent(Name = "HelperVer", IsEventData = true)]
        public string HelperVer { get; set; }

        [TelemetryEvent(Name = "Locale", IsEventData = true)]
        public string Locale { get; set; }

        [TelemetryEvent(Name = "WLAN", IsEventData = true)]
        public string WLAN { get; set; }

        [TelemetryEvent(Name = "DHCPCfg", IsEventData = true)]
        public string DHCPCfg { get; set; }

        /// <summary>
        /// The new modifier hides the base AgentVersion so this attribute can be attached to it.
        /// Both accessors forward to base.AgentVersion, so the value is stored once and is the same
        /// through either reference type.
        /// </summary>
        [TelemetryEvent(Name = "AgentVersion", IsEventData = true, IsStatusEvent = true)]
        public new string AgentVersion 
        {
            get { return base.AgentVersion; }
            set { base.AgentVersion = value; }
        }
       
        [TelemetryEvent(Name = "SosPEVersion", IsEventData = true)]
        public string SosPEVersion { get; set; }

        /// <summary>
        /// The telemetry field name here is values, not the property name, so consumers find this
        /// value under that key.
        /// </summary>
        [TelemetryEvent(Name = "values", IsEventData = true)]
        public string SOSBuildName { get; set; }

        [TelemetryEvent(Name = "NumDisks", IsEventData = true)]
        public int NumDisks { get; set; }

        [TelemetryEvent(Name = "RAIDMode", IsEventData = true)]
        public string RAIDMode { get; set; }

        /// <summary>
        /// The type comes from the diskmgmt namespace; GenerateDummyData uses its Unknown member.
        /// </summary>
        [TelemetryEvent(Name = "PrimaryDiskType", IsEventData = true)]
        public diskmgmt.DiskType PrimaryDiskType { get; set; }

        [TelemetryEvent(Name = "PrimaryDiskSize", IsEventData = true)]
        public int PrimaryDiskSize { get; set; }

        [TelemetryEvent(Name = "PrimaryPartitionSize", IsEventData = true)]
        public int PrimaryPartitionSize { get; set; }

        [TelemetryEvent(Name = "PrimaryPartitionFreeSpace", IsEventData = true)]
        public int PrimaryPartitionFreeSpace { get; set; }

        [TelemetryEvent(Name = "PrimaryUsersDirectory", IsEventData = true)]
        public int PrimaryUsersDirectory { get; set; }

        [TelemetryEvent(Name = "PrimaryUsersDirectoryMB", IsEventData = true)]
        public int PrimaryUsersDirectoryMB { get; set; }

        [TelemetryEvent(Name = "SosPartitionSize", IsEventData = true)]
        public int SosPartitionSize { get; set; }

        [TelemetryEvent(Name = "SosPartitionFreeSpace", IsEventData = true)]
        public int SosPartitionFreeSpace { get; set; }

        /// <summary>
        /// The flags from here down are plain bools, so an unset one is reported as false, the same
        /// as a checked negative.
        /// </summary>
        [TelemetryEvent(Name = "HasExtraPartition", IsEventData = true)]
        public bool HasExtraPartition { get; set; }

        [TelemetryEvent(Name = "UserLibraryOutsideOS", IsEventData = true)]
        public bool UserLibraryOutsideOS { get; set; }

        [TelemetryEvent(Name = "ICloudInstalled", IsEventData = true)]
        public bool ICloudInstalled { get; set; }

        [TelemetryEvent(Name = "OneDriveInstalled", IsEventData = true)]
        public bool OneDriveInstalled { get; set; }

        [TelemetryEvent(Name = "DropBoxInstalled", IsEventData = true)]
        public bool DropBoxInstalled { get; set; }

        [TelemetryEvent(Name = "GoogleDriveInstalled", IsEventData = true)]
        public bool GoogleDriveInstalled { get; set; }

        [TelemetryEvent(Name = "AmazonInstalled", IsEventData = true)]
        public bool AmazonInstalled { get; set; }

        [TelemetryEvent(Name = "CarboniteInstalled", IsEventData = true)]
        public bool CarboniteInstalled { get; set; }

        [TelemetryEvent(Name = "Excal_Capable", IsEventData = true)]
        public bool Excal_Capable { get; set; }

        [TelemetryEvent(Name = "BIOSID", IsEventData = true)]
        public string BIOSID { get; set; }

        /// <summary>
        /// DB and DBX are separate UEFI Secure Boot databases, which is why the same 2011
        /// certificate is reported once for each.
        /// </summary>
        [TelemetryEvent(Name = "IsPCA2011CertInSecureBootDB", IsEventData = true)]
        public bool IsPCA2011CertInSecureBootDB { get; set; }

        [TelemetryEvent(Name = "IsCA2023CertInSecureBootDB", IsEventData = true)]
        public bool IsCA2023CertInSecureBootDB { get; set; }

        [TelemetryEvent(Name = "IsPCA2011CertInSecureBootDBX", IsEventData = true)]
        public bool IsPCA2011CertInSecureBootDBX { get; set; }

        /// <summary>
        /// Unlike the constructors of some other events, this one takes no arguments; callers must
        /// set each property before the event is used.
        /// </summary>
        public HeartBeatEvent() : base()
        {
			EventName = EVENT_NAME;
			EventType = EventTypeEnum.Mixed;
        }

        /// <summary>
        /// Assigns a sample value to every property declared in this class except AgentVersion,
        /// which keeps whatever the base holds.
        /// </summary>
        public override void GenerateDummyData()
        {
            BIOSVer = "1.1.6";
            EPSAVer = "4406.12";
            DUVer = "3.0.1";
            WinEdition = "WIN10_PRO";
            WinVer = "10.0.17763.107";
            WinDesc = "Microsoft Windows 10 Enterprise";
            WinReEnabled = true;
            ManufactureDate = "1970/01/01";
            FirstPowerOnDate = "";
            SACVer = "3.1";
            HelperVer = "4.4.0.0";
            Locale = "en-us";
            WLAN = "Intel(R) Dual Band Wireless-AC 8265";
            DHCPCfg = "TRUE_LAN";
            SosPEVersion = "10.0.18362";
            SOSBuildName = "19H1";
            // Disk figures are zero and the disk type and RAID mode are Unknown, so the sample
            // describes a machine with no disk data.
            NumDisks = 0;
            RAIDMode = "Unknown";
            PrimaryDiskType = diskmgmt.DiskType.Unknown;
            PrimaryDiskSize = 0;
            PrimaryPartitionSize = 0;
            PrimaryPartitionFreeSpace = 0;
            PrimaryUsersDirectory = 0;
            PrimaryUsersDirectoryMB = 0;
            SosPartitionSize = 0;
            SosPartitionFreeSpace = 0;
            HasExtraPartition = false;
            UserLibraryOutsideOS = false;
            ICloudInstalled = false;
            OneDriveInstalled = false;
            DropBoxInstalled = false;
            GoogleDriveInstalled = false;
            AmazonInstalled = false;
            CarboniteInstalled = false;
            Excal_Capable = false;
            BIOSID = "FFFF";
            // Sample Secure Boot state: the 2011 certificate is in DB and not in DBX, and the 2023
            // certificate is not in DB.
            IsPCA2011CertInSecureBootDB = true;
            IsCA2023CertInSecureBootDB = false;
            IsPCA2011CertInSecureBootDBX = false;
        }
    }
}
