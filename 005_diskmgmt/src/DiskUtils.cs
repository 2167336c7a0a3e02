using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Microsoft.WMI.Storage;

namespace diskmgmt
{
    /// <summary>
    /// Whole-disk changes through Windows Storage WMI (MSFT_Disk).
    /// </summary>
    public static class DiskUtils
    {
        /// <summary>
        /// Removes every partition and the partition table of the disk (MSFT_Disk.Clear, OEM partitions included);
        /// false when the disk is not found or can't be cleared.
        /// </summary>
        public static bool ClearDisk(int diskNumber)
        {
            try
            {
                using (var searcher = DiskSearcher(diskNumber))
                {
                    foreach (ManagementObject disk in searcher.Get())
                    {
                        ManagementBaseObject inParams = disk.GetMethodParameters("Clear");
                        inParams["RemoveData"] = true;
                        inParams["RemoveOEM"] = true;
                        ManagementBaseObject outParams = disk.InvokeMethod("Clear", inParams, null);
                        return Convert.ToUInt32(outParams["ReturnValue"]) == 0;
                    }
                }
                LogWrapper.Logger.Error($"ClearDisk: disk {diskNumber} not found");
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error($"ClearDisk({diskNumber}) failed: {ex.Message}");
            }
            return false;
        }

        /// <summary>
        /// One T (a Disk or a class derived from it, made with its (MSFT_DISK, MSFT_PHYSICALDISK) constructor) for each
        /// disk, paired with its physical disk; empty when WMI can't be asked.
        /// </summary>
        public static List<T> GetDiskMOMap<T>() where T : Disk
        {
            var disks = new List<T>();
            try
            {
                List<MSFT_PHYSICALDISK> physicalDisks = MSFT_PHYSICALDISK.GetInstances();
                foreach (MSFT_DISK disk in MSFT_DISK.GetInstances())
                {
                    MSFT_PHYSICALDISK physicalDisk = physicalDisks.FirstOrDefault(p => p.DeviceId == disk.Number.ToString());
                    disks.Add((T)Activator.CreateInstance(typeof(T), disk, physicalDisk));
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error($"GetDiskMOMap failed: {ex.Message}");
            }
            return disks;
        }

        /// <summary>Every disk; null when there is none or WMI can't be asked.</summary>
        public static List<Disk> GetAllDisks()
        {
            List<Disk> disks = GetDiskMOMap<Disk>();
            return disks.Count > 0 ? disks : null;
        }

        /// <summary>The size of the disk; 0 when it is not found.</summary>
        public static ulong GetDiskTotalSizeInBytes(uint diskNumber)
        {
            return FindDisk(diskNumber)?.Size ?? 0;
        }

        /// <summary>The space of the disk that no partition holds; 0 when it is not found.</summary>
        public static ulong GetDiskFreeSizeInBytes(uint diskNumber)
        {
            MSFT_DISK disk = FindDisk(diskNumber);
            return disk == null ? 0 : disk.Size - disk.AllocatedSize;
        }

        // The search for the MSFT_Disk of that number (its methods are called on the object found).
        internal static ManagementObjectSearcher DiskSearcher(long diskNumber)
        {
            return new ManagementObjectSearcher(new ManagementScope(PartitionUtils.StorageScope), new ObjectQuery($"SELECT * FROM MSFT_Disk WHERE Number = {diskNumber}"));
        }

        private static MSFT_DISK FindDisk(uint diskNumber)
        {
            try
            {
                return MSFT_DISK.GetInstances().FirstOrDefault(d => d.Number == diskNumber);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error($"Disk {diskNumber} can't be read: {ex.Message}");
                return null;
            }
        }
    }
}
