using System;
using System.Collections.Generic;
using System.Management;

namespace Microsoft.WMI.Storage
{
    /// <summary>
    /// Wrapper of the Windows Storage WMI class MSFT_Disk (root\Microsoft\Windows\Storage), in the shape of the
    /// classes that mgmtclassgen generates; only the members that the suite calls.
    /// </summary>
    public class MSFT_DISK
    {
        public MSFT_DISK(ManagementObject theObject)
        {
            LateBoundObject = theObject ?? throw new ArgumentNullException(nameof(theObject));
        }

        public ManagementObject LateBoundObject { get; }

        public enum PartitionStyleValues { RAW = 0, MBR = 1, GPT = 2 }

        public uint Number => Convert.ToUInt32(LateBoundObject["Number"]);

        public ulong Size => Convert.ToUInt64(LateBoundObject["Size"]);

        public ulong AllocatedSize => Convert.ToUInt64(LateBoundObject["AllocatedSize"]);

        public PartitionStyleValues PartitionStyle => (PartitionStyleValues)Convert.ToUInt16(LateBoundObject["PartitionStyle"]);

        public string Model => Convert.ToString(LateBoundObject["Model"]);

        public string SerialNumber => Convert.ToString(LateBoundObject["SerialNumber"]);

        /// <summary>Every disk that Windows sees.</summary>
        public static DiskCollection GetInstances() => StorageQuery.GetInstances<DiskCollection, MSFT_DISK>("MSFT_Disk", o => new MSFT_DISK(o));

        public class DiskCollection : List<MSFT_DISK>
        {
        }
    }

    /// <summary>Wrapper of the Windows Storage WMI class MSFT_PhysicalDisk: the device behind a disk.</summary>
    public class MSFT_PHYSICALDISK
    {
        public MSFT_PHYSICALDISK(ManagementObject theObject)
        {
            LateBoundObject = theObject ?? throw new ArgumentNullException(nameof(theObject));
        }

        public ManagementObject LateBoundObject { get; }

        /// <summary>The number of the disk (MSFT_Disk.Number) as a string.</summary>
        public string DeviceId => Convert.ToString(LateBoundObject["DeviceId"]);

        /// <summary>STORAGE_BUS_TYPE: 7 USB, 12 SD, 13 MMC, ...</summary>
        public ushort BusType => Convert.ToUInt16(LateBoundObject["BusType"]);

        public static List<MSFT_PHYSICALDISK> GetInstances() =>
            StorageQuery.GetInstances<List<MSFT_PHYSICALDISK>, MSFT_PHYSICALDISK>("MSFT_PhysicalDisk", o => new MSFT_PHYSICALDISK(o));
    }
}
