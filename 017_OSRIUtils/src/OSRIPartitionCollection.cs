/*
 * Reads a target disk's partition table once into static state shared by every instance. It sorts
 * partitions into reserved names by label plus GPT type GUID, and collects the remaining basic
 * data partitions as user-created. The first constructor call fills this state under a lock, and
 * every later construction reuses it, whatever disk number it is given, until Clean resets it.
 * While scanning, the constructor also records whether the ESP, DSP and WinRE partitions sit where
 * expected. The indexer and ContainsPartition query the stored map.
 * GetUserAffectedUnallocatedFreeSpaceSizeInBytes measures the gap after the last basic data
 * partition, and IsTorritixPartitionForCloudSos combines the location flags with a DSP size check
 * based on ramdisk folder sizes.
 */
using diskmgmt;
using System;
using System.Collections.Generic;
using System.IO;
using utilities;

namespace OSRIUtils
{
    //All the sizes of partitions are in bytes
    public class OSRIPartitionCollection
    {
        /// <summary>
        /// Partition index the ESP must have for isESPLocationCorrect to be set.
        /// </summary>
        private const int ESP_PARITION_INDEX = 0;
        /// <summary>
        /// 512 * 1024 * 1024 = 536,870,912, which still fits in int arithmetic before being widened
        /// to long.
        /// </summary>
        private const long DSP_SIZE_BUFFER = 512 * 1024 * 1024; // Extra buffer size for DSP partition.
        /// <summary>
        /// Keyed by reserved partition name. DSP, IMAGE, WINRETOOLS, ESP and OS entries are added
        /// with Add, so a second partition with the same label throws ArgumentException during the
        /// scan.
        /// </summary>
        private static Dictionary<string, Partition> s_partitions;
        /// <summary>
        /// Basic data partitions whose label is not the OS name.
        /// </summary>
        private static List<Partition> s_userCreatedPartitions;
        private static ulong s_targetDiskSize;
        /// <summary>
        /// Set only after a full scan; a true value makes every later constructor return without
        /// touching the disk.
        /// </summary>
        private static bool s_completed = false;
        private static bool isESPLocationCorrect;
        private static bool isDSPLocationCorrect;
        private static bool isWinReLocationCorrect;

