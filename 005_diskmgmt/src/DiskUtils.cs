using System;
using System.Management;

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
                string query = $"SELECT * FROM MSFT_Disk WHERE Number = {diskNumber}";
                using (var searcher = new ManagementObjectSearcher(new ManagementScope(PartitionUtils.StorageScope), new ObjectQuery(query)))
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
    }
}
