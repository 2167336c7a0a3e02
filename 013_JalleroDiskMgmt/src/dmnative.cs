/*
 * Copies native disk, partition, restart-operation and wipe-report structures into managed structs
 * that hold plain strings, arrays and nested managed copies. Disk enumeration runs top-down:
 * DiskInfoExtracted.GetExtracted walks an EnumDisksInfo, GetExtractedDisk converts each disk and
 * hands its enumPartitionsInfo to PartitionInfoExtracted.GetExtracted, which converts every
 * partition together with its GPT, LDM, LVM and Windows sub-records.
 * WipeReportExtracted.GetExtracted follows the same pattern for a wipe report and its disk,
 * partition, system and algorithm sections. All text and array conversion is delegated to
 * Hdmnative helpers. The converters keep no state between calls. ClientConstants gathers size
 * constants and a few partition type GUIDs.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Jallero.DiskMgmt
{
    /// <summary>
    /// Every Extracted struct is marked Serializable, so a formatter that honours the attribute can
    /// persist it. That only works if every field type, including enums and native structs copied
    /// as-is such as RestartOperationObjectInfo, is serializable as well.
    /// </summary>
    [Serializable]
    public struct RestartOperationInfoExtracted
    {
        public RestartOperationStatus operationStatus;
        public RestartBrokenOperationCode operationBrokenCode;
        public string operationBrokenCodeDescription;
        public RestartOperationObjectInfo objectInfo;
        public RestartOperationMoveOperationInfo movePartitionInfo;
        public RestartOperationResizeOperationInfo resizePartitionInfo;


        /// <summary>
        /// Takes the native record by ref, so the struct is not copied on entry. Status, broken
        /// code and the object, move and resize sub-records are copied as values. Only the
        /// description is converted.
        /// </summary>
        public static RestartOperationInfoExtracted GetExtracted(ref RestartOperationInfo info)
        {
            RestartOperationInfoExtracted extracted = new RestartOperationInfoExtracted();

            extracted.movePartitionInfo = info.movePartitionInfo;
            extracted.operationBrokenCode = info.operationBrokenCode;
            // The native side keeps this description behind a pointer field, so it goes through
            // StringFromUtf8Ptr rather than the inline-byte helper used for most other text in
            // this file.
            extracted.operationBrokenCodeDescription = Hdmnative.StringFromUtf8Ptr(info.pOperationBrokenCodeDescription);
            extracted.operationStatus = info.operationStatus;
            extracted.objectInfo = info.objectInfo;
            extracted.resizePartitionInfo = info.resizePartitionInfo;

            return extracted;
        }
    }


    /// <summary>
    /// Managed form of a partition's GPT entry. The three GUIDs and the slot number carry over
    /// unchanged, and only the type description is turned into a string.
    /// </summary>
    [Serializable]
    public struct PartitionGptInfoExtracted
    {
        public Guid DiskId;
        public Guid PartId;
        public byte SlotNumber;
        public PartitionGptAttributes Attributes;
        public Guid PartType;
        public string PartTypeDescription;


        /// <summary>
        /// Receives the native struct by value, so any changes made here would not reach the
        /// caller's copy.
        /// </summary>
        public static PartitionGptInfoExtracted GetExtracted(PartitionGptInfo info)
        {
            PartitionGptInfoExtracted extracted = new PartitionGptInfoExtracted();

            extracted.Attributes = info.Attributes;
            extracted.DiskId = info.DiskId;
            extracted.PartId = info.PartId;
            extracted.PartType = info.PartType;
            // PartTypeDescription is an inline field of the native struct rather than a pointer,
            // hence StringFromUtf8Byte.
            extracted.PartTypeDescription = Hdmnative.StringFromUtf8Byte(info.PartTypeDescription);
            extracted.SlotNumber = info.SlotNumber;

            return extracted;
        }
    }


    /// <summary>
    /// Managed form of a partition's LDM dynamic-disk data: the disk, group and volume identifiers
    /// plus three text fields.
    /// </summary>
    [Serializable]
    public struct PartitionDynamicLdmInfoExtracted
    {
        public Guid DiskId;
        public string GroupName;
        public Guid GroupId;
        public PartitionDynamicLdmGroupState GroupState;
        public string VolumeName;
        public Guid VolumeId;
        public PartitionDynamicLdmDynamicType DynamicType;
        public string DynamicTypeDescription;


        /// <summary>
        /// Three inline text fields (dynamic type description, group name and volume name) are
        /// converted to strings. The GUIDs, the group state and the dynamic type enum are copied as
        /// they are.
        /// </summary>
        public static PartitionDynamicLdmInfoExtracted GetExtracted(PartitionDynamicLdmInfo info)
        {
            PartitionDynamicLdmInfoExtracted extracted = new PartitionDynamicLdmInfoExtracted();

            extracted.DiskId = info.DiskId;
            extracted.DynamicType = info.DynamicType;
            extracted.DynamicTypeDescription = Hdmnative.StringFromUtf8Byte(info.DynamicTypeDescription);
            extracted.GroupId = info.GroupId;
            extracted.GroupName = Hdmnative.StringFromUtf8Byte(info.GroupName);
            extracted.GroupState = info.GroupState;
            extracted.VolumeId = info.VolumeId;
            extracted.VolumeName = Hdmnative.StringFromUtf8Byte(info.VolumeName);

            return extracted;
        }
    }


    /// <summary>
    /// Unlike the LDM record, the LVM record holds every identifier as text, so all fields except
    /// DynamicType come from inline byte fields.
    /// </summary>
    [Serializable]
    public struct PartitionDynamicLvmInfoExtracted
    {
        public string DiskUuid;
        public string GroupName;
        public string GroupUuid;
        public string PartName;
        public string PartUuid;
        public PartitionDynamicLvmDynamicType DynamicType;
        public string DynamicTypeDescription;


        /// <summary>
        /// Six of the seven fields pass through StringFromUtf8Byte, and only the DynamicType enum
        /// is copied directly.
        /// </summary>
        public static PartitionDynamicLvmInfoExtracted GetExtracted(PartitionDynamicLvmInfo info)
        {
            PartitionDynamicLvmInfoExtracted extracted = new PartitionDynamicLvmInfoExtracted();

            extracted.DiskUuid = Hdmnative.StringFromUtf8Byte(info.DiskUuid);
            extracted.DynamicType = info.DynamicType;
            extracted.DynamicTypeDescription = Hdmnative.StringFromUtf8Byte(info.DynamicTypeDescription);
            extracted.GroupName = Hdmnative.StringFromUtf8Byte(info.GroupName);
            extracted.GroupUuid = Hdmnative.StringFromUtf8Byte(info.GroupUuid);
            extracted.PartName = Hdmnative.StringFromUtf8Byte(info.PartName);
            extracted.PartUuid = Hdmnative.StringFromUtf8Byte(info.PartUuid);

            return extracted;
        }
    }


    /// <summary>
    /// Managed form of the Windows installation data attached to a partition: type, version, build
    /// number, two flags and a description.
    /// </summary>
    [Serializable]
    public struct PartitionWindowsInfoExtracted
    {
        public WindowsType Type;
        public WindowsVersion Version;
        public WindowsVersionServer VersionServer;
        public uint BuildNumber;
        public bool b64Bit;
        public bool bServer;
        public string description;


        /// <summary>
        /// All fields except the description are value copies. The description arrives through a
        /// pointer field.
        /// </summary>
        public static PartitionWindowsInfoExtracted GetExtracted(PartitionWindowsInfo info)
        {
            PartitionWindowsInfoExtracted extracted = new PartitionWindowsInfoExtracted();

            extracted.b64Bit = info.b64Bit;
            extracted.bServer = info.bServer;
            extracted.BuildNumber = info.BuildNumber;
            // pDescription is a pointer, so StringFromUtf8Ptr is used here, as with the restart
            // and wipe-algorithm descriptions.
            extracted.description = Hdmnative.StringFromUtf8Ptr(info.pDescription);
            extracted.Type = info.Type;
            extracted.Version = info.Version;
            extracted.VersionServer = info.VersionServer;

            return extracted;
        }
    }


    /// <summary>
    /// Flat managed copy of one native partition record. It holds byte offsets and sizes, each with
    /// Min and Max bounds, file-system and cluster-size data, and the nested GPT, LDM, LVM and
    /// Windows records already converted.
    /// </summary>
    [Serializable]
    public struct PartitionInfoExtracted
    {
        public string DisplayName;
        public uint DiskNumber;
        public uint PartitionNumber;
        public PartitionFsType FsType;
        public ushort Letter;
        public string MountPath;
        public byte FsVersionMajor;
        public byte FsVersionMinor;
        public byte MbrType;
        public byte MbrTypeEx;
        public string Label;
        public string SerialNumber;
        public ulong StartBytes;
        public ulong MinStartBytes;
        public ulong MaxStartBytes;
        public ulong EndBytes;
        public ulong MinEndBytes;
        public ulong MaxEndBytes;
        public ulong SizeBytes;
        public ulong UsedSizeBytes;
        public ulong MinSizeBytes;
        public ulong MaxSizeBytes;
        public ulong FsSizeBytes;
        public ulong MinFsSizeBytes;
        public ulong MaxFsSizeBytes;
        public ulong VolumeSizeBytes;
        public ulong VolumeUsedSizeBytes;
        public ulong VolumeFsSizeBytes;
        public uint ClusterSizeSectors;
        public uint MinClusterSizeSectors;
        public uint MaxClusterSizeSectors;
        public uint MaskClusterSizeSectors;
        public PartitionFsTypeMask FsTypeMaskFormat;
        public PartitionFsTypeMask FsTypeMaskConvert;
        /// <summary>
        /// These four nested members are filled by their own GetExtracted converters, not copied as
        /// native structs.
        /// </summary>
        public PartitionGptInfoExtracted GptInfo;
        public PartitionDynamicLdmInfoExtracted DynamicLdmInfo;
        public PartitionDynamicLvmInfoExtracted DynamicLvmInfo;
        public PartitionFlags Flags;
        public PartitionActFlags ActFlags;
        public PartitionWindowsInfoExtracted WindowsInfo;
        public PartitionDependenceType DependenceType;


        /// <summary>
        /// Copies every scalar and enum field of the native partition as it is. It converts
        /// DisplayName, Label, MountPath and SerialNumber with StringFromUtf8Byte and builds the
        /// four nested records through their converters. The ref parameter lets the array loop
        /// below pass elements in place without copying this large struct.
        /// </summary>
        public static PartitionInfoExtracted GetExtractedPartition(ref PartitionInfo nativePartition)
        {
            PartitionInfoExtracted extracted = new PartitionInfoExtracted();

            extracted.ActFlags = nativePartition.ActFlags;
            extracted.ClusterSizeSectors = nativePartition.ClusterSizeSectors;
            extracted.DiskNumber = nativePartition.DiskNumber;
            extracted.DisplayName = Hdmnative.StringFromUtf8Byte(nativePartition.DisplayName);
            // Each nested converter takes its argument by value, so the native sub-struct is
            // copied once on the way in.
            extracted.DynamicLdmInfo = PartitionDynamicLdmInfoExtracted.GetExtracted(nativePartition.DynamicLdmInfo);
            extracted.DynamicLvmInfo = PartitionDynamicLvmInfoExtracted.GetExtracted(nativePartition.DynamicLvmInfo);
            extracted.EndBytes = nativePartition.EndBytes;
            extracted.Flags = nativePartition.Flags;
            extracted.FsSizeBytes = nativePartition.FsSizeBytes;
            extracted.FsType = nativePartition.FsType;
            extracted.FsTypeMaskConvert = nativePartition.FsTypeMaskConvert;
            extracted.FsTypeMaskFormat = nativePartition.FsTypeMaskFormat;
            extracted.FsVersionMajor = nativePartition.FsVersionMajor;
            extracted.FsVersionMinor = nativePartition.FsVersionMinor;
            extracted.GptInfo = PartitionGptInfoExtracted.GetExtracted(nativePartition.GptInfo);
            extracted.Label = Hdmnative.StringFromUtf8Byte(nativePartition.Label);
            extracted.Letter = nativePartition.Letter;
            extracted.MaskClusterSizeSectors = nativePartition.MaskClusterSizeSectors;
            extracted.MaxClusterSizeSectors = nativePartition.MaxClusterSizeSectors;
            extracted.MaxEndBytes = nativePartition.MaxEndBytes;
            extracted.MaxFsSizeBytes = nativePartition.MaxFsSizeBytes;
            extracted.MaxSizeBytes = nativePartition.MaxSizeBytes;
            extracted.MaxStartBytes = nativePartition.MaxStartBytes;
            extracted.MbrType = nativePartition.MbrType;
            extracted.MbrTypeEx = nativePartition.MbrTypeEx;
            extracted.MinClusterSizeSectors = nativePartition.MinClusterSizeSectors;
            extracted.MinEndBytes = nativePartition.MinEndBytes;
            extracted.MinFsSizeBytes = nativePartition.MinFsSizeBytes;
            extracted.MinSizeBytes = nativePartition.MinSizeBytes;
            extracted.MinStartBytes = nativePartition.MinStartBytes;
            extracted.MountPath = Hdmnative.StringFromUtf8Byte(nativePartition.MountPath);
            extracted.PartitionNumber = nativePartition.PartitionNumber;
            extracted.SerialNumber = Hdmnative.StringFromUtf8Byte(nativePartition.SerialNumber);
            extracted.SizeBytes = nativePartition.SizeBytes;
            extracted.StartBytes = nativePartition.StartBytes;
            extracted.UsedSizeBytes = nativePartition.UsedSizeBytes;
            extracted.VolumeFsSizeBytes = nativePartition.VolumeFsSizeBytes;
            extracted.VolumeSizeBytes = nativePartition.VolumeSizeBytes;
            extracted.VolumeUsedSizeBytes = nativePartition.VolumeUsedSizeBytes;
            extracted.WindowsInfo = PartitionWindowsInfoExtracted.GetExtracted(nativePartition.WindowsInfo);
            extracted.DependenceType = nativePartition.DependenceType;

            return extracted;
        }


        /// <summary>
        /// Returns null when the native enumeration has no count or no array pointer, so callers,
        /// including GetExtractedDisk through its partitions field, must treat null as "no
        /// partitions" rather than expect an empty array.
        /// </summary>
        public static PartitionInfoExtracted[] GetExtracted(EnumPartitionsInfo partitionsInfo)
        {
            // Both values are checked against IntPtr.Zero. A count of zero is therefore reported
            // as null before any native array is read.
            if (partitionsInfo.partitionsCount == IntPtr.Zero || partitionsInfo.ppPartitionsInfo == IntPtr.Zero)
            {
                return null;
            }

            // The count is stored as an IntPtr and narrowed with ToInt32. On a 64-bit process this
            // throws OverflowException if the value does not fit in an int.
            PartitionInfoExtracted[] extracted = new PartitionInfoExtracted[partitionsInfo.partitionsCount.ToInt32()];

            // Passes the local copy of the enumeration by ref. The loop below assumes the returned
            // array has at least partitionsCount entries, otherwise indexing past its end throws
            // IndexOutOfRangeException.
            PartitionInfo[] nativePartitions = Hdmnative.GetPartitionsInfoFromEnum(ref partitionsInfo);

            // Output order matches the native array order. For example, a count of 3 yields
            // elements 0, 1 and 2 converted from nativePartitions[0..2].
            for (int i = 0; i < extracted.Length; ++i)
            {
                extracted[i] = GetExtractedPartition(ref nativePartitions[i]);
            }

            return extracted;
        }
    }


    /// <summary>
    /// Managed form of virtual-disk data: vendor and attributes copied, and the inline Path field
    /// turned into a string.
    /// </summary>
    [Serializable]
    public struct DiskVdInfoExtracted
    {
        public VdVendorType VdVendor;
        public DiskVdAttributes Attributes;
        public string Path;


        public static DiskVdInfoExtracted GetExtracted(DiskVdInfo info)
        {
            DiskVdInfoExtracted extracted = new DiskVdInfoExtracted();

            extracted.Attributes = info.Attributes;
            extracted.Path = Hdmnative.StringFromUtf8Byte(info.Path);
            extracted.VdVendor = info.VdVendor;

            return extracted;
        }
    }


    /// <summary>
    /// Managed copy of one native disk. It keeps the disk geometry, sizes, identity strings and
    /// flags together with the disk's converted partitions.
    /// </summary>
    [Serializable]
    public struct DiskInfoExtracted
    {
        public string DisplayName;
        public uint DiskNumber;
        public ulong DiskSizeBytes;
        public ulong DiskPhysicalSizeBytes;
        public ulong DiskMinSizeBytes;
        public uint BytesPerSector;
        public uint BytesPerPhysicalSector;
        public ulong CylindersPerDisk;
        public uint TracksPerCylinder;
        public uint SectorsPerTrack;
        public uint CylinderSizeBytes;
        public ushort SystemPartitionLetter;
        public DiskBusType BusType;
        public uint DiskMbrID;
        public uint partitionsNumber;
        public uint freeblocksNumber;
        /// <summary>
        /// GptInfo and DynamicLdmInfo keep their native struct types, while VdInfo and
        /// DynamicLvmInfo use Extracted counterparts with string fields.
        /// </summary>
        public DiskGptInfo GptInfo;
        public DiskVdInfoExtracted VdInfo;
        public DiskDynamicLdmInfo DynamicLdmInfo;
        public DiskDynamicLvmInfoExtracted DynamicLvmInfo;
        public string SerialNumber;
        public string FirmwareRev;
        public string ModelNumber;
        public string ModelNumberEx;
        public DiskFlags Flags;
        public DiskActFlags ActFlags;
        /// <summary>
        /// Comes from the enumeration record, not from partitionsNumber, and is null when that
        /// enumeration is empty.
        /// </summary>
        public PartitionInfoExtracted[] partitions;


        /// <summary>
        /// Scalars, flags and geometry are copied as they are. Display name, model numbers, serial
        /// number and firmware revision are converted from inline bytes, and the virtual-disk and
        /// partition data are converted through their own helpers.
        /// </summary>
        public static DiskInfoExtracted GetExtractedDisk(ref DiskInfo nativeDisk)
        {
            DiskInfoExtracted extracted = new DiskInfoExtracted();

            extracted.ActFlags = nativeDisk.ActFlags;
            extracted.BytesPerPhysicalSector = nativeDisk.BytesPerPhysicalSector;
            extracted.BytesPerSector = nativeDisk.BytesPerSector;
            extracted.CylinderSizeBytes = nativeDisk.CylinderSizeBytes;
            extracted.CylindersPerDisk = nativeDisk.CylindersPerDisk;
            extracted.BusType = nativeDisk.BusType;
            extracted.DiskMbrID = nativeDisk.DiskMbrID;
            extracted.DiskMinSizeBytes = nativeDisk.DiskMinSizeBytes;
            extracted.DiskNumber = nativeDisk.DiskNumber;
            extracted.DiskPhysicalSizeBytes = nativeDisk.DiskPhysicalSizeBytes;
            extracted.DiskSizeBytes = nativeDisk.DiskSizeBytes;
            extracted.DisplayName = Hdmnative.StringFromUtf8Byte(nativeDisk.DisplayName);
            // Copied as the native struct, so any text it contains stays in its native form.
            extracted.DynamicLdmInfo = nativeDisk.DynamicLdmInfo;
            // Writing to a field of the nested struct works because extracted is a local variable,
            // so the assignment changes its DynamicLvmInfo in place instead of a temporary copy.
            extracted.DynamicLvmInfo.DiskUuid = Hdmnative.StringFromUtf8Byte(nativeDisk.DynamicLvmInfo.DiskUuid);
            extracted.Flags = nativeDisk.Flags;
            extracted.freeblocksNumber = nativeDisk.freeblocksNumber;
            extracted.GptInfo = nativeDisk.GptInfo;
            extracted.VdInfo = DiskVdInfoExtracted.GetExtracted(nativeDisk.VdInfo);
            extracted.ModelNumber = Hdmnative.StringFromUtf8Byte(nativeDisk.ModelNumber);
            extracted.ModelNumberEx = Hdmnative.StringFromUtf8Byte(nativeDisk.ModelNumberEx);
            // Passes the disk's partition enumeration by value into
            // PartitionInfoExtracted.GetExtracted, which may return null.
            extracted.partitions = PartitionInfoExtracted.GetExtracted(nativeDisk.enumPartitionsInfo);
            // This count comes from the native disk record itself and is copied independently of
            // the partitions array length.
            extracted.partitionsNumber = nativeDisk.partitionsNumber;
            extracted.SectorsPerTrack = nativeDisk.SectorsPerTrack;
            extracted.SerialNumber = Hdmnative.StringFromUtf8Byte(nativeDisk.SerialNumber);
            extracted.FirmwareRev = Hdmnative.StringFromUtf8Byte(nativeDisk.FirmwareRev);
            extracted.SystemPartitionLetter = nativeDisk.SystemPartitionLetter;
            extracted.TracksPerCylinder = nativeDisk.TracksPerCylinder;

            return extracted;
        }


        /// <summary>
        /// Entry point for a disk listing. It returns null when the enumeration is empty; otherwise
        /// it returns one DiskInfoExtracted per native disk, each with its partitions filled.
        /// </summary>
        public static DiskInfoExtracted[] GetExtracted(ref EnumDisksInfo disksInfo)
        {
            // Same guard as the partition enumeration: a zero count or a zero array pointer gives
            // null before any native data is read.
            if (disksInfo.disksCount == IntPtr.Zero || disksInfo.ppDisksInfo == IntPtr.Zero)
            {
                return null;
            }

            // ToInt32 throws OverflowException on a 64-bit process when the IntPtr count is beyond
            // int range.
            DiskInfoExtracted[] extracted = new DiskInfoExtracted[disksInfo.disksCount.ToInt32()];
            // The loop relies on this array holding at least disksCount elements, and each element
            // is passed by ref to avoid copying the whole disk struct.
            DiskInfo[] nativeDisks = Hdmnative.GetDisksInfoFromEnum(ref disksInfo);

            for (int i = 0; i < extracted.Length; ++i)
            {
                extracted[i] = GetExtractedDisk(ref nativeDisks[i]);
            }

            return extracted;
        }
    }



    /// <summary>
    /// Partition section of a wipe report: number, extended and logical flags, size, and a label
    /// converted from inline bytes.
    /// </summary>
    [Serializable]
    public struct WipeReportPartInfoExtracted
    {
        public uint PartNumber;
        public bool bExtended;
        public bool bLogical;
        public ulong SizeBytes;
        public string Label;


        public static WipeReportPartInfoExtracted GetExtracted(WipeReportPartInfo info)
        {
            WipeReportPartInfoExtracted extracted = new WipeReportPartInfoExtracted();

            extracted.bExtended = info.bExtended;
            extracted.bLogical = info.bLogical;
            extracted.Label = Hdmnative.StringFromUtf8Byte(info.Label);
            extracted.PartNumber = info.PartNumber;
            extracted.SizeBytes = info.SizeBytes;

            return extracted;
        }
    }


    /// <summary>
    /// Disk section of a wipe report. Model number, serial number and UUID are converted from
    /// inline bytes, and the other fields are copied.
    /// </summary>
    [Serializable]
    public struct WipeReportDiskInfoExtracted
    {
        public uint DiskNumber;
        public uint BytesPerSector;
        public ulong SizeBytes;
        public string SerialNumber;
        public string ModelNumber;
        public string Uuid;


        public static WipeReportDiskInfoExtracted GetExtracted(WipeReportDiskInfo info)
        {
            WipeReportDiskInfoExtracted extracted = new WipeReportDiskInfoExtracted();

            extracted.BytesPerSector = info.BytesPerSector;
            extracted.DiskNumber = info.DiskNumber;
            extracted.ModelNumber = Hdmnative.StringFromUtf8Byte(info.ModelNumber);
            extracted.SerialNumber = Hdmnative.StringFromUtf8Byte(info.SerialNumber);
            extracted.SizeBytes = info.SizeBytes;
            extracted.Uuid = Hdmnative.StringFromUtf8Byte(info.Uuid);

            return extracted;
        }
    }

    /// <summary>
    /// System section of a wipe report. All five fields are inline native text converted with
    /// StringFromUtf8Byte.
    /// </summary>
    [Serializable]
    public struct WipeReportSysInfoExtracted
    {
        public string CompName;
        public string OsDescription;
        public string ProductId;
        public string BiosVersion;
        public string BiosDate;


        public static WipeReportSysInfoExtracted GetExtracted(WipeReportSysInfo info)
        {
            WipeReportSysInfoExtracted extracted = new WipeReportSysInfoExtracted();

            extracted.BiosDate = Hdmnative.StringFromUtf8Byte(info.BiosDate);
            extracted.BiosVersion = Hdmnative.StringFromUtf8Byte(info.BiosVersion);
            extracted.CompName = Hdmnative.StringFromUtf8Byte(info.CompName);
            extracted.OsDescription = Hdmnative.StringFromUtf8Byte(info.OsDescription);
            extracted.ProductId = Hdmnative.StringFromUtf8Byte(info.ProductId);

            return extracted;
        }
    }


    /// <summary>
    /// Wipe algorithm section of a wipe report, with index, pass counts, and a name and description
    /// taken from pointers.
    /// </summary>
    [Serializable]
    public struct WipeReportWipeExInfoExtracted
    {
        public uint Index;
        public string Name;
        public string Description;
        public byte VerifyPasses;
        public byte FillPasses;


        /// <summary>
        /// Name and description are both pointer fields, so both go through StringFromUtf8Ptr.
        /// Index and the two pass counts are copied.
        /// </summary>
        public static WipeReportWipeExInfoExtracted GetExtracted(WipeReportWipeExInfo info)
        {
            WipeReportWipeExInfoExtracted extracted = new WipeReportWipeExInfoExtracted();

            extracted.FillPasses = info.FillPasses;
            extracted.Index = info.Index;
            extracted.Description = Hdmnative.StringFromUtf8Ptr(info.pDescription);
            extracted.Name = Hdmnative.StringFromUtf8Ptr(info.pName);
            extracted.VerifyPasses = info.VerifyPasses;

            return extracted;
        }
    }


    /// <summary>
    /// Full managed wipe report. It combines converted disk, partition, system and algorithm
    /// sections with timing, result, stamp data, raw sector dumps and bad-block sets. WipeInfo
    /// stays in its native struct form.
    /// </summary>
    [Serializable]
    public struct WipeReportExtracted
    {
        public WipeReportWipeType WipeType;
        public bool bTargetPart;
        public bool bOperationWipe;
        public ulong WipeObjStartSectors;
        public ulong WipeObjSizeSectors;
        public WipeReportPartInfoExtracted PartInfo;
        public WipeReportDiskInfoExtracted DiskInfo;
        public WipeReportSysInfoExtracted SysInfo;
        public WipeReportWipeInfo WipeInfo;
        public WipeReportWipeExInfoExtracted WipeExInfo;
        public byte VerifyPercent;
        public string CustomAlgorithmName;
        public ulong StartTime;
        public ulong EndTime;
        public bool SetStamp;
        public string StampSystemID;
        public Guid ReportID;
        public uint Result;
        /// <summary>
        /// Holds the raw sector data as one flat array whose length is the dump count times the
        /// disk's bytes per sector.
        /// </summary>
        public byte[] SectorsDumps;
        public ulong TotalBadBlocks;
        /// <summary>
        /// Filled from a native pointer and count by Hdmnative.GetWipeReportBadBlocksSet.
        /// </summary>
        public WipeReportBadBlocksSet[] badBlocksSets;


        /// <summary>
        /// Converts the report section by section, with the same pointer-or-inline rule for text as
        /// elsewhere in this file. Sector dumps and bad-block sets are read through Hdmnative
        /// helpers that take a native pointer plus a length or count.
        /// </summary>
        public static WipeReportExtracted GetExtracted(WipeReport report)
        {
            WipeReportExtracted extracted = new WipeReportExtracted();

            extracted.badBlocksSets = Hdmnative.GetWipeReportBadBlocksSet(report.pBadBlocksSets, report.BadBlocksSetCount);
            extracted.bOperationWipe = report.bOperationWipe;
            extracted.bTargetPart = report.bTargetPart;
            extracted.CustomAlgorithmName = Hdmnative.StringFromUtf8Byte(report.CustomAlgorithmName);
            extracted.DiskInfo = WipeReportDiskInfoExtracted.GetExtracted(report.DiskInfo);
            extracted.EndTime = report.EndTime;
            extracted.PartInfo = WipeReportPartInfoExtracted.GetExtracted(report.PartInfo);
            extracted.ReportID = report.ReportID;
            extracted.Result = report.Result;
            // The byte length is the number of dumped sectors times the sector size from the
            // report's own disk section. For example, 4 sectors of 512 bytes gives 2048 bytes. The
            // product is narrowed to int by the cast.
            extracted.SectorsDumps = Hdmnative.GetByteArrFromPtr(report.pSectorsDumps, (int)(report.SectorsDumpCount * report.DiskInfo.BytesPerSector));
            extracted.SetStamp = report.SetStamp;
            extracted.StampSystemID = Hdmnative.StringFromUtf8Byte(report.StampSystemID);
            extracted.StartTime = report.StartTime;
            extracted.SysInfo = WipeReportSysInfoExtracted.GetExtracted(report.SysInfo);
            extracted.TotalBadBlocks = report.TotalBadBlocks;
            extracted.VerifyPercent = report.VerifyPercent;
            extracted.WipeExInfo = WipeReportWipeExInfoExtracted.GetExtracted(report.WipeExInfo);
            extracted.WipeInfo = report.WipeInfo;
            extracted.WipeObjSizeSectors = report.WipeObjSizeSectors;
            extracted.WipeObjStartSectors = report.WipeObjStartSectors;
            extracted.WipeType = report.WipeType;

            return extracted;
        }
    }


    /// <summary>
    /// Holds constants and GUID accessors. The GUID methods are instance members, so a caller needs
    /// a value such as new ClientConstants() to call them.
    /// </summary>
    public struct ClientConstants
    {
        /// <summary>
        /// Binary units: BYTES_IN_GB is 1024 × 1024 × 1024 and BYTES_IN_MB is 1024 × 1024. For
        /// example, 5368709120 bytes divided by BYTES_IN_GB gives 5.
        /// </summary>
        public const UInt64 BYTES_IN_GB = 1073741824;
        public const UInt64 BYTES_IN_MB = 1048576;
        /// <summary>
        /// These are const fields, so their values are compiled into every assembly that uses them,
        /// and a change here takes effect there only after those assemblies are rebuilt.
        /// </summary>
        public const int DISPLAY_NAME_SIZE = 512;
        public const int MOUNT_PATH_SIZE = 1024;
        public const int LABEL_SIZE = 258;
        public const int SERIAL_NUMBER_PARTITION_SIZE = 16;
        public const int PART_TYPE_DESCRIPTION_SIZE = 260;
        public const int DYNAMIC_TYPE_DESCRIPTION_SIZE = 260;
        public const int FDISK_NAME_LENGTH = 32;
        public const int FDISK_UUID_LENGTH = 40;

        public const int SERIAL_NUMBER_DISK_SIZE = 20;
        public const int FIRMWARE_REVISION_DISK_SIZE = 8;
        public const int MODEL_NUMBER_SIZE = 40;
        public const int VDISK_PATH_SIZE = 1024;


        /// <summary>
        /// Each accessor parses its string into a new Guid on every call. The resulting value can
        /// be compared with PartitionGptInfoExtracted.PartType.
        /// </summary>
        public Guid GetRecoveryPartitionGUID()
        {
            return new Guid("de94bba4-06d1-4d40-a16a-bfd50179d6ac");
        }

        public Guid GetEfiSystemPartitionGUID()
        {
            return new Guid("c12a7328-f81f-11d2-ba4b-00a0c93ec93b");
        }

        public Guid GetMicrosoftReservedPartitionGUID()
        {
            // Guid parsing ignores letter case, so the mixed-case hex here yields the same value
            // as an all-lowercase spelling.
            return new Guid("e3C9e316-0b5c-4dB8-817d-f92df00215ae");
        }

        public Guid GetMicrosoftBasicDataPartitionGUID()
        {
            return new Guid("ebd0a0a2-b9e5-4433-87c0-68b6b72699c7");
        }
    }


}