        public OSRIPartitionCollection(uint diskNumber)
        {
            // Double-checked locking: the outer test avoids taking the lock once loaded, and the
            // inner test stops a second thread that waited on the lock from rescanning.
            if (!s_completed)
            {
                lock (typeof(OSRIPartitionCollection))
                {
                    if (s_completed) return;

                    s_targetDiskSize = DiskUtils.GetDiskTotalSizeInBytes(diskNumber);
                    LogWrapper.Logger.Info($"Target disk's size = {s_targetDiskSize} ({FileUtils.GetFileSizeDisplayName((long)s_targetDiskSize)})");
                    s_partitions = new Dictionary<string, Partition>();
                    s_userCreatedPartitions = new List<Partition>();
                    List<Partition> p = PartitionUtils.GetPartitionsOnDisk((int)diskNumber);
                    LogWrapper.Logger.Info($"OSRI Partition collection has got {p.Count} partitions.");
                    // -1 marks "not found", so the DSP test below and the WinRE comparison treat a
                    // missing partition as incorrect.
                    int WINRE_INDEX = -1, OS_INDEX = -1, DSP_INDEX = -1;
                    isWinReLocationCorrect = isDSPLocationCorrect = isESPLocationCorrect = false;
                    for (int i = 0; i < p.Count; i++)
                    {
                        // DSP, IMAGE and WINRETOOLS all need both the matching label and the
                        // Windows recovery type GUID; a matching label with any other type falls
                        // through to the later branches.
                        if (p[i].Label.Equals(ReservedPartitionNames.DSP, StringComparison.OrdinalIgnoreCase) &&
                            Utils.CompareGuids(p[i].GPTGUID, "DE94BBA4-06D1-4D40-A16A-BFD50179D6AC"))
                        {
                            s_partitions.Add(ReservedPartitionNames.DSP, p[i]);
                            LogWrapper.Logger.Info($"OSRI Partition collection has got {ReservedPartitionNames.DSP} partitions.");
                            DSP_INDEX = p[i].PartitionIndex;
                            LogWrapper.Logger.Info($"OSRI Partition collection has found DSP partition index={DSP_INDEX}.");
                        }
                        else if (p[i].Label.Equals(ReservedPartitionNames.IMAGE, StringComparison.OrdinalIgnoreCase) &&
                            Utils.CompareGuids(p[i].GPTGUID, "DE94BBA4-06D1-4D40-A16A-BFD50179D6AC"))
                        {
                            s_partitions.Add(ReservedPartitionNames.IMAGE, p[i]);
                            LogWrapper.Logger.Info($"OSRI Partition collection has got {ReservedPartitionNames.IMAGE} partitions.");
                        }
                        else if (p[i].Label.Equals(ReservedPartitionNames.WINRETOOLS, StringComparison.OrdinalIgnoreCase) &&
                            Utils.CompareGuids(p[i].GPTGUID, "DE94BBA4-06D1-4D40-A16A-BFD50179D6AC"))
                        {
                            s_partitions.Add(ReservedPartitionNames.WINRETOOLS, p[i]);
                            WINRE_INDEX = p[i].PartitionIndex;
                            LogWrapper.Logger.Info($"OSRI Partition collection has got {ReservedPartitionNames.WINRETOOLS} partitions.");
                        }
                        else if (p[i].Label.Equals(ReservedPartitionNames.ESP, StringComparison.OrdinalIgnoreCase) &&
                            Utils.CompareGuids(p[i].GPTGUID, "C12A7328-F81F-11D2-BA4B-00A0C93EC93B"))
                        {
                            s_partitions.Add(ReservedPartitionNames.ESP, p[i]);
                            LogWrapper.Logger.Info($"OSRI Partition collection has got {ReservedPartitionNames.ESP} partitions.");
                            isESPLocationCorrect = p[i].PartitionIndex == ESP_PARITION_INDEX;
                            LogWrapper.Logger.Info($"OSRI Partition collection set isESPLocationCorrect={isESPLocationCorrect} as its index is {i}");
                        }
                        else if (p[i].Label.Equals(ReservedPartitionNames.OS, StringComparison.OrdinalIgnoreCase) &&
                            Utils.CompareGuids(p[i].GPTGUID, "EBD0A0A2-B9E5-4433-87C0-68B6B72699C7"))
                        {
                            s_partitions.Add(ReservedPartitionNames.OS, p[i]);
                            OS_INDEX = p[i].PartitionIndex;
                            LogWrapper.Logger.Info($"OSRI Partition collection has got {ReservedPartitionNames.OS} partitions.");
                        }
                        else if (Utils.CompareGuids(p[i].GPTGUID, "E3C9E316-0B5C-4DB8-817D-F92DF00215AE"))
                        {
                            s_partitions[ReservedPartitionNames.MSR] = p[i];
                            LogWrapper.Logger.Info($"OSRI Partition collection has got {ReservedPartitionNames.MSR} partitions.");
                        }
                        else if (Utils.CompareGuids(p[i].GPTGUID, "EBD0A0A2-B9E5-4433-87C0-68B6B72699C7"))
                        {
                            s_userCreatedPartitions.Add(p[i]);
                        }

                        // Checked only once the DSP has been seen and its index is above p.Count -
                        // 3. With 6 partitions, for example, the DSP index must be 4 or 5. Each
                        // later iteration overwrites the flag, so the last partition examined
                        // decides the result.
                        if (DSP_INDEX > 0 && DSP_INDEX > p.Count - 3)
                        {
                            // Example with 6 partitions in index order: if the DSP is at 4, its
                            // own iteration sets false (4 != 5), then a FAT32 or exFAT partition
                            // at 5 sets true. If the DSP is at 5, its own iteration sets true.
                            if (p[i].PartitionIndex > DSP_INDEX)
                            {
                                isDSPLocationCorrect = p[i].FileSystem == FileSystem.FAT32 ||
                                                       p[i].FileSystem == FileSystem.exFAT;
                            }
                            else
                            {
                                isDSPLocationCorrect = (DSP_INDEX == p.Count - 1);
                            }
                            LogWrapper.Logger.Info($"OSRI Partition collection has set isDSPLocationCorrect={isDSPLocationCorrect} as the partition {p[i].PartitionIndex} which is large than the DSP partition index {DSP_INDEX} and its file system is {p[i].FileSystem.ToString()}.");
                        }
                    }

                    // True only when the WinRE tools partition directly follows the OS partition;
                    // if either is missing, -1 never equals the other index plus 1, so the flag is
                    // false.
                    isWinReLocationCorrect = (WINRE_INDEX == OS_INDEX + 1);

                    s_completed = true;
                }
            }
        }

        /// <summary>
        /// Forces the next constructor call to rescan. Until then s_partitions is null, so the
        /// indexer and the other instance members that use it throw.
        /// </summary>
        public static void Clean()
        {
            s_partitions.Clear();
            s_userCreatedPartitions.Clear();
            s_targetDiskSize = 0;
            s_partitions = null;
            s_completed = false;
            isESPLocationCorrect = isDSPLocationCorrect = false;
        }

