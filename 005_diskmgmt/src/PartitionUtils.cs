using System;
using System.Management;

namespace diskmgmt
{
    /// <summary>
    /// Finds partitions through Windows Storage WMI (root\Microsoft\Windows\Storage).
    /// </summary>
    public static class PartitionUtils
    {
        internal const string StorageScope = @"\\.\root\Microsoft\Windows\Storage";

        /// <summary>
        /// The partition partitionIndex of disk diskIndex (WMI's DiskNumber and PartitionNumber), with its volume;
        /// null when there is none or WMI can't be asked.
        /// </summary>
        public static Partition GetPartitionOnDisk(int diskIndex, int partitionIndex)
        {
            try
            {
                var scope = new ManagementScope(StorageScope);
                string query = $"SELECT * FROM MSFT_Partition WHERE DiskNumber = {diskIndex} AND PartitionNumber = {partitionIndex}";
                using (var searcher = new ManagementObjectSearcher(scope, new ObjectQuery(query)))
                {
                    foreach (ManagementObject partition in searcher.Get())
                    {
                        ManagementObject volume = null;
                        string volumes = $"ASSOCIATORS OF {{{partition.Path.RelativePath}}} WHERE AssocClass = MSFT_PartitionToVolume";
                        using (var volumeSearcher = new ManagementObjectSearcher(scope, new ObjectQuery(volumes)))
                        {
                            foreach (ManagementObject v in volumeSearcher.Get())
                            {
                                volume = v;
                            }
                        }

                        char letter = Convert.ToChar(partition["DriveLetter"]);
                        return new Partition(Convert.ToBoolean(partition["IsActive"]),
                                             diskIndex,
                                             letter == '\0' ? string.Empty : letter.ToString(),
                                             volume?["FileSystem"] as string,
                                             Convert.ToInt64(volume?["SizeRemaining"] ?? 0L),
                                             partition["Guid"] as string,
                                             volume?["FileSystemLabel"] as string,
                                             Convert.ToInt64(partition["Offset"]),
                                             partitionIndex,
                                             Convert.ToInt64(partition["Size"]),
                                             partition["GptType"] as string,
                                             partition,
                                             volume);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error($"GetPartitionOnDisk({diskIndex}, {partitionIndex}) failed: {ex.Message}");
            }
            return null;
        }
    }
}
