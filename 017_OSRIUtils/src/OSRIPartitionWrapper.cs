using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Text.RegularExpressions;
using DorviNor;
using diskmgmt;
using Microsoft.WMI.Storage;
using USMTUtils;
using utilities;
using PartitionKind = OSRIUtils.PartitionKindNames;
using PartitionTypeName = OSRIUtils.PartitionTypeNames;

namespace OSRIUtils
{
    public class OSRIPartitionWrapper
    {
        const ulong ONBOX_IMAGE_PARTITION_BUFFER_SIZE = 3221225472; // this is for additional SOS to save log file and cloned files.
        const string LOG_CONTENT_PREFIX = "Partioning - ";
        static CultureInfo ENCULTURE = new CultureInfo("en");
        static Dictionary<SoltaDor.PartitionType, string> s_specialPartitions;
        public event OSRIPartitioningEventHandler OnRecreating;
        const string SCHEMA_XML_FILE_NAME = "partition_schema_manifest.xml";
        readonly string SCHEMA_PATH_IN_RAM;
        const string NTFS_PARTITION_LABLE = "Media";

        public static int s_targetDiskNumber = 0;

        static string s_largestNTFSDriveName = null;
        static bool s_isPostRecreatingProc = false;

        static long s_onboxRequiredSize = 0;

        static bool s_skipPostRecreatingProcForCloudSos = false;

        public OSRIPartitionWrapper()
        {
            SCHEMA_PATH_IN_RAM = $"Config{Path.DirectorySeparatorChar}{SCHEMA_XML_FILE_NAME}";
            OnRecreating += new OSRIPartitioningEventHandler(OSRIPartitionWrapper_OnRecreating);
        }

        public static void RestartPartitionRecreatingProcess()
        {
            // In cloud SOS.
            // This parameter will be false forever in first process.
            // So we need to get the right on in the 1st process.
            if (SOSCore.SOSSession.IsBootDriveRamDisk && s_skipPostRecreatingProcForCloudSos)
            {
                s_skipPostRecreatingProcForCloudSos = false;
                LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}No Need to Restart Partition Recreating Process!");
                return;
            }

            LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}Restart Partition Recreating Process.");

            s_isPostRecreatingProc = true;