        /// <summary>
        /// Returns null for an absent name instead of throwing.
        /// </summary>
        public Partition this[string partitionName]
        {
            get
            {
                if (s_partitions.ContainsKey(partitionName))
                    return s_partitions[partitionName];
                else
                    return null;
            }
        }

        /// <summary>      
        /// Need to calculate the size between the largest user created partition and the partition which is next to the user created partition. If there is not next other partition, given the target disk's size.      
        /// </summary>      
        public long GetUserAffectedUnallocatedFreeSpaceSizeInBytes()
        {
            // The -1 offset lets any real partition beat the starting value, and the
            // Int64.MaxValue values act as "none found" markers that are tested later.
            long lastUserCreatedPartitionOffset = -1,
                lastUserCreatedPartitionSize = 0,
                subsequentPartitionOffset = Int64.MaxValue,
                firstHiddenPartitionOffset = Int64.MaxValue;
            string lastUserCreatedPartitionName = string.Empty;
            foreach (string name in s_partitions.Keys)
            {
                // Among the stored reserved partitions only OS has the basic data type, so this
                // picks up the OS partition. DSP, IMAGE and WINRETOOLS feed the first-hidden
                // offset; MSR and ESP are skipped.
                if (Utils.CompareGuids(s_partitions[name].GPTGUID, "EBD0A0A2-B9E5-4433-87C0-68B6B72699C7"))
                {
                    if (s_partitions[name].Offset > lastUserCreatedPartitionOffset)
                    {
                        lastUserCreatedPartitionOffset = s_partitions[name].Offset;
                        lastUserCreatedPartitionSize = s_partitions[name].Size;
                        lastUserCreatedPartitionName = s_partitions[name].Label;
                    }
                }
                else if (string.Compare(name, ReservedPartitionNames.MSR, true) != 0 &&
                    string.Compare(name, ReservedPartitionNames.ESP, true) != 0 &&
                    s_partitions[name].Offset < firstHiddenPartitionOffset)
                    firstHiddenPartitionOffset = s_partitions[name].Offset;
            }
            LogWrapper.Logger.Info($"The first hidden partition's offset is {firstHiddenPartitionOffset} ({FileUtils.GetFileSizeDisplayName(firstHiddenPartitionOffset)}).");
            // With no OS or user partition, the result is the space from the end of the ESP to the
            // first hidden partition (or the disk end). For example, ESP at 1,048,576 with size
            // 104,857,600 and the first hidden partition at 1,000,000,000 gives 894,093,824.
            if (lastUserCreatedPartitionName == string.Empty && s_userCreatedPartitions.Count == 0) //No user created partition
            {
                if (firstHiddenPartitionOffset == Int64.MaxValue)
                    firstHiddenPartitionOffset = (long)s_targetDiskSize;
                if (s_partitions.ContainsKey(ReservedPartitionNames.ESP))
                    return firstHiddenPartitionOffset - s_partitions[ReservedPartitionNames.ESP].Offset - s_partitions[ReservedPartitionNames.ESP].Size;
                return firstHiddenPartitionOffset;
            }

            // User partitions can lie beyond the OS partition, so the furthest one by offset wins.
            for (int i = 0; i < s_userCreatedPartitions.Count; i++)
            {
                if (s_userCreatedPartitions[i].Offset > lastUserCreatedPartitionOffset)
                {
                    lastUserCreatedPartitionOffset = s_userCreatedPartitions[i].Offset;
                    lastUserCreatedPartitionSize = s_userCreatedPartitions[i].Size;
                    lastUserCreatedPartitionName = s_userCreatedPartitions[i].Label;
                }
            }

            LogWrapper.Logger.Info($"The last user created partition is {lastUserCreatedPartitionName}.");
            LogWrapper.Logger.Info($"The last user affected partition's offset = {lastUserCreatedPartitionOffset} ({FileUtils.GetFileSizeDisplayName(lastUserCreatedPartitionOffset)})");
            LogWrapper.Logger.Info($"The last user affected partition's size = {lastUserCreatedPartitionSize} ({FileUtils.GetFileSizeDisplayName(lastUserCreatedPartitionSize)})");
            // Only stored reserved partitions, including MSR and ESP, are searched for the nearest
            // one that starts after the last user partition.
            foreach (string name in s_partitions.Keys)
            {
                if (s_partitions[name].Offset > lastUserCreatedPartitionOffset && s_partitions[name].Offset < subsequentPartitionOffset)
                    subsequentPartitionOffset = s_partitions[name].Offset;
            }

            long freeSpaceSize = 0;
            if (subsequentPartitionOffset == long.MaxValue)
            {
                LogWrapper.Logger.Info($"No subsequent partition.");
                // With nothing after it, the disk end bounds the space: a 1,000,000,000-byte disk
                // with the last partition at 600,000,000 and size 300,000,000 leaves 100,000,000.
                freeSpaceSize = (long)s_targetDiskSize - lastUserCreatedPartitionOffset - lastUserCreatedPartitionSize;
            }
            else
            {
                LogWrapper.Logger.Info($"The subsequent partition's offset = {subsequentPartitionOffset} ({FileUtils.GetFileSizeDisplayName(subsequentPartitionOffset)})");
                freeSpaceSize = subsequentPartitionOffset - lastUserCreatedPartitionOffset - lastUserCreatedPartitionSize;
            }

            LogWrapper.Logger.Info($"User affected unallocated space size = {freeSpaceSize} ({FileUtils.GetFileSizeDisplayName(freeSpaceSize)})");
            return freeSpaceSize;
        }

