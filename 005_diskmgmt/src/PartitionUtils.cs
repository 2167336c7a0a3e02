using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;

namespace diskmgmt
{
    /// <summary>
    /// Finds partitions through Windows Storage WMI (root\Microsoft\Windows\Storage).
    /// </summary>
    public static class PartitionUtils
    {
        internal const string StorageScope = @"\\.\root\Microsoft\Windows\Storage";

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint QueryDosDevice(string lpDeviceName, StringBuilder lpTargetPath, int ucchMax);

        /// <summary>The drive ("X:\") whose DOS device is devicePath (e.g. \device\SOSRamDisk); null when none is.</summary>
        public static string GetDrivePath(string devicePath)
        {
            var target = new StringBuilder(1024);
            try
            {
                for (char letter = 'A'; letter <= 'Z'; letter++)
                {
                    if (QueryDosDevice(letter + ":", target, target.Capacity) != 0 &&
                        string.Equals(target.ToString(), devicePath, StringComparison.OrdinalIgnoreCase))
                        return letter + ":\\";
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                LogWrapper.Logger.Warn("GetDrivePath: DOS devices can't be read here: " + ex.Message);
            }
            return null;
        }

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
