using System;
using System.Linq;
using Microsoft.WMI.Storage;

namespace diskmgmt
{
    /// <summary>
    /// A disk as Windows Storage WMI describes it (MSFT_Disk, or Win32_DiskDrive where that is what is had), with the
    /// bus of its physical disk (MSFT_PhysicalDisk). Values are read when the object is made.
    /// </summary>
    public class Disk
    {
        // STORAGE_BUS_TYPE values of removable media: 1394, USB, SD, MMC.
        private static readonly ushort[] ExternalBusTypes = { 4, 7, 12, 13 };

        public Disk(MSFT_DISK disk, MSFT_PHYSICALDISK physicalDisk)
        {
            Number = disk.Number;
            Model = disk.Model;
            SerialNumber = disk.SerialNumber?.Trim();
            Size = disk.Size;
            UnallocatedSizeInBytes = disk.Size - disk.AllocatedSize;
            Type = disk.PartitionStyle == MSFT_DISK.PartitionStyleValues.GPT ? DiskType.GPT
                 : disk.PartitionStyle == MSFT_DISK.PartitionStyleValues.RAW ? DiskType.Blank : DiskType.Unknown;
            IsInternalDisk = physicalDisk != null && !ExternalBusTypes.Contains(physicalDisk.BusType);
        }

        public Disk(Win32_Diskdrive drive, MSFT_PHYSICALDISK physicalDisk)
        {
            Number = Convert.ToUInt32(drive.LateBoundObject["Index"]);
            Model = Convert.ToString(drive.LateBoundObject["Model"]);
            SerialNumber = Convert.ToString(drive.LateBoundObject["SerialNumber"])?.Trim();
            Size = Convert.ToUInt64(drive.LateBoundObject["Size"]);
            Type = DiskType.Unknown;
            IsInternalDisk = physicalDisk != null && !ExternalBusTypes.Contains(physicalDisk.BusType);
        }

        public uint Number { get; }

        public string Model { get; }

        public string SerialNumber { get; }

        public ulong Size { get; }

        /// <summary>GPT, Blank (no partition table) or Unknown (MBR, or not known).</summary>
        public DiskType Type { get; }

        /// <summary>False for disks on a removable bus (USB, 1394, SD, MMC).</summary>
        public bool IsInternalDisk { get; }

        /// <summary>The space that no partition holds.</summary>
        public ulong UnallocatedSizeInBytes { get; }

        /// <summary>The free space inside the volumes of the disk's partitions.</summary>
        public ulong FreeSizeInBytes =>
            (ulong)PartitionUtils.GetPartitionsOnDisk((int)Number).Sum(p => p.Freespace);
    }
}