        public bool ContainsPartition(string partitionName)
        {
            return s_partitions.ContainsKey(partitionName);
        }

        /// <summary>
        /// Returns true only for ESP, DSP or WINRETOOLS when the partition is present and its
        /// recorded checks pass; any other name yields false even if that partition exists.
        /// </summary>
        public bool IsTorritixPartitionForCloudSos(string partitionName)
        {
            bool isPartitionCorrect = ContainsPartition(partitionName);

            if (isPartitionCorrect)
            {
                if (string.Equals(partitionName, ReservedPartitionNames.ESP, StringComparison.InvariantCultureIgnoreCase))
                {
                    isPartitionCorrect = isESPLocationCorrect;
                }
                else if (string.Equals(partitionName, ReservedPartitionNames.DSP, StringComparison.InvariantCultureIgnoreCase))
                {
                    isPartitionCorrect = isDSPLocationCorrect && isDspPartitionSizeInNormalRangeForCloudSos(s_partitions[partitionName].Size);
                }
                else if (string.Equals(partitionName, ReservedPartitionNames.WINRETOOLS, StringComparison.InvariantCultureIgnoreCase))
                {
                    isPartitionCorrect = isWinReLocationCorrect;
                }
                else
                {
                    isPartitionCorrect = false;
                }
            }
            return isPartitionCorrect;
        }

        /// <summary>
        /// Accepts sizes from min to twice min, where min = SOS ramdisk "sources" size + system
        /// drive "apps" size + 536,870,912. For example, 4,000,000,000 + 1,000,000,000 + buffer
        /// gives 5,536,870,912, so the accepted range ends at 11,073,741,824.
        /// </summary>
        private bool isDspPartitionSizeInNormalRangeForCloudSos(long dspSize)
        {
            bool isInMormal = false;
            DirectoryInfo sysRata = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.System));
            // Root of the drive holding the system folder; a missing root makes the check return
            // false.
            string systemRamdisk = sysRata.Root?.Name;
            if (string.IsNullOrEmpty(systemRamdisk))
            {
                LogWrapper.Logger.Error($"Failed to find the System Ramdisk drive");
                return isInMormal;
            }

            // If the SOS ramdisk device has no drive path, the DSP size cannot be judged and the
            // check fails.
            string sosRamdisk = PartitionUtils.GetDrivePath("\\device\\SOSRamDisk");
            if (string.IsNullOrEmpty(sosRamdisk))
            {
                LogWrapper.Logger.Error($"Failed to find the bios connect Ramdisk drive");
                return isInMormal;
            }

            string sos_sources_path = Path.Combine(sosRamdisk, "sources");
            string sos_apps_path = Path.Combine(systemRamdisk, "apps");
            long sosFileSize = FileUtils.GetDirectorySize(new DirectoryInfo(sos_sources_path), false);
            long sosAppsSize = FileUtils.GetDirectorySize(new DirectoryInfo(sos_apps_path), false);
            long minDspSize = sosFileSize + sosAppsSize + DSP_SIZE_BUFFER;
            isInMormal = dspSize >= minDspSize && dspSize <= minDspSize * 2;
            LogWrapper.Logger.Info($"Sos wim folder size is {sosFileSize}, Apps folder size is {sosAppsSize}, DSP partition size is {dspSize} and it is in normal range result is {isInMormal}");
            return isInMormal;
        }
    }
}
