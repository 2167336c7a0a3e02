using System;
using System.Collections.Generic;
using System.Linq;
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
            return QueryPartitions($"DiskNumber = {diskIndex} AND PartitionNumber = {partitionIndex}").FirstOrDefault();
        }

        /// <summary>The partitions of the disk in WMI's order, with their volumes; empty when WMI can't be asked.</summary>
        public static List<Partition> GetPartitionsOnDisk(int diskIndex)
        {
            return QueryPartitions($"DiskNumber = {diskIndex}");
        }

        /// <summary>The partition numbers of the disk's partitions of that role (ESP, OS, Image, ...).</summary>
        public static List<int> GetSpecialPartitionNumbers(uint diskIndex, SoltaDor.PartitionType type)
        {
            return GetPartitionsOnDisk((int)diskIndex).Where(p => p.PartitionClass.ToString() == type.ToString()).Select(p => p.PartitionIndex).ToList();
        }

        /// <summary>Formats (quick) the volume labelled label on the disk, keeping the label; false when there is none or it fails.</summary>
        public static bool FormatVolume(uint diskIndex, string label, FileSystem fs)
        {
            Partition partition = GetPartitionsOnDisk((int)diskIndex).FirstOrDefault(p => string.Equals(p.Label, label, StringComparison.OrdinalIgnoreCase));
            return partition != null && partition.Format(fs, label, true);
        }

        /// <summary>Makes the partition shrinkBytes smaller (its end moves); false when it is not found or can't shrink.</summary>
        public static bool ShrinkPartition(int diskIndex, int partitionIndex, ulong shrinkBytes)
        {
            Partition partition = GetPartitionOnDisk(diskIndex, partitionIndex);
            return partition != null && (ulong)partition.Size > shrinkBytes && partition.Resize((ulong)partition.Size - shrinkBytes);
        }

        public static Partition CreatePrimaryPartition(uint diskIndex, ulong sizeInBytes, bool gpt = true)
        {
            return CreatePartition(diskIndex, sizeInBytes, gpt, Partition.Basic_data);
        }

        public static Partition CreateEFIPartition(uint diskIndex, ulong sizeInBytes, bool gpt = true)
        {
            return CreatePartition(diskIndex, sizeInBytes, gpt, Partition.System_Partition);
        }

        public static Partition CreateMSRPartition(uint diskIndex, ulong sizeInBytes, bool gpt = true)
        {
            return CreatePartition(diskIndex, sizeInBytes, gpt, Partition.Microsoft_Reserved);
        }

        public static Partition CreateRecoveryPartition(uint diskIndex, ulong sizeInBytes, bool gpt = true)
        {
            return CreatePartition(diskIndex, sizeInBytes, gpt, Partition.Microsoft_Recovery);
        }

        /// <summary>The first drive letter from C that no drive uses and that is not excluded ("E"); empty when none is free.</summary>
        public static string GetNextAvailableDriveLetter(IEnumerable<char> excludedLetters = null)
        {
            var used = new HashSet<char>(Environment.GetLogicalDrives().Select(d => char.ToUpperInvariant(d[0])));
            used.UnionWith((excludedLetters ?? Enumerable.Empty<char>()).Select(char.ToUpperInvariant));
            for (char letter = 'C'; letter <= 'Z'; letter++)
            {
                if (!used.Contains(letter))
                    return letter.ToString();
            }
            return string.Empty;
        }

        // Creates a partition of that type in the disk's free space (MSFT_Disk.CreatePartition); a blank disk is first
        // initialised as GPT when gpt is asked, else the partition gets the MBR type IFS. Null on failure.
        private static Partition CreatePartition(uint diskIndex, ulong sizeInBytes, bool gpt, string gptType)
        {
            try
            {
                using (var searcher = DiskUtils.DiskSearcher(diskIndex))
                {
                    foreach (ManagementObject disk in searcher.Get())
                    {
                        if (gpt && Convert.ToUInt16(disk["PartitionStyle"]) == 0)
                        {
                            ManagementBaseObject init = disk.GetMethodParameters("Initialize");
                            init["PartitionStyle"] = (ushort)2;
                            disk.InvokeMethod("Initialize", init, null);
                        }
                        ManagementBaseObject inParams = disk.GetMethodParameters("CreatePartition");
                        inParams["Size"] = sizeInBytes;
                        if (gpt)
                            inParams["GptType"] = "{" + gptType + "}";
                        else
                            inParams["MbrType"] = (ushort)7;
                        ManagementBaseObject outParams = disk.InvokeMethod("CreatePartition", inParams, null);
                        uint result = Convert.ToUInt32(outParams["ReturnValue"]);
                        if (result != 0)
                        {
                            LogWrapper.Logger.Error($"CreatePartition on disk {diskIndex} returned {result}");
                            return null;
                        }
                        var created = (ManagementBaseObject)outParams["CreatedPartition"];
                        return GetPartitionOnDisk((int)diskIndex, Convert.ToInt32(created["PartitionNumber"]));
                    }
                }
                LogWrapper.Logger.Error($"CreatePartition: disk {diskIndex} not found");
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error($"CreatePartition on disk {diskIndex} failed: {ex.Message}");
            }
            return null;
        }

        // The partitions that the WQL condition selects, each with its volume (a partition without one has the label
        // ""); empty when WMI can't be asked.
        private static List<Partition> QueryPartitions(string condition)
        {
            var result = new List<Partition>();
            try
            {
                var scope = new ManagementScope(StorageScope);
                string query = "SELECT * FROM MSFT_Partition WHERE " + condition;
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
                        result.Add(new Partition(Convert.ToBoolean(partition["IsActive"]),
                                             Convert.ToInt32(partition["DiskNumber"]),
                                             letter == '\0' ? string.Empty : letter.ToString(),
                                             volume?["FileSystem"] as string,
                                             Convert.ToInt64(volume?["SizeRemaining"] ?? 0L),
                                             partition["GptType"] as string,
                                             volume?["FileSystemLabel"] as string ?? string.Empty,
                                             Convert.ToInt64(partition["Offset"]),
                                             Convert.ToInt32(partition["PartitionNumber"]),
                                             Convert.ToInt64(partition["Size"]),
                                             partition["GptType"] as string,
                                             partition,
                                             volume));
                    }
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error($"Partition query ({condition}) failed: {ex.Message}");
            }
            return result;
        }
    }
}
