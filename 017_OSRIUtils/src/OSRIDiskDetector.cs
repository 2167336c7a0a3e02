/*
 * Picks which internal disk a cloud restore should target and reads partition facts about disks.
 * GetValidDisks enumerates disks and drops external, undersized and MBR ones. It scores each
 * remaining disk through DetectDiskData, which relies on EnumerateVolumeNames drive roots and
 * IdentifyPartition file probes, and through CalculateDiskPoints, then marks the best disk as
 * recommended. The disk the caller picks is stored in shared static state by ChooseDisk, and
 * GetDSPPartition later reads it to fill DSPDriveLetter, so ChooseDisk should run first.
 * EnumerateDiskSchema and GetDiskInfo re-enumerate the disks on every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Diagnostics;

using log = LogWrapper;
using diskmgmt;
using utilities;
using SoltaDor;
using Microsoft.WMI.Storage;

namespace OSRIUtils
{
    public class OSRIDiskDetector
    {
        /// <summary>
        /// Minimal disk size accepted for restore, 55 GiB.
        /// </summary>
        private const Int64 MINIMAL_SIZE_DESIRED_IN_BYTES = 55L * 1024 * 1024 * 1024;

        /// <summary>
        /// Compared with each partition's GPT type GUID, together with the DSP label, to find the
        /// DSP partition in GetDSPPartition.
        /// </summary>
        private const string DSP_PARTITION_GUID = "DE94BBA4-06D1-4D40-A16A-BFD50179D6AC";

        /// <summary>
        /// Key looked up in OSCriticalFileSettings to get the files whose presence marks a Windows
        /// 10 volume.
        /// </summary>
        private const string OS_IDENTITY_WIN_10 = "Win10";

        /// <summary>
        /// Scores for ranking disks in GetValidDisks, where a higher value wins: Windows 10 with an
        /// ESP beats Windows 10 alone, which beats a blank disk, which beats any other disk.
        /// </summary>
        private struct DiskPointsForSelection
        {
            public const Int32 DISK_HAVING_NO_WINDOWS = 1;
            public const Int32 DISK_BLANK = 2;
            public const Int32 DISK_HAVING_WINDOWS_10_NO_ESP = 3;
            public const Int32 DISK_HAVING_WINDOWS_10_AND_ESP = 4;
        }

        /// <summary>
        /// Disk chosen for restore; it is null until ChooseDisk is called and, being static, is
        /// shared by every caller.
        /// </summary>
        private static Int32? s_diskNumber = null;

        public static void ChooseDisk(Int32 argDiskNumber)
        {
            s_diskNumber = argDiskNumber;
        }

        public static Int32? CurrentDiskNumber()
        {
            return s_diskNumber;
        }

        /// <summary>
        /// Set by GetDSPPartition to the drive letter of the DSP partition on the chosen disk; it
        /// keeps its previous value when no such partition is found.
        /// </summary>
        public static string DSPDriveLetter { get; set; }

        /// <summary>
        /// Returns the restore candidates and, through argDefaultChoice, the index of the
        /// recommended one in the returned list, or -1 when that list is empty. Every disk that
        /// survives filtering is scored, and since the lowest score is 1, the first scored disk
        /// always becomes the provisional best.
        /// </summary>
        public static List<OSRIDiskItem> GetValidDisks(out Int32 argDefaultChoice)
        {
            argDefaultChoice = -1;
            UInt32 measuredDiskNumber = 0;
            DiskType measuredDiskType = DiskType.Unknown;
            UInt64 measuredDiskSize = 0;
            List<OSRIDiskItem> disks = DiskUtils.GetDiskMOMap<OSRIDiskItem>();
            if (disks.Count > 0)
            {
                // I shall let the disk with the most weight to be the default choice. 
                Int32 weightCriteria = 0;
                // Walks backwards so that RemoveAt does not shift the indices of disks not yet
                // visited.
                for (Int32 i = disks.Count - 1; i >= 0; i--)
                {
                    //Eliminate non-Internl Disk.
                    if (!disks[i].IsInternalDisk)
                    {
                        disks.RemoveAt(i);
                        continue;
                    }

                    //Eliminate disks having less than 55GB.
                    if (disks[i].Size < MINIMAL_SIZE_DESIRED_IN_BYTES)
                    {
                        disks.RemoveAt(i);
                        continue;
                    }

                    // Disk layouts are different in two scenarios BM(GPT) and SCCM(MBR), ignore MBR
                    if ((disks[i].Type == DiskType.GPT) ||
                        (disks[i].Type == DiskType.Blank))
                    {
                        Boolean havingW10 = false;
                        Boolean havingESP = false;

                        // Is the critical files existing in this disk?
                        Dictionary<UInt32, List<String>> diskVolumeNameMap = EnumerateVolumeNames();
                        if (diskVolumeNameMap.ContainsKey(disks[i].Number))
                        {
                            DetectDiskData(disks[i], diskVolumeNameMap[disks[i].Number], out havingW10, out havingESP);
                        }

                        if (havingW10)
                        {
                            disks[i].DataType = OSRIDiskDataType.Windows10;
                        }

                        Int32 diskPoints = CalculateDiskPoints(disks[i], havingW10, havingESP);

                        // A higher score replaces the current best outright; equal scores go
                        // through the tie rounds below.
                        if (diskPoints > weightCriteria)
                        {
                            weightCriteria = diskPoints;
                            measuredDiskNumber = disks[i].Number;
                            measuredDiskType = disks[i].Type;
                            measuredDiskSize = disks[i].Size;
                        }
                        else
                        {
                            // Ties: a Blank-type disk beats a non-Blank one, and a Blank best is
                            // never displaced by a non-Blank disk. Between two disks of the same
                            // kind the larger wins, and equal sizes go to the disk visited later,
                            // which is the lower index. Example: two GPT disks both scoring 4, one
                            // 256 GiB and one 512 GiB, end with the 512 GiB disk chosen.
                            if (diskPoints == weightCriteria)
                            {
                                // Round 1, Blank disk has the first priority.
                                if ((disks[i].Type != DiskType.Blank) && (measuredDiskType != DiskType.Blank))
                                {
                                    // Round 2, With the same type, keep the larger disk for restore.
                                    if (measuredDiskSize <= disks[i].Size)
                                    {
                                        measuredDiskNumber = disks[i].Number;
                                        measuredDiskType = disks[i].Type;
                                        measuredDiskSize = disks[i].Size;
                                    }
                                }
                                else if ((measuredDiskType != DiskType.Blank) && (disks[i].Type == DiskType.Blank))
                                {
                                    measuredDiskNumber = disks[i].Number;
                                    measuredDiskType = disks[i].Type;
                                    measuredDiskSize = disks[i].Size;
                                }
                                else
                                {
                                    // Round 2, With the same type, keep the larger disk for restore.
                                    if ((measuredDiskType == DiskType.Blank) && (disks[i].Type == DiskType.Blank))
                                    {
                                        if (measuredDiskSize <= disks[i].Size)
                                        {
                                            measuredDiskNumber = disks[i].Number;
                                            measuredDiskType = disks[i].Type;
                                            measuredDiskSize = disks[i].Size;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Delete MBRs. 
                        disks.RemoveAt(i);
                    }
                }

                // Finds the chosen disk's position in the filtered list; when the list is empty
                // this loop does nothing and argDefaultChoice stays -1.
                for (Int32 j = 0; j < disks.Count; j++)
                {
                    if (disks[j].Number == measuredDiskNumber)
                    {
                        disks[j].IsRecommended = true;
                        argDefaultChoice = j;
                        break;
                    }
                }
            }

            log.Logger.Info(string.Format("Disk detector has listed {0} for Cloud Restore Disk Selection, {1} is the default choice.", disks.Count, argDefaultChoice));
            return disks;
        }

        /// <summary>
        /// Maps each disk number to the root paths, such as C:\, of its partitions that have a
        /// drive letter; a partition whose letter is only spaces or NUL characters after trimming
        /// is skipped.
        /// </summary>
        public static Dictionary<UInt32, List<string>> EnumerateVolumeNames()
        {
            Dictionary<UInt32, List<string>> volumeNameMap = new Dictionary<UInt32, List<string>>();

            foreach (MSFT_PartitionToVolume volumePartition in MSFT_PartitionToVolume.GetInstances())
            {
                MSFT_PARTITION partition = new MSFT_PARTITION(volumePartition.Partition);

                string driveLetter = Convert.ToString(partition.DriveLetter).Trim(' ', '\0');
                if (!string.IsNullOrEmpty(driveLetter))
                {
                    driveLetter = driveLetter + @":\";
                    if (volumeNameMap.ContainsKey(partition.DiskNumber))
                    {
                        volumeNameMap[partition.DiskNumber].Add(driveLetter);
                    }
                    else
                    {
                        List<String> driveLetters = new List<String>();
                        driveLetters.Add(driveLetter);
                        volumeNameMap.Add(partition.DiskNumber, driveLetters);
                    }
                }
            }

            return volumeNameMap;
        }

        /// <summary>
        /// Returns each disk's partition offsets keyed by disk serial number, with the keys
        /// inserted in sorted order and each offset list sorted ascending. Disks that share a
        /// serial number share one offset list, and partitions on disks that DiskUtils does not
        /// list are ignored.
        /// </summary>
        public static Dictionary<string, List<ulong>> EnumerateDiskSchema()
        {
            //Disk number , serial number
            Dictionary<uint, string> serialNumberMap = new Dictionary<uint, string>();

            List<OSRIDiskItem> disks = DiskUtils.GetDiskMOMap<OSRIDiskItem>();

            foreach(OSRIDiskItem disk in disks)
            {
                // Add throws ArgumentException if two disks report the same number.
                serialNumberMap.Add(disk.Number, disk.SerialNumber);
            }

            Dictionary<string, List<ulong>> publicDisk = new Dictionary<string, List<ulong>>();

            foreach (MSFT_PARTITION partition in MSFT_PARTITION.GetInstances())
            {
                if (serialNumberMap.ContainsKey(partition.DiskNumber))
                {
                    if (publicDisk.ContainsKey(serialNumberMap[partition.DiskNumber]))
                    {
                        publicDisk[serialNumberMap[partition.DiskNumber]].Add(partition.Offset);
                    }
                    else
                    {
                        List<ulong> offsets = new List<ulong>();
                        offsets.Add(partition.Offset);
                        publicDisk.Add(serialNumberMap[partition.DiskNumber], offsets);
                    }
                }
            }

            Dictionary<string, List<ulong>> schema = publicDisk.OrderBy(p => p.Key).ToDictionary(p => p.Key, o => o.Value);
            // Sorting each list in place is allowed during this loop because only list contents
            // change, not the dictionary's keys.
            foreach (string key in schema.Keys)
            {
                schema[key].Sort();
            }

            return schema;
        }

        /// <summary>
        /// Reports whether the disk has an ESP and whether any of argVolumeNames holds a Windows 10
        /// critical file. The ESP flag is set first, so it is still valid when the Win10 settings
        /// entry is missing or empty and the method returns early with argHavingWindows10 false.
        /// </summary>
        public static void DetectDiskData(OSRIDiskItem argDisk, List<String> argVolumeNames, out Boolean argHavingWindows10, out Boolean argHavingESP)
        {
            argHavingWindows10 = false;
            argHavingESP = false;

            // A null partition list makes the lifted comparison false, so it counts as no ESP.
            if (PartitionUtils.GetSpecialPartitionNumbers(argDisk.Number, PartitionType.ESP)?.Count > 0)
            {
                argHavingESP = true;
            }

            // Determined based on identities.
            OSCriticalFileSettings Settings = new OSCriticalFileSettings();
            if (!Settings.ContainsKey(OS_IDENTITY_WIN_10))
            {
                log.Logger.Warn("System cannot identify OS of Win10.");
                return;
            }
            List<OSIdentityDatum> PreOSVerifyData = Settings[OS_IDENTITY_WIN_10];
            if (PreOSVerifyData.Count == 0)
            {
                log.Logger.Warn("System cannot identify OS of Win10.");
                return;
            }
            // Stops at the first volume root where IdentifyPartition finds any critical file.
            for (int j = 0; j < argVolumeNames.Count; j++)
            {
                if (IdentifyPartition(argVolumeNames[j], PreOSVerifyData))
                {
                    argHavingWindows10 = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Linear search over a fresh disk enumeration; returns null when no disk has that number.
        /// </summary>
        public static OSRIDiskItem GetDiskInfo(UInt32 diskNumber)
        {
            List<OSRIDiskItem> disks = DiskUtils.GetDiskMOMap<OSRIDiskItem>();
            for (int i = 0; i < disks.Count; i++)
            {
                if (disks[i].Number == diskNumber)
                {
                    return disks[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Scans the partitions of the chosen disk for one labelled DSP that also has the DSP type
        /// GUID, and stores its drive letter. The loop has no break, so with several matches the
        /// last one wins. Any exception is logged and not rethrown, leaving DSPDriveLetter
        /// unchanged.
        /// </summary>
        public static void GetDSPPartition()
        {
            try
            {
                // When no disk has been chosen, the parse fails and diskNumber is 0, so disk 0 is
                // scanned.
                Int32.TryParse(CurrentDiskNumber().ToString(), out int diskNumber);
                List<Partition> Partitions = null;
                Partitions = PartitionUtils.GetPartitionsOnDisk(diskNumber);
                if (Partitions != null)
                {
                    for (int i = 0; i < Partitions.Count; ++i)
                    {
                        if ((Partitions[i].Label.Equals(ReservedPartitionNames.DSP, StringComparison.OrdinalIgnoreCase))
                            && (Utils.CompareGuids(Partitions[i].GPTGUID, DSP_PARTITION_GUID)))
                        {
                            DSPDriveLetter = Partitions[i].DriveLetter;
                        }
                    }
                }
                log.Logger.Debug("GetDSPPartition:" + DSPDriveLetter);
            }
            catch (Exception ex)
            {
                log.Logger.Error("GetDSPPartition Error:" + ex.ToString());
            }
        }


        /// <summary>
        /// Scores one disk using DiskPointsForSelection, and the blank test comes first. For
        /// example, a 100 GiB disk whose free plus unallocated bytes total 100 GiB scores 2
        /// regardless of the Windows 10 flag. Otherwise Windows 10 gives 3, or 4 with an ESP, and
        /// anything else gives 1.
        /// </summary>
        private static Int32 CalculateDiskPoints(OSRIDiskItem argDisk, Boolean argHavingWindows10, Boolean argHavingESP)
        {
            Int32 returnValue = DiskPointsForSelection.DISK_HAVING_NO_WINDOWS;

            if (argDisk.FreeSizeInBytes + argDisk.UnallocatedSizeInBytes == argDisk.Size)
            {
                returnValue = DiskPointsForSelection.DISK_BLANK;
            }
            else if (argHavingWindows10)
            {
                returnValue = DiskPointsForSelection.DISK_HAVING_WINDOWS_10_NO_ESP;
                if (argHavingESP)
                {
                    returnValue = DiskPointsForSelection.DISK_HAVING_WINDOWS_10_AND_ESP;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// True as soon as any listed relative path exists under the drive root; an empty list
        /// gives false.
        /// </summary>
        private static Boolean IdentifyPartition(String argDriveRootName, List<OSIdentityDatum> argCriticalFiles)
        {
            Boolean result = false;
            for (int i = 0; i < argCriticalFiles.Count; i++)
            {
                string thisFile = argCriticalFiles[i].FileRelativePath;
                if (File.Exists(Path.Combine(argDriveRootName, thisFile)))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
    }
}