            if (s_specialPartitions != null)
            {
                s_specialPartitions.Clear();
                s_specialPartitions = null;
            }
        }

        public static void SetOnboxCloudRestoreRequitedSize(long lSizeInBytes)
        {
            s_onboxRequiredSize = lSizeInBytes;
            LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}SetOnboxCloudRestoreRequitedSize = {lSizeInBytes} ({FileUtils.GetFileSizeDisplayName(lSizeInBytes)})");
        }

        public static bool HasPartition(SoltaDor.PartitionType argPartitionType)
        {
            if (s_specialPartitions == null)
            {
                return false;
            }
            if (s_specialPartitions.ContainsKey(argPartitionType))
            {
                return true;
            }
            return false;
        }

        public string GetNTFSVolumeLetterInUSB(string argBootableUSBDriveName, out int diskNo)
        {
            diskNo = -1;
            if (string.IsNullOrEmpty(s_largestNTFSDriveName))
            {
                diskNo = GetLargestNTFSVolumeLetterInUSB(argBootableUSBDriveName);
            }
            return s_largestNTFSDriveName;
        }

        /// <summary>
        /// Notify listener on progress is being updated.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OSRIPartitionWrapper_OnRecreating(object sender, OSRIPartitioningEventArgs e)
        {
        }

        public string this[SoltaDor.PartitionType argPartitionType]
        {
            get
            {
                if (s_specialPartitions == null)
                {
                    if (!CreatePartitions())
                    {
                        throw new OSRIApplySchemaException("Recreating partition failed.");
                    }
                }
                if (s_specialPartitions == null)
                {
                    throw new OSRIApplySchemaException("Recreating partition failed.");
                }
                if (s_specialPartitions.ContainsKey(argPartitionType))
                {
                    return s_specialPartitions[argPartitionType] + @":\";
                }
                else
                {
                    throw new OSRIApplySchemaException($"Special partition {argPartitionType.ToString()} was not found after the partition recreation.");
                }
            }
        }

        public bool CreatePartitions()
        {
            LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}Starts recreating partition.");
            OnRecreating(this, new OSRIPartitioningEventArgs(OSRIPartitioningStatus.Praparing, 100));
            bool bSucceeded = false;
            string schemaLocalPath = string.Empty;

            OnRecreating(this, new OSRIPartitioningEventArgs(OSRIPartitioningStatus.Translating, 5));
            PartitionManifestParser partitionSchemaParser = new PartitionManifestParser();

            if (GetLocalSchemaPath(out schemaLocalPath))
            {
                OnRecreating(this, new OSRIPartitioningEventArgs(OSRIPartitioningStatus.Translating, 45));
                LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}Partition schema was downloaded successfully to {schemaLocalPath}.");
                partitionSchemaParser.Parse(schemaLocalPath, SchemaCondition.None, SchemaMode.None);
            }
            else
            {
                LogWrapper.Logger.Error($"{LOG_CONTENT_PREFIX}System didn't find any partition schema, cannot continue without partition schema file.");
                return bSucceeded;
            }

            OnRecreating(this, new OSRIPartitioningEventArgs(OSRIPartitioningStatus.Translating, 100));

            int layoutIndex = GetDiskLayoutIndex(partitionSchemaParser.DisklayoutsData.DisklayoutList);

            if (RecreatePartitions(partitionSchemaParser.DisklayoutsData.DisklayoutList[layoutIndex].PartionList, out s_specialPartitions))
            {
                OSRIPartitionCollection.Clean();
                OSRIPartitionCollection partitions = new OSRIPartitionCollection((uint)s_targetDiskNumber);

                if (!s_specialPartitions.ContainsKey(SoltaDor.PartitionType.ESP) && partitions.ContainsPartition(ReservedPartitionNames.ESP))
                {
                    s_specialPartitions.Add(SoltaDor.PartitionType.ESP, partitions[ReservedPartitionNames.ESP].DriveLetter);
                }
                if (!s_specialPartitions.ContainsKey(SoltaDor.PartitionType.TorritixSupport) && partitions.ContainsPartition(ReservedPartitionNames.DSP))
                {
                    s_specialPartitions.Add(SoltaDor.PartitionType.TorritixSupport, partitions[ReservedPartitionNames.DSP].DriveLetter);
                }
                if (!s_specialPartitions.ContainsKey(SoltaDor.PartitionType.Image) && partitions.ContainsPartition(ReservedPartitionNames.IMAGE))
                {
                    s_specialPartitions.Add(SoltaDor.PartitionType.Image, partitions[ReservedPartitionNames.IMAGE].DriveLetter);
                }
                if (!s_specialPartitions.ContainsKey(SoltaDor.PartitionType.OS) && partitions.ContainsPartition(ReservedPartitionNames.OS))
                {
                    s_specialPartitions.Add(SoltaDor.PartitionType.OS, partitions[ReservedPartitionNames.OS].DriveLetter);
                }
                if (!s_specialPartitions.ContainsKey(SoltaDor.PartitionType.WinreTools) && partitions.ContainsPartition(ReservedPartitionNames.WINRETOOLS))
                {
                    s_specialPartitions.Add(SoltaDor.PartitionType.WinreTools, partitions[ReservedPartitionNames.WINRETOOLS].DriveLetter);
                }

                foreach (SoltaDor.PartitionType key in s_specialPartitions.Keys)
                {
                    LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}Partition {key.ToString()}'s letter is {s_specialPartitions[key]}.");
                }
                bSucceeded = true;
            }
            else
            {
                LogWrapper.Logger.Error($"{LOG_CONTENT_PREFIX}Recreate partition failed with disk layout {layoutIndex} in the partition schema.");
            }

            return bSucceeded;
        }

        bool GetLocalSchemaPath(out string schemaLocalPath)
        {
            schemaLocalPath = string.Empty;

            if (!SOSCore.SOSSession.IsBootDriveExternal || SOSCore.SOSSession.IsSecondPartitionReadOnly || SOSCore.SOSSession.IsBootDriveReadOnly)
            {
                schemaLocalPath = Path.Combine(ProgramsInfo.CloudSOSDefaultDownloadPath, SCHEMA_PATH_IN_RAM);
                if (!File.Exists(schemaLocalPath))
                {
                    return false;
                }
            }
            else
            {
                int nNtfsDisk = -1;
                string bootableDrive = SoltaDor.PartitionInfoMng.GetSourceDrive();
                string largestLetter = GetNTFSVolumeLetterInUSB(bootableDrive, out nNtfsDisk);
                if (string.IsNullOrEmpty(largestLetter))
                {
                    throw new Exception("System cannot find the Cloud SOS USB while doing cloud restore.");
                }
                schemaLocalPath = Path.Combine(largestLetter, "OSRI", "Config", SCHEMA_XML_FILE_NAME);
                if (!File.Exists(schemaLocalPath))
                {
                    return false;
                }
            }

            return true;
        }

        int GetDiskLayoutIndex(List<Disklayout> diskLayouts)
        {
            int layoutIndex = -1;
            var versionLayouts = diskLayouts.Where(layout => !string.IsNullOrEmpty(layout.MinVersion));
            if (versionLayouts != null && versionLayouts.Count() > 0)
            {
                Version curVersion = Assembly.GetExecutingAssembly().GetName().Version;
                foreach (Disklayout versionLayout in versionLayouts)
                {
                    Version schemaVersion = null;
                    if (Version.TryParse(versionLayout.MinVersion, out schemaVersion))
                    {
                        if (curVersion >= schemaVersion)
                        {
                            layoutIndex = diskLayouts.FindIndex(layout => string.Equals(layout.MinVersion, versionLayout.MinVersion, StringComparison.InvariantCultureIgnoreCase));
                            if (layoutIndex > -1)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                layoutIndex = diskLayouts.FindIndex(layout => layout.IsDefault);
            }
            if (layoutIndex <= -1)
                layoutIndex = 0;

            return layoutIndex;
        }

        ulong GetOnbox_RequiredSize()
        {
            ulong onboxRequiredSize = (ulong)s_onboxRequiredSize + ONBOX_IMAGE_PARTITION_BUFFER_SIZE;
            LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}System needs to have an Image partition of size " + FileUtils.GetFileSizeDisplayName((long)onboxRequiredSize));
            return onboxRequiredSize;
        }

        /// <summary>
        /// Recreate all partitions of target disk according to disk layout.
        /// </summary>
        /// <param name="partitionSchemas"></param>
        /// <returns>True means recreate succeeded.</returns>
        bool RecreatePartitions(List<PartitionSchema> partitionSchemas, out Dictionary<SoltaDor.PartitionType, string> argSpecialPartitions)
        {
            bool bSucceeded = false;
            argSpecialPartitions = null;
            argSpecialPartitions = new Dictionary<SoltaDor.PartitionType, string>();
            try
            {
                List<Disk> aDisks = DiskUtils.GetAllDisks();
                if (aDisks == null)
                {
                    LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}No disks on the target machine so that the recreation of partition cannot be continued.");
                    return bSucceeded;
                }

                int? currentDiskNumber = OSRIDiskDetector.CurrentDiskNumber();
                Disk currentDisk = null;
                if (currentDiskNumber == null)
                {
                    LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}No disks are chosen to perform the OSRI.");
                    return bSucceeded;
                }
                for (int i = 0; i < aDisks.Count; i++)
                {
                    if (aDisks[i].Number == currentDiskNumber)
                    {
                        currentDisk = aDisks[i];
                        break;
                    }
                }

                if (currentDisk == null)
                {
                    LogWrapper.Logger.Error($"{LOG_CONTENT_PREFIX}Unable to find a disk that meets size criteria.");
                    return bSucceeded;
                }

                int diskNumber = (int)currentDisk.Number;
                s_targetDiskNumber = diskNumber;

                OnRecreating(this, new OSRIPartitioningEventArgs(OSRIPartitioningStatus.Deleting, 10));
                OSRIPartitionCollection partitions = new OSRIPartitionCollection((uint)diskNumber);

                PartitionSchema winRETools = partitionSchemas.FirstOrDefault(pc => string.Equals(pc.Label, ReservedPartitionNames.WINRETOOLS, StringComparison.InvariantCultureIgnoreCase));
                partitionSchemas.Remove(winRETools);
                FormatPartitionSchemas(partitionSchemas, partitions);

                long lTotalSize = 0;
                List<Partition> aPartitions = FormatPartitions(partitionSchemas, Convert.ToInt64(currentDisk.Size), diskNumber, out lTotalSize);

                bool skipPostRamParProcess = false;

                if (SOSCore.SOSSession.IsBootDriveRamDisk && !s_isPostRecreatingProc)
                {
                    skipPostRamParProcess = !partitions.IsTorritixPartitionForCloudSos(ReservedPartitionNames.ESP) || !partitions.IsTorritixPartitionForCloudSos(ReservedPartitionNames.DSP);
                    LogWrapper.Logger.Info($"Should we clean the disk for cloud SOS? {skipPostRamParProcess}");
                }

                s_skipPostRecreatingProcForCloudSos = skipPostRamParProcess;

                OnRecreating(this, new OSRIPartitioningEventArgs(OSRIPartitioningStatus.Deleting, 20));


                string errMsg = string.Empty;
                if (SOSCore.SOSSession.IsBootDriveLocal || (SOSCore.SOSSession.IsBootDriveRamDisk && !skipPostRamParProcess))
                {
                    // Note:
                    // If sum of sizes of all partitions in schema is smaller than size of disk that is chosen to perform the OSRI on-box cloud restore, OSRI will use 'None' for the last one.
                    ulong curImagePartitionSize = 0;
                    ulong desiredOnboxSize = GetOnbox_RequiredSize();
                    Partition imageInSchema = aPartitions.FirstOrDefault(p => string.Equals(p.Label, ReservedPartitionNames.IMAGE, StringComparison.InvariantCultureIgnoreCase));
                    if (imageInSchema != null && imageInSchema.Size > 0)
                    {
                        desiredOnboxSize = Convert.ToUInt64(imageInSchema.Size);
                    }
                    LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}OSRI requires Image partition to have at least {FileUtils.GetFileSizeDisplayName((long)desiredOnboxSize)}.");

                    if (partitions.ContainsPartition(ReservedPartitionNames.IMAGE))
                    {
                        curImagePartitionSize = (ulong)partitions[ReservedPartitionNames.IMAGE].Size;
                        LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}The total size of existing Image partition is {FileUtils.GetFileSizeDisplayName((long)curImagePartitionSize)}");
                    }
                    else
                    {
                        LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}There is no Image partition on target disk.");
                    }

                    List<int> preservedPartitionNumbers = new List<int>();
                    bool bIncludeImagePartition = false;
                    long allSizeForNone = 0;
                    for (int i = aPartitions.Count - 1; i >= 0; i--)
                    {
                        if (string.Compare(aPartitions[i].Label, ReservedPartitionNames.DSP, true) == 0)
                        {
                            if (partitions.ContainsPartition(ReservedPartitionNames.DSP))
                            {
                                allSizeForNone += aPartitions[i].Size;
                                aPartitions.RemoveAt(i);
                                argSpecialPartitions[SoltaDor.PartitionType.TorritixSupport] = partitions[ReservedPartitionNames.DSP].DriveLetter;
                                preservedPartitionNumbers.Add(partitions[ReservedPartitionNames.DSP].PartitionIndex);
                                LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}DSP has been removed from partition sehema.");
                            }
                        }
                        else if (string.Compare(aPartitions[i].Label, ReservedPartitionNames.ESP, true) == 0)
                        {
                            if (partitions.ContainsPartition(ReservedPartitionNames.ESP))
                            {
                                aPartitions.RemoveAt(i);
                                argSpecialPartitions[SoltaDor.PartitionType.ESP] = partitions[ReservedPartitionNames.ESP].DriveLetter;
                                preservedPartitionNumbers.Add(partitions[ReservedPartitionNames.ESP].PartitionIndex);
                                LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}ESP has been removed from partition sehema.");
                            }
                        }
                        else if (string.Compare(aPartitions[i].Label, ReservedPartitionNames.IMAGE, true) == 0)
                        {
                            if ((desiredOnboxSize <= curImagePartitionSize) && partitions.ContainsPartition(ReservedPartitionNames.DSP) || s_isPostRecreatingProc) // Either it's on-box cloud restore, or DSP is valid, we can use existing Image parition as the Image partition for next steps.
                            {
                                allSizeForNone += aPartitions[i].Size;
                                aPartitions.RemoveAt(i);
                                argSpecialPartitions[SoltaDor.PartitionType.Image] = partitions[ReservedPartitionNames.IMAGE].DriveLetter;
                                preservedPartitionNumbers.Add(partitions[ReservedPartitionNames.IMAGE].PartitionIndex);
                                bIncludeImagePartition = true;
                                LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}Image has been removed from partition sehema.");
                            }
                        }
                        else if (string.Compare(aPartitions[i].Label, ReservedPartitionNames.OS, true) == 0)
                        {
                            bool bForceReCreationOsPar = SOSCore.SOSSession.IsBootDriveLocal && CloudOSRIWrapper.Instance.IsInplaceBackup;
                            bForceReCreationOsPar |= DataMigration.Instance.IsUSMT && !DataMigration.Instance.IsExternalDeviceUsed;
                            LogWrapper.Logger.Info($"Use USMT: {DataMigration.Instance.IsUSMT}, USMT contents on main OS: {DataMigration.Instance.IsExternalDeviceUsed}");

                            if (partitions.ContainsPartition(ReservedPartitionNames.OS) && (bForceReCreationOsPar || !s_isPostRecreatingProc))
                            {
                                aPartitions.RemoveAt(i);
                                preservedPartitionNumbers.Add(partitions[ReservedPartitionNames.OS].PartitionIndex);
                                argSpecialPartitions[SoltaDor.PartitionType.OS] = partitions[ReservedPartitionNames.OS].DriveLetter;
                                LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}OS has been removed from partition sehema.");
                            }
                        }
                        else if (string.Compare(aPartitions[i].Label, ReservedPartitionNames.MSR, true) == 0 && partitions.ContainsPartition(ReservedPartitionNames.OS) && partitions.ContainsPartition(ReservedPartitionNames.MSR))
                        {
                            if (s_isPostRecreatingProc)
                            {
                                if (aPartitions.Exists(p => string.Equals(p.Label, ReservedPartitionNames.OS, StringComparison.InvariantCultureIgnoreCase)))
                                {
                                    if (partitions[ReservedPartitionNames.MSR].Offset >= partitions[ReservedPartitionNames.OS].Offset)
                                    {
                                        continue;
                                    }
                                }
                            }
                            aPartitions.RemoveAt(i);
                            preservedPartitionNumbers.Add(partitions[ReservedPartitionNames.MSR].PartitionIndex);
                            LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}MSR has been removed from partition sehema.");
                        }
                    }

                    bool convertNone = false;
                    if (partitions.ContainsPartition(ReservedPartitionNames.WINRETOOLS) && partitions.IsTorritixPartitionForCloudSos(ReservedPartitionNames.WINRETOOLS))
                    {
                        if (s_isPostRecreatingProc)
                        {
                            convertNone = !aPartitions.Any(par => string.Equals(par.Label, ReservedPartitionNames.OS, StringComparison.InvariantCultureIgnoreCase));
                        }
                        else
                        {
                            convertNone = bIncludeImagePartition;
                        }
                    }
                    if (convertNone)
                    {
                        preservedPartitionNumbers.Add(partitions[ReservedPartitionNames.WINRETOOLS].PartitionIndex);
                        argSpecialPartitions[SoltaDor.PartitionType.WinreTools] = partitions[ReservedPartitionNames.WINRETOOLS].DriveLetter;
                        LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}WinreTools has been removed from partition sehema.");
                    }

                    OnRecreating(this, new OSRIPartitioningEventArgs(OSRIPartitioningStatus.Deleting, 50));

                    //!!!: only delete parititons exclude those preserved
                    RemovePartitionsForRecreating((uint)diskNumber, preservedPartitionNumbers);

                    // no pending status in opnbox cloud restore.
                    if (bIncludeImagePartition && !s_isPostRecreatingProc)
                    {
                        LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}System will be pending for OSRI download and them to process partition recreation.");
                        if (partitions.ContainsPartition(ReservedPartitionNames.OS))
                        {
                            argSpecialPartitions[SoltaDor.PartitionType.OS] = partitions[ReservedPartitionNames.OS].DriveLetter;
                        }
                        return true;
                    }
                    else
                    {
                        OnRecreating(this, new OSRIPartitioningEventArgs(OSRIPartitioningStatus.Deleting, 100));

                        OSRIPartitionCollection.Clean();
                        partitions = new OSRIPartitionCollection((uint)diskNumber);

#if (DEBUG) // In UIAutomation, here is not always executed in debug mode because there will be a mock dll in some cases, this will return null. Now we mark for debug, but need to enhance it if we want to run this logic in automation in relase mode.
                        if (partitions != null)
#endif
                        {
                            LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}System's got {aPartitions.Count} partitions from schema, and is going to format disk {diskNumber} in order to recreate these partitions on it.");
                        }

                        string leftLetterInUse = string.Empty;
                        long offsetPoint = GetPreCreatingOffset(aPartitions);
                        long sizeInBytesForPreCreating = GetPreCreatingSpaceInBytes(aPartitions, offsetPoint);
                        long preCreatingRequiredSize = sizeInBytesForPreCreating - allSizeForNone;
                        long lngUnallocatedSize = partitions.GetUserAffectedUnallocatedFreeSpaceSizeInBytes();

                        LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}lngUnallocatedSize: {lngUnallocatedSize}, lngPreCreatingRequiredSize: {preCreatingRequiredSize}" + ", lngPreCreatingTotalRequiredSize: " + sizeInBytesForPreCreating);


                        // To create/remove existing partitions on disk before new partitions creation. This part's code is new to handle corrupted OS partition of Surface devices
                        if (!s_isPostRecreatingProc)
                        {
                            if (lngUnallocatedSize > preCreatingRequiredSize)
                            {
                                LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}Now creating temporary partition.");
                                PartitionUtils.CreatePrimaryPartition((uint)diskNumber, (ulong)(lngUnallocatedSize - preCreatingRequiredSize), true);
                            }
                            else if (lngUnallocatedSize < preCreatingRequiredSize)
                            {
                                RemovePreCreatingPartitions((uint)diskNumber, (ulong)offsetPoint, preservedPartitionNumbers, ref lngUnallocatedSize);
                                if (lngUnallocatedSize < preCreatingRequiredSize)
                                {
                                    ChangeSizeForLastBasicDataPartition((uint)diskNumber, (ulong)offsetPoint, preCreatingRequiredSize - lngUnallocatedSize);
                                }
                                else if (lngUnallocatedSize > preCreatingRequiredSize)
                                {
                                    LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}Now creating temporary partition.");
                                    PartitionUtils.CreatePrimaryPartition((uint)diskNumber, (ulong)(lngUnallocatedSize - preCreatingRequiredSize), true);
                                }
                            }
                        }


                        // If the partition has to be resized, you can move partitions between a shrink operation and a create operation to make sure that enough space is available to create the new partition. The Torritix_OSImage partition should be the last one to be resized or created.
                        LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}Now start to create partitions from the schema setting.");
                        for (int i = 0; i < aPartitions.Count; i++)
                        {
                            if (!s_isPostRecreatingProc && aPartitions[i].Offset < offsetPoint)
                            {
                                continue;
                            }
                            bool bAssignLetter = false;
                            if (string.IsNullOrEmpty(aPartitions[i].Label))
                            {
                                LogWrapper.Logger.Warn($"{LOG_CONTENT_PREFIX}System found that one partition in schema doesn't have its label specified.");
                            }
                            else if (IsSpecialPartition(aPartitions[i]))
                            {
                                bAssignLetter = true;
                                LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}System will assign letter for partition {aPartitions[i].Label}.");
                            }
                            else
                            {
                                LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}System will not assign letter for partition {aPartitions[i].Label}, because it was not viewed as a special partition.");
                            }

                            ulong lngAllocatedSpace = (ulong)aPartitions[i].Size;
                            if (i == aPartitions.Count - 1)
                            {
                                lngAllocatedSpace = 0;
                            }

                            BuildPartition(aPartitions[i], (aPartitions[i].FileSystem != FileSystem.None), bAssignLetter, lngAllocatedSpace, ref leftLetterInUse, false);

                            if (bAssignLetter)
                            {
                                SoltaDor.PartitionType type = SoltaDor.PartitionInfoMng.GetPartitionType(aPartitions[i].Label);
                                if (type != SoltaDor.PartitionType.Unknown)
                                {
                                    if (argSpecialPartitions == null)
                                    {
                                        argSpecialPartitions = new Dictionary<SoltaDor.PartitionType, string>();
                                    }
                                    argSpecialPartitions.Add(type, leftLetterInUse);
                                }
                            }

                            OnRecreating(this, new OSRIPartitioningEventArgs(i + 1, aPartitions.Count));
                            LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}OSRI has successfully created partition " + aPartitions[i].Label + " on drive " + leftLetterInUse + " for on-box cloud restore process.");
                        }
                        OSRIPartitionCollection.Clean();
                        partitions = new OSRIPartitionCollection((uint)diskNumber);
                        LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}End to create partitions from the schema setting.");

                        lngUnallocatedSize = partitions.GetUserAffectedUnallocatedFreeSpaceSizeInBytes();

                        if (lngUnallocatedSize > 0)
                        {
                            LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}Still has unallocated space with size {lngUnallocatedSize}. Now start to combined it to last basic data partition.");
                            ChangeSizeForLastBasicDataPartition((uint)diskNumber, (ulong)offsetPoint, lngUnallocatedSize, true);
                        }
                        LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}OSRI has finished the process on disk partitioning for on-box cloud restore.");
                    }
                }
                else if (SOSCore.SOSSession.IsBootDriveExternal || (SOSCore.SOSSession.IsBootDriveRamDisk && skipPostRamParProcess))
                {
                    LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}System's got {aPartitions.Count} partitions from schema, and is going to format disk {diskNumber} in order to recreate these partitions on it.");
                    OnRecreating(this, new OSRIPartitioningEventArgs(OSRIPartitioningStatus.Deleting, 35));

                    Dictionary<string, string> fixedPartitionLetters = new Dictionary<string, string>();
                    if (partitions.ContainsPartition(ReservedPartitionNames.DSP))
                    {
                        string dspLetter = partitions[ReservedPartitionNames.DSP].DriveLetter;
                        if (!string.IsNullOrEmpty(dspLetter) && char.IsLetter(dspLetter, 0))
                        {
                            fixedPartitionLetters[ReservedPartitionNames.DSP] = dspLetter;
                        }
                    }

                    OnRecreating(this, new OSRIPartitioningEventArgs(OSRIPartitioningStatus.Deleting, 45));
                    if (!FullyDeleteDisk(diskNumber, out errMsg))
                    {
                        LogWrapper.Logger.Error($"{LOG_CONTENT_PREFIX}{errMsg}");
                        return bSucceeded;
                    }

                    OnRecreating(this, new OSRIPartitioningEventArgs(OSRIPartitioningStatus.Deleting, 100));

                    string leftLetterInUse = string.Empty;
                    for (int i = 0; i < aPartitions.Count; i++)
                    {
                        bool bAssignLetter = false;

                        if (string.IsNullOrEmpty(aPartitions[i].Label))
                        {
                            LogWrapper.Logger.Warn($"{LOG_CONTENT_PREFIX}System found that one partition in schema doesn't have its label specified.");
                        }
                        else if (IsSpecialPartition(aPartitions[i]))
                        {
                            bAssignLetter = true;
                            LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}System will assign letter for partition {aPartitions[i].Label}.");
                        }
                        else
                        {
                            LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}System will not assign letter for partition {aPartitions[i].Label}, because it was not viewed as a special partition.");
                        }

                        ulong lngAllocatedSpace = (ulong)aPartitions[i].Size;
                        if (i == aPartitions.Count - 1)
                        {
                            lngAllocatedSpace = DiskUtils.GetDiskFreeSizeInBytes((uint)diskNumber) - (ulong)lTotalSize;
                        }

                        BuildPartition(aPartitions[i], (aPartitions[i].FileSystem != FileSystem.None), bAssignLetter, lngAllocatedSpace, ref leftLetterInUse, true, fixedPartitionLetters);

                        if (bAssignLetter)
                        {
                            SoltaDor.PartitionType type = SoltaDor.PartitionInfoMng.GetPartitionType(aPartitions[i].Label);
                            if (type != SoltaDor.PartitionType.Unknown)
                            {
                                if (argSpecialPartitions == null)
                                {
                                    argSpecialPartitions = new Dictionary<SoltaDor.PartitionType, string>();
                                }
                                argSpecialPartitions.Add(type, leftLetterInUse);
                            }
                        }

                        OnRecreating(this, new OSRIPartitioningEventArgs(i + 1, aPartitions.Count));
                    }
                }
                OnRecreating(this, new OSRIPartitioningEventArgs(aPartitions.Count, aPartitions.Count));
                bSucceeded = true;
            }
            catch (Exception exc)
            {
                LogWrapper.Logger.Error($"{LOG_CONTENT_PREFIX}{exc.Message}");
                LogWrapper.Logger.Error(exc.Source);
                LogWrapper.Logger.Error(exc.StackTrace);
            }
            finally
            {
                s_isPostRecreatingProc = false;
            }

            return bSucceeded;
        }

        long FormatPartitionSchemas(List<PartitionSchema> partitionSchemas, OSRIPartitionCollection diskPartitions = null)
        {
            Dictionary<string, long> dicCalculatePartitionSizes = new Dictionary<string, long>();
            if (s_onboxRequiredSize > 0)
            {
                dicCalculatePartitionSizes[ReservedPartitionNames.IMAGE] = s_onboxRequiredSize;
            }
            PartitionCalculatingSettingReader cs = new PartitionCalculatingSettingReader(dicCalculatePartitionSizes);

            long lngTotalSizeInSchema = 0;
            bool bHasExpandSchema = false;

            for (int i = 0; i < partitionSchemas.Count; i++)
            {
                string fileSystem = ToFileSystemTypeString(partitionSchemas[i].FSType);
                bool bIsBufferSize = false;
                long lngSizeInBytes = ToStorageSize(partitionSchemas[i].Size, out bIsBufferSize);
                string guid = partitionSchemas[i].GUID == null ? string.Empty : partitionSchemas[i].GUID;
                string label = partitionSchemas[i].Label == null ? string.Empty : partitionSchemas[i].Label;
                string type = partitionSchemas[i].Type == null ? string.Empty : partitionSchemas[i].Type.ToUpper(ENCULTURE);
                string kind = partitionSchemas[i].Kind == null ? string.Empty : partitionSchemas[i].Kind.ToUpper(ENCULTURE);

                if (guid == string.Empty)
                {
                    guid = MatchPartitionTypeID(type);
                }

                if (kind == PartitionKind.CALCULATE)
                {
                    if (label == string.Empty)
                    {
                        if (fileSystem == FileSystem.None.ToString())
                        {
                            lngSizeInBytes = (long)SystemInfo.GetTotalMemSize() * 1024 * 1024;
                        }
                        else
                        {
                            throw new OSRIBlankSchemaException("Label", "Calculate"); // Add null-value checking because we don't have UI checking for this. Only raw FS will use this kind for allocating RAM size to define a patition size.
                        }
                    }
                    else
                    {
                        long lngCalculatedSize = 0;
                        if (cs.MatchPartitionSize(label, out lngCalculatedSize))
                        {
                            if ((bIsBufferSize == false && lngSizeInBytes == 0 && string.IsNullOrEmpty(partitionSchemas[i].Weight)) ||
                                (bIsBufferSize == true && string.IsNullOrEmpty(partitionSchemas[i].Weight)))
                            {
                                if (bIsBufferSize)
                                {
                                    lngSizeInBytes += lngCalculatedSize;
                                }
                                else
                                {
                                    lngSizeInBytes = lngCalculatedSize;
                                }
                            }
                        }
                    }
                }
                else if (kind == PartitionKind.EXPAND)
                {
                    bHasExpandSchema = true;
                }

                lngTotalSizeInSchema = lngTotalSizeInSchema + lngSizeInBytes;

                if (fileSystem == string.Empty)
                {
                    throw new OSRIBlankSchemaException("FSType", kind);
                }
                if (kind != PartitionKind.SHRINK && guid == string.Empty)
                {
                    throw new OSRIBlankSchemaException("GUID", kind);
                }

                partitionSchemas[i].FSType = fileSystem;
                partitionSchemas[i].Size = Convert.ToString(lngSizeInBytes);
            }

            if (bHasExpandSchema)
            {
                lngTotalSizeInSchema += GetMinimalExpandSizeInBytes();
            }

            return lngTotalSizeInSchema;
        }

        List<Partition> FormatPartitions(List<PartitionSchema> partitionSchemas, long argTotalDiskSizeInByte, int argDiskNumber, out long argRemainUnallocated)
        {
            argRemainUnallocated = 0;
            List<Partition> rtnValue = new List<Partition>();
            PartitionCalculatingSettingReader cs = new PartitionCalculatingSettingReader();

            long lngTotalSizeInSchema = 0;

            List<int> idxExpandSchemas = new List<int>();

            for (int i = 0; i < partitionSchemas.Count; i++)
            {
                bool bIsPartitionForBooting = false;
                string strDiskPath = string.Empty;
                string fileSystem = partitionSchemas[i].FSType;
                long lngSizeInBytes = Convert.ToInt64(partitionSchemas[i].Size);
                string guid = partitionSchemas[i].GUID == null ? string.Empty : partitionSchemas[i].GUID;
                string label = partitionSchemas[i].Label == null ? string.Empty : partitionSchemas[i].Label;
                long lngOffset = -1;
                int nPartitionIndex = partitionSchemas[i].Index == null ? -1 : Convert.ToInt32(partitionSchemas[i].Index);
                long lngFreeSpace = lngSizeInBytes;
                ManagementObject mTargetPartition = null;
                ManagementObject mTargetVolume = null;
                string type = partitionSchemas[i].Type == null ? string.Empty : partitionSchemas[i].Type.ToUpper(ENCULTURE);
                string kind = partitionSchemas[i].Kind == null ? string.Empty : partitionSchemas[i].Kind.ToUpper(ENCULTURE);

                if (guid == string.Empty)
                {
                    guid = MatchPartitionTypeID(type);
                }
                if (kind == PartitionKind.EXPAND)
                {
                    idxExpandSchemas.Add(i);
                }

                lngTotalSizeInSchema = lngTotalSizeInSchema + lngFreeSpace;

                if (kind == PartitionKind.SHRINK)
                {
                    argRemainUnallocated = lngFreeSpace;
                }
                else
                {
                    Partition p = new Partition(bIsPartitionForBooting, argDiskNumber, strDiskPath, fileSystem, lngSizeInBytes, guid, label, lngOffset, nPartitionIndex, lngFreeSpace, guid, mTargetPartition, mTargetVolume);

                    rtnValue.Add(p);
                }
            }
            if (idxExpandSchemas.Count > 0)
            {
                long lngExpandedTotalSize = argTotalDiskSizeInByte - lngTotalSizeInSchema;
                long lngExpandedSizeAllocated = 0;
                for (int i = 0; i < idxExpandSchemas.Count; i++)
                {
                    int nIndex = idxExpandSchemas[i];
                    if (i == idxExpandSchemas.Count - 1)
                    {
                        rtnValue[nIndex].Size = lngExpandedTotalSize - lngExpandedSizeAllocated;
                        rtnValue[nIndex].Freespace = rtnValue[nIndex].Size;
                    }
                    else
                    {
                        float fWeight = ToWeightValue(partitionSchemas[nIndex].Weight);
                        rtnValue[nIndex].Size = Convert.ToInt64(lngExpandedTotalSize * fWeight);
                        rtnValue[nIndex].Freespace = rtnValue[nIndex].Size;

                        lngExpandedSizeAllocated += rtnValue[nIndex].Size;
                    }
                }
            }

            long lngOffsetInDisk = 0;
            for (int i = 0; i < rtnValue.Count; i++)
            {
                rtnValue[i].Offset = lngOffsetInDisk;
                lngOffsetInDisk += rtnValue[i].Size;
            }

            return rtnValue;
        }

        void BuildPartition(Partition argPartition, bool argFormat, bool argAssignLetter, ulong argAllocatedSpace, ref string argNewLetter, bool convertToGpt = true, Dictionary<string, string> fixedPartitionLetters = null)
        {
            Partition winrePartition = null;

            if (argPartition.GptType == GptType.System_Partition)
            {
                LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}Now creating EFI partition for {argPartition.Label}.");
                winrePartition = PartitionUtils.CreateEFIPartition(Convert.ToUInt32(argPartition.DiskIndex), argAllocatedSpace, convertToGpt);
            }
            else if (argPartition.GptType == GptType.Microsoft_Reserved)
            {
                LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}Now creating MSR partition for {argPartition.Label}.");
                winrePartition = PartitionUtils.CreateMSRPartition(Convert.ToUInt32(argPartition.DiskIndex), argAllocatedSpace, convertToGpt);
            }
            else if (argPartition.GptType == GptType.Basic_data)
            {
                LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}Now creating primary partition for {argPartition.Label}.");
                winrePartition = PartitionUtils.CreatePrimaryPartition(Convert.ToUInt32(argPartition.DiskIndex), argAllocatedSpace, convertToGpt);
            }
            else if (argPartition.GptType == GptType.TORRITIX_SUPPORT_OEM || argPartition.GptType == GptType.Microsoft_Recovery)
            {
                LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}Now creating recovery partition for {argPartition.Label}.");
                winrePartition = PartitionUtils.CreateRecoveryPartition(Convert.ToUInt32(argPartition.DiskIndex), argAllocatedSpace, convertToGpt);
            }
            else if (argPartition.FileSystem == FileSystem.None) // Note! Raw Partition cloud has no GPT type. Here we use File system to distinguish Raw partition, that is a naive way. If Raw Partition moves GPT type(Ex:Basic Data), we cannot handle it.
            {
                LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}Now creating primary (RAW) partition for {argPartition.Label}.");
                winrePartition = PartitionUtils.CreatePrimaryPartition(Convert.ToUInt32(argPartition.DiskIndex), argAllocatedSpace, convertToGpt);
            }
            else
            {
                LogWrapper.Logger.Error($"{LOG_CONTENT_PREFIX}Partition type {argPartition.GptType.ToString()} is not supported yet.");
            }

            if (winrePartition == null)
            {
                throw new Exception($"Create partition {argPartition.Label} failed in disk {argPartition.DiskIndex}.");
            }

            if (argFormat)
            {
                winrePartition.Format(argPartition.FileSystem, argPartition.Label, true);
                if (argAssignLetter)
                {
                    LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}System is assigning letter for {argPartition.Label} partition.");
                    if (fixedPartitionLetters?.Count > 0 && fixedPartitionLetters.ContainsKey(argPartition.Label))
                    {
                        argNewLetter = fixedPartitionLetters[argPartition.Label];
                    }
                    else
                    {
                        argNewLetter = PartitionUtils.GetNextAvailableDriveLetter(fixedPartitionLetters?.Select(l => l.Value.FirstOrDefault()));
                    }
                    LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}System is going to assign letter {argNewLetter} for {argPartition.Label} partition.");
                    if (string.IsNullOrEmpty(argNewLetter) || !winrePartition.AssignLetter(argNewLetter))
                    {
                        LogWrapper.Logger.Error($"{LOG_CONTENT_PREFIX}System was failed to assign letter {argNewLetter} for {argPartition.Label} partition.");
                    }
                }
            }
        }

        string ToFileSystemTypeString(string argFileSystemTypeSchema)
        {
            if (string.IsNullOrEmpty(argFileSystemTypeSchema))
            {
                return FileSystem.Unknown.ToString();
            }

            switch (argFileSystemTypeSchema.ToUpper(ENCULTURE))
            {
                case "EXFAT":
                    return FileSystem.exFAT.ToString();
                case "FAT":
                    return FileSystem.FAT.ToString();
                case "FAT32":
                    return FileSystem.FAT32.ToString();
                case "NTFS":
                    return FileSystem.NTFS.ToString();
                case "RAW":
                    return FileSystem.None.ToString();
                case "REFS":
                    return FileSystem.ReFS.ToString();
                default:
                    return FileSystem.Unknown.ToString();
            }
        }

        long ToStorageSize(string argSizeName, out bool argIsBufferSize)
        {
            argIsBufferSize = false;
            if (string.IsNullOrEmpty(argSizeName))
            {
                return 0;
            }
            argSizeName = argSizeName.Trim();
            if (argSizeName.StartsWith("+"))
            {
                argIsBufferSize = true;
                argSizeName = argSizeName.Substring(1);
                if (argSizeName == string.Empty)
                {
                    return 0;
                }
            }

            long lngSizeInBytes = 0;
            try
            {
                Regex rex = new Regex("[^\\d.]");
                Match match = rex.Match(argSizeName);
                int index = match.Success ? match.Index : -1;
                if (index < 0)
                {
                    lngSizeInBytes = Convert.ToInt64(argSizeName);
                }
                else if (index != 0 && index > 0 && index < argSizeName.Length)
                {
                    string strValue = argSizeName.Substring(0, index);
                    string strUnit = argSizeName.Substring(index);
                    double dblRtnValue = Convert.ToDouble(strValue, ENCULTURE);
                    switch (strUnit.ToUpper(ENCULTURE))
                    {
                        case "GB":
                        case "G":
                            dblRtnValue = dblRtnValue * 1024 * 1024 * 1024;
                            break;
                        case "KB":
                        case "K":
                            dblRtnValue = dblRtnValue * 1024;
                            break;
                        case "MB":
                        case "M":
                            dblRtnValue = dblRtnValue * 1024 * 1024;
                            break;
                        case "TB":
                        case "T":
                            dblRtnValue = dblRtnValue * 1024 * 1024 * 1024 * 1024;
                            break;
                    }
                    lngSizeInBytes = (long)dblRtnValue;
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error($"{LOG_CONTENT_PREFIX}Error while converting partition size {argSizeName} from schema. Error: {ex.Message}");
            }

            return lngSizeInBytes;
        }

        float ToWeightValue(string argWeightName)
        {
            if (string.IsNullOrEmpty(argWeightName))
            {
                return 0;
            }

            try
            {
                int index = argWeightName.IndexOf('%');
                if (index > 0)
                {
                    return Convert.ToSingle(argWeightName.Substring(0, index)) / 100;
                }
                else
                {
                    return 0;
                }
            }
            catch
            {
                return 0;
            }
        }

        string MatchPartitionTypeID(string argPartitionTypeName)
        {
            switch (argPartitionTypeName)
            {
                case PartitionTypeName.PRIMARY:
                    return PartitionTypeID.MICROSOFT_BASIC_DATA;
                case PartitionTypeName.RECOVERY:
                    return PartitionTypeID.WINRE;
                case PartitionTypeName.RESERVED:
                    return PartitionTypeID.MSFT_RESERVED;
                case PartitionTypeName.SYSTEM:
                    return PartitionTypeID.SYSTEM;
                default:
                    return string.Empty;
            }
        }

        long GetMinimalExpandSizeInBytes()
        {
            return 64L * 1024L * 1024L * 1024L;
        }

        bool FullyDeleteDisk(int argDiskNumber, out string argMessage)
        {
            argMessage = string.Empty;
            if (!DiskUtils.ClearDisk(argDiskNumber))
            {
                argMessage = string.Format($"System was failed to fully clean target disk {argDiskNumber}.");
                return false;
            }

            return true;
        }

        void RemovePartitionsForRecreating(uint diskNumber, List<int> excludedPartitionNumbers)
        {
            MSFT_PARTITION.PartitionCollection aPartitions = Microsoft.WMI.Storage.MSFT_PARTITION.GetInstances();
            foreach (MSFT_PARTITION p in aPartitions)
            {
                if (p.DiskNumber == diskNumber && !excludedPartitionNumbers.Contains((int)p.PartitionNumber))
                {
                    LogWrapper.Logger.Info(LOG_CONTENT_PREFIX + $"System is deleting partition {p.PartitionNumber}, Letter={p.DriveLetter}.");
                    System.Management.ManagementBaseObject mbp = null;
                    p.DeleteObject(out mbp);
                    LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}System has deleted partition.");
                }
            }
        }

        bool IsSpecialPartition(Partition argPartition)
        {
            if (argPartition.GptType == GptType.Basic_data && argPartition.Label.ToUpper(ENCULTURE) == ReservedPartitionNames.OS.ToUpper(ENCULTURE))
            {
                return true;
            }

            if (argPartition.GptType == GptType.System_Partition && argPartition.Label.ToUpper(ENCULTURE) == ReservedPartitionNames.ESP.ToUpper(ENCULTURE))
            {
                return true;
            }

            if (argPartition.GptType == GptType.Microsoft_Reserved && argPartition.Label.ToUpper(ENCULTURE) == ReservedPartitionNames.MSR.ToUpper(ENCULTURE))
            {
                return false;
            }

            if (argPartition.GptType == GptType.Microsoft_Recovery && argPartition.Label.ToUpper(ENCULTURE) == ReservedPartitionNames.WINRETOOLS.ToUpper(ENCULTURE))
            {
                return true;
            }

            if (argPartition.GptType == GptType.Microsoft_Recovery && argPartition.Label.ToUpper(ENCULTURE) == ReservedPartitionNames.IMAGE.ToUpper(ENCULTURE))
            {
                return true;
            }

            if (argPartition.GptType == GptType.Microsoft_Recovery && argPartition.Label.ToUpper(ENCULTURE) == ReservedPartitionNames.DSP.ToUpper(ENCULTURE))
            {
                return true;
            }

            LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}Partition was not seen as a special partition. GPTType: {argPartition.GptType.ToString()}, Label: {argPartition.Label}.");
            return false;
        }

        int GetLargestNTFSVolumeLetterInUSB(string argUSBDriveName)
        {
            string pureUSBDriviName = GetPureVolumeLetter(argUSBDriveName);
            int diskNumber = -1; // -1 means failed to find the disk's number and volume letter with max size.

            MSFT_PartitionToVolume.PartitionToVolumeCollection aCollection = MSFT_PartitionToVolume.GetInstances();
            foreach (MSFT_PartitionToVolume p2v in aCollection)
            {
                MSFT_Volume vol = new MSFT_Volume(p2v.Volume);
                char nn = vol.DriveLetter;
                string sl = nn.ToString();
                if (string.Compare(pureUSBDriviName, sl, true) == 0)
                {
                    MSFT_PARTITION par = new MSFT_PARTITION(p2v.Partition);
                    diskNumber = (int)par.DiskNumber;
                    break;
                }
            }

            if (diskNumber < 0)
            {
                LogWrapper.Logger.Error($"{LOG_CONTENT_PREFIX}System was unable to locate disk of the USB drive.");
                return -1;
            }

            string ntfsVolumeName = string.Empty;
            ulong ulSpaceRemaining = 0;
            foreach (MSFT_PartitionToVolume p2v in aCollection)
            {
                MSFT_PARTITION par = new MSFT_PARTITION(p2v.Partition);
                if (par.DiskNumber == diskNumber)
                {
                    MSFT_Volume vol = new MSFT_Volume(p2v.Volume);
                    if (vol.SizeRemaining > ulSpaceRemaining && string.Compare(vol.FileSystem, "NTFS", true) == 0)
                    {
                        ulSpaceRemaining = vol.SizeRemaining;
                        char nn = vol.DriveLetter;
                        ntfsVolumeName = nn.ToString();
                    }
                }
            }

            if (ntfsVolumeName != string.Empty)
            {
                ntfsVolumeName = $"{ntfsVolumeName}:\\";
            }

            s_largestNTFSDriveName = ntfsVolumeName;
            return diskNumber;
        }

        string GetPureVolumeLetter(string argVolumeLetter)
        {
            int index = argVolumeLetter.IndexOf(':');
            if (index > 0)
            {
                return argVolumeLetter.Substring(0, index);
            }
            else
            {
                return argVolumeLetter;
            }
        }

        public MSFT_DISK getUnallocatedSize(int diskNo, out ulong UnallocatedSize)
        {
            UnallocatedSize = 0;
            MSFT_DISK.DiskCollection aCollection = MSFT_DISK.GetInstances();

            foreach (MSFT_DISK disk in aCollection)
            {
                if (diskNo == disk.Number)
                {
                    LogWrapper.Logger.Debug($"Disk Size: {disk.Size}, AllocatedSize: {disk.AllocatedSize}");
                    UnallocatedSize = (disk.Size - disk.AllocatedSize);
                    return disk;
                }
            }
            return null;
        }
        public USB_FAIL_NTFS CreateNTFSPartiton(MSFT_DISK disk)
        {
            LogWrapper.Logger.Info("Partioning - CreatePartition start");
            if (disk == null)
                return USB_FAIL_NTFS.Others;

            ulong unAllocatedSize = disk.Size - disk.AllocatedSize;
            if (unAllocatedSize > 0)
            {
                Partition part = null;
                if (disk.PartitionStyle == MSFT_DISK.PartitionStyleValues.MBR)
                {
                    part = PartitionUtils.CreatePrimaryPartition(disk.Number, unAllocatedSize, false);
                }
                else if (disk.PartitionStyle == MSFT_DISK.PartitionStyleValues.GPT)
                {
                    part = PartitionUtils.CreatePrimaryPartition(disk.Number, unAllocatedSize);
                }
                if (part == null)
                {
                    return USB_FAIL_NTFS.Create_Partition_Fail;
                }
                if (!part.Format(FileSystem.NTFS, NTFS_PARTITION_LABLE))
                {
                    return USB_FAIL_NTFS.Format_Volume_Fail;
                }

                string driveLetter = PartitionUtils.GetNextAvailableDriveLetter();
                if (!string.IsNullOrEmpty(driveLetter))
                {
                    LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}System is going to assign letter {driveLetter} for {NTFS_PARTITION_LABLE} partition.");
                    if (!part.AssignLetter(driveLetter))
                    {
                        LogWrapper.Logger.Error($"{LOG_CONTENT_PREFIX}System was failed to assign letter {driveLetter} for {NTFS_PARTITION_LABLE} partition.");
                    }
                }
                LogWrapper.Logger.Info("Copy icon stamp to new NTFS partition:" + driveLetter);
                OSRIUtilities.CopyIconStampToPaths(new[] { driveLetter + ":\\" });

                return USB_FAIL_NTFS.No_Error;
            }
            else
            {
                return USB_FAIL_NTFS.No_UnallocatedSize;
            }
        }

        public USB_FAIL_NTFS ShrinkAndCreatePartition(string argUSBDriveName, MSFT_DISK disk)
        {
            LogWrapper.Logger.Info("Partioning - ShrinkAndCreatePartition start");
            MSFT_PartitionToVolume.PartitionToVolumeCollection aCollection = MSFT_PartitionToVolume.GetInstances();
            string pureUSBDriviName = GetPureVolumeLetter(argUSBDriveName);
            foreach (MSFT_PartitionToVolume p2v in aCollection)
            {
                MSFT_Volume vol = new MSFT_Volume(p2v.Volume);
                char nn = vol.DriveLetter;
                string sl = nn.ToString();
                if (String.Compare(pureUSBDriviName, sl, true) == 0)
                {
                    MSFT_PARTITION par = new MSFT_PARTITION(p2v.Partition);
                    if (par.Size > 2147483648)
                    {
                        if (!PartitionUtils.ShrinkPartition((int)par.DiskNumber, (int)par.PartitionNumber, par.Size - 2147483648))
                        {
                            LogWrapper.Logger.Error(LOG_CONTENT_PREFIX + string.Format("Failed to shrink partition {0} of disk {1} ", par.PartitionNumber, par.DiskNumber));
                            return USB_FAIL_NTFS.Shrink_Partition_Fail;
                        }
                        return CreateNTFSPartiton(disk);
                    }
                    else
                    {
                        return USB_FAIL_NTFS.Size_Not_Supported;
                    }

                }
            }
            return USB_FAIL_NTFS.Others;
        }
        long GetPreCreatingOffset(List<Partition> partitionsInSchema)
        {
            bool foundethePoint = false;
            for (int i = 0; i < partitionsInSchema.Count; i++)
            {
                if (foundethePoint && !Utils.CompareGuids(partitionsInSchema[i].GPTGUID, PartitionTypeID.MICROSOFT_BASIC_DATA))
                {
                    return partitionsInSchema[i].Offset;
                }
                if (Utils.CompareGuids(partitionsInSchema[i].GPTGUID, PartitionTypeID.MICROSOFT_BASIC_DATA))
                {
                    foundethePoint = true;
                }
            }
            return 0;
        }

        long GetPreCreatingSpaceInBytes(List<Partition> partitionsInSchema, long argPreCreatingOffset)
        {
            long sizeInByte = 0;
            for (int i = 0; i < partitionsInSchema.Count; i++)
            {
                if (partitionsInSchema[i].Offset >= argPreCreatingOffset)
                {
                    sizeInByte += partitionsInSchema[i].Size;
                }
            }
            return sizeInByte;
        }

        void RemovePreCreatingPartitions(uint diskNumber, ulong preCreatingOffset, List<int> listPreservedPartitions, ref long unallocatedSpace)
        {
            MSFT_PARTITION.PartitionCollection aPartitions = Microsoft.WMI.Storage.MSFT_PARTITION.GetInstances();
            foreach (MSFT_PARTITION p in aPartitions)
            {
                if (p.DiskNumber == diskNumber && p.Offset < preCreatingOffset && !listPreservedPartitions.Contains((int)p.PartitionNumber))
                {
                    LogWrapper.Logger.Info(LOG_CONTENT_PREFIX + $"System is deleting partition {p.PartitionNumber}, Letter={p.DriveLetter}.");
                    System.Management.ManagementBaseObject mbp = null;
                    unallocatedSpace += (long)p.Size;
                    p.DeleteObject(out mbp);
                    LogWrapper.Logger.Info($"{LOG_CONTENT_PREFIX}System has deleted partition.");
                }
            }
        }

        void ChangeSizeForLastBasicDataPartition(uint diskNumber, ulong preCreatingOffset, long sizeDesired, bool isExtend = false)
        {
            ulong lastFoundOffset = 0;
            MSFT_PARTITION theLastPartition = null;

            MSFT_PARTITION.PartitionCollection aPartitions = Microsoft.WMI.Storage.MSFT_PARTITION.GetInstances();
            foreach (MSFT_PARTITION p in aPartitions)
            {
                if (p.DiskNumber == diskNumber && Utils.CompareGuids(p.GptType, PartitionTypeID.MICROSOFT_BASIC_DATA) && p.Offset > lastFoundOffset)
                {
                    lastFoundOffset = p.Offset;
                    theLastPartition = p;
                }
            }

            if (theLastPartition != null)
            {
                ManagementBaseObject mbo = new ManagementObject();
                uint nResult = 0;
                if (isExtend)
                {
                    nResult = theLastPartition.Resize(theLastPartition.Size + (ulong)sizeDesired, out mbo);
                    LogWrapper.Logger.Info($"System has extended {sizeDesired} ({FileUtils.GetFileSizeDisplayName(sizeDesired)}) from partition {theLastPartition.DriveLetter}, result = {nResult}");
                }
                else
                {
                    nResult = theLastPartition.Resize(theLastPartition.Size - (ulong)sizeDesired, out mbo);
                    LogWrapper.Logger.Info($"System has shrink {sizeDesired} ({FileUtils.GetFileSizeDisplayName(sizeDesired)}) from partition {theLastPartition.DriveLetter}, result = {nResult}");
                }
            }
        }
    }
}
