/*
 * Defines the managed side of the engine's data: enums for partition, disk, wipe and Windows
 * values, the IDisk and IDiskBlock contracts, and structs laid out for native interop. Every
 * struct with StructLayout uses Sequential with Pack = 1, so fields sit back to back with no
 * padding and field order is byte order. Fixed-length text buffers are byte arrays with MarshalAs
 * ByValArray sizes. Text and lists held elsewhere appear as nint addresses, sometimes next to a
 * count, and have to be read from those addresses.
 */
using System;
using System.Runtime.InteropServices;
using nint = System.IntPtr;

#pragma warning disable CS1591
namespace Jallero.DiskMgmt
{
    /// <summary>
    /// Each member is one distinct bit, from bit 0 (CanCopy) to bit 24 (CanSetReadonly), so values
    /// combine with | and are tested with &amp;; for example CanCopy | CanMove is 0x101. The ulong
    /// base makes the field 8 bytes in PartitionInfo, and because there is no Flags attribute,
    /// ToString of that combination prints 257 rather than member names.
    /// </summary>
    public enum PartitionActFlags : ulong
    {
        CanCopy = 0x0000000000000001,
        CanCopyHere = 0x0000000000000002,
        CanWipe = 0x0000000000000004,
        CanWipeFree = 0x0000000000000008,
        CanWipeEx = 0x0000000000000010,
        CanWipeFreeEx = 0x0000000000000020,
        CanWipeTrimSsd = 0x0000000000000040,
        CanWipeFreeTrimSsd = 0x0000000000000080,
        CanMove = 0x0000000000000100,
        CanResize = 0x0000000000000200,
        CanCreate = 0x0000000000000400,
        CanFormat = 0x0000000000000800,
        CanDelete = 0x0000000000001000,
        CanConvertFs = 0x0000000000002000,
        CanMergeFs = 0x0000000000004000,
        CanSplitFs = 0x0000000000008000,
        CanCheckFs = 0x0000000000010000,
        CanFixFs = 0x0000000000020000,
        CanSetActive = 0x0000000000040000,
        CanHide = 0x0000000000080000,
        CanSetLabel = 0x0000000000100000,
        CanSetType = 0x0000000000200000,
        CanMount = 0x0000000000400000,
        CanMountDir = 0x0000000000800000,
        CanSetReadonly = 0x0000000001000000
    }

    /// <summary>
    /// Single-bit values from 0x1 to 0x400000, tested with &amp;; for example, a Flags value of
    /// 0x14 means Hidden and Formatted. Readonly and ReadonlyAttribute are separate bits, so either
    /// can be set without the other.
    /// </summary>
    public enum PartitionFlags
    {
        Primary = 0x00000001,
        Extended = 0x00000002,
        Hidden = 0x00000004,
        Active = 0x00000008,
        Formatted = 0x00000010,
        Supported = 0x00000020,
        Free = 0x00000040,
        Error = 0x00000080,
        System = 0x00000100,
        Dynamic = 0x00000200,
        Service = 0x00000400,
        Retained = 0x00000800,
        Physical = 0x00001000,
        MsrOrEfi = 0x00002000,
        Bitlocked = 0x00004000,
        Unlocked = 0x00008000,
        Gpt = 0x00010000,
        Apt = 0x00020000,
        Ldm = 0x00040000,
        Lvm = 0x00080000,
        Vmfs = 0x00100000,
        Readonly = 0x00200000,
        ReadonlyAttribute = 0x00400000,
    }

    /// <summary>
    /// Sequential values from Free = 0 to Apfs = 19; these numbers differ from PartitionFsTypeMask,
    /// where Fat16 is 1 rather than 5.
    /// </summary>
    public enum PartitionFsType
    {
        Free,
        Extended,
        Unformatted,
        Unknown,
        Invalid,
        Fat16,
        Fat32,
        ExFat,
        Ntfs,
        Refs,
        Refs3,
        Ext2fs,
        Ext3fs,
        Ext4fs,
        LSwap,
        LSwap2,
        Hfs,
        Xfs,
        Btrfs,
        Apfs
    }

    /// <summary>
    /// A bit set over three file systems: a FsTypeMaskFormat of 6 means Fat32 and Ntfs. Casting a
    /// PartitionFsType to this type does not give the matching bit.
    /// </summary>
    public enum PartitionFsTypeMask
    {
        Fat16 = 0x00000001,
        Fat32 = 0x00000002,
        Ntfs = 0x00000004
    }

    public enum PartitionGptAttributes
    {
        ReadOnly = 0x00000001,
        Hidden = 0x00000002,
        NoDefaultDriveLetter = 0x00000004,
        PlatformRequired = 0x00000008
    }

    public enum PartitionDependenceType
    {
        Unknown,
        MbrMsr,
        MbrWre,
        GptWre,
        GptEsp,
        GptMsr
    }

    /// <summary>
    /// Unchanged is -1, so UnSet and Set take 0 and 1; default(SetFlagType) is therefore UnSet, not
    /// Unchanged.
    /// </summary>
    public enum SetFlagType
    {
        Unchanged = -1,
        UnSet,
        Set
    }

    public enum SelectPartitionAddType
    {
        SortByStart,
        ToHead,
        ToTail
    }

    /// <summary>
    /// Values are written out from 0 to 9; USDoD, the zero value, is the default of the wipe-ex
    /// methods.
    /// </summary>
    public enum WipeExMethod
    {
        USDoD = 0,
        USNavyRLL = 1,
        USNavyMFM = 2,
        BritishHMG = 3,
        GermanVSltR = 4,
        AustralianASCI = 5,
        RussianGOST = 6,
        Guttmans = 7,
        Schneiers = 8,
        Jalleros = 9
    }

    public enum VdVendorType
    {
        Unknown,
        Vhd,
        Vhdx
    }

    /// <summary>
    /// NotFound is 0, so a zero-filled RestartOperationInfo reads as NotFound.
    /// </summary>
    public enum RestartOperationStatus
    {
        NotFound,
        FoundCanResume,
        FoundCannotResume,
        FoundResumeNotNeeded
    }

    /// <summary>
    /// Unknown = 0, then 1 to 22 in declaration order; this is the type of
    /// RestartOperationInfo.operationBrokenCode.
    /// </summary>
    public enum RestartBrokenOperationCode
    {
        Unknown,
        DiskCopy,
        DiskCopyEx,
        DiskConvertMbrToGpt,
        DiskConvertGptToMbr,
        DiskCleanLayout,
        DiskCreateAttachVd,
        DiskDetachVd,
        PartitionCopy,
        PartitionMoveResize,
        PartitionCreate,
        PartitionFormat,
        PartitionDelete,
        PartitionConvertFs,
        PartitionMergeFs,
        PartitionSplitFs,
        PartitionCheckFixFs,
        PartitionSetFlags,
        PartitionSetLabel,
        PartitionSetId,
        PartitionMount,
        CodeWipe,
        ChangeReadonlyAttribute
    }

    public enum StorageBusType
    {
        Unknown,
        Scsi,
        Atapi,
        Ata,
        Ieee1394,
        Ssa,
        Fibre,
        Usb,
        Raid,
        Iscsi,
        Sas,
        Sata,
        Sd,
        Mmc,
        Virtual,
        FileBackedVirtual,
        Spaces
    }

    public enum PartitionDynamicLdmGroupState
    {
        Ok,
        Duplicate,
        NotConnected
    }

    public enum PartitionDynamicLdmDynamicType
    {
        Unknown,
        Simple,
        MultiSimple,
        Spanned,
        Stripe,
        Mirror,
        Raid5
    }

    public enum PartitionDynamicLvmDynamicType
    {
        Unknown,
        Simple,
        Mirror,
        Snapshot,
        SnapshotOriginal,
        Stripe,
        Zero
    }

    /// <summary>
    /// Values follow declaration order, so inserting a release in the middle renumbers every later
    /// member; Unknown stays 0.
    /// </summary>
    public enum WindowsType
    {
        Unknown,
        WindowsXP,
        Windows2003Server,
        WindowsVista,
        WindowsServer2008,
        Windows7,
        WindowsServer2008R2,
        Windows8,
        WindowsServer2012,
        Windows81,
        WindowsServer2012R2,
        Windows10,
        WindowsServer
    }

    /// <summary>
    /// Unknown is 0, and the rest count up from Windows10_1507 = 1 to Windows11_22H2 = 16.
    /// </summary>
    public enum WindowsVersion
    {
        Unknown,
        Windows10_1507,
        Windows10_1511,
        Windows10_1607,
        Windows10_1703,
        Windows10_1709,
        Windows10_1803,
        Windows10_1809,
        Windows10_1903,
        Windows10_1909,
        Windows10_2004,
        Windows10_20H2,
        Windows10_21H1,
        Windows10_21H2,
        Windows10_22H2,
        Windows11_21H2,
        Windows11_22H2
    }

    /// <summary>
    /// WindowsServer_2016 is 1 and WindowsServer_2022 is 8, in declaration order.
    /// </summary>
    public enum WindowsVersionServer
    {
        Unknown,
        WindowsServer_2016,
        WindowsServer_2019,
        WindowsServer_1903,
        WindowsServer_1909,
        WindowsServer_2004,
        WindowsServer_20H2,
        WindowsServer_21H2,
        WindowsServer_2022
    }

    /// <summary>
    /// Object-level view of one disk: layout queries return lists of Partition, IDiskBlock and
    /// EmptyBlock, and each operation takes an ICallbackReport and returns a
    /// DiskMgmtOperationStatus rather than a uint code.
    /// </summary>
    public interface IDisk
    {
        bool isValid();

        System.Collections.Generic.List<Partition> GetPartitions();

        System.Collections.Generic.List<IDiskBlock> GetAllBlocks();

        System.Collections.Generic.List<EmptyBlock> GetUnallocatedBlocks();

        DiskLayoutType GetLayoutType();

        DiskMgmtOperationStatus ConvertMbrToGpt(ICallbackReport callbackReport);

        DiskMgmtOperationStatus ConvertGptToMbr(ICallbackReport callbackReport, int primariesNumber);

        DiskMgmtOperationStatus CleanLayout(ICallbackReport callbackReport);

        /// <summary>
        /// sourceDisk is another IDisk, and the optional parameters have the same names and
        /// defaults as IHdmengineApi.DiskCopyGetContext.
        /// </summary>
        DiskMgmtOperationStatus Copy(ICallbackReport callbackReport, IDisk sourceDisk, UInt64 diskSizeBytes = 0,
            DiskCopyLayoutStyle diskLayoutStyle = DiskCopyLayoutStyle.Source, bool bResizeProportionally = false,
            bool bSkipFreeSpaces = false, bool bKeepLayout = false, bool bRawProcess = false, bool bSurfaceTest = false,
            bool bAddCopyToEfiMenu = false, string[] ExcludeList = null);

        /// <summary>
        /// Adds partitionsParams, a map from a block to its DiskCopyExParam that defaults to null;
        /// no comparer is given, so keys match by IDiskBlock's own Equals and GetHashCode.
        /// </summary>
        DiskMgmtOperationStatus CopyEx(ICallbackReport callbackReport, IDisk sourceDisk, UInt64 diskStartBytes = 0,
            UInt64 diskSizeBytes = 0, bool bResizeProportionally = false, bool bKeepLayout = false, bool bRawProcess = false,
            bool bSurfaceTest = false, bool bAddCopyToEfiMenu = false, string[] ExcludeList = null,
            System.Collections.Generic.Dictionary<IDiskBlock, DiskCopyExParam> partitionsParams = null);

        DiskMgmtOperationStatus Wipe(ICallbackReport callbackReport, byte wipeMask = 0, byte passCount = 1, byte verifyPercent = 0,
            Guid reportId = new Guid(), string customAlgorithmName = null, bool bSetStamp = false);

        DiskMgmtOperationStatus WipeEx(ICallbackReport callbackReport, WipeExMethod wipeMethod = WipeExMethod.USDoD,
            byte verifyPercent = 0, Guid reportId = new Guid(), string customAlgorithmName = null, bool bSetStamp = false);

        DiskMgmtOperationStatus SetReadonly(ICallbackReport callbackReport, ChangeReadonlyType type);

        string DisplayName { get; }

        uint DiskNumber { get; }

        UInt64 DiskSizeBytes { get; }

        UInt64 DiskPhysicalSizeBytes { get; }

        UInt64 DiskMinSizeBytes { get; }

        uint BytesPerSector { get; }

        uint BytesPerPhysicalSector { get; }

        UInt64 CylindersPerDisk { get; }

        uint TracksPerCylinder { get; }

        uint SectorsPerTrack { get; }

        uint CylinderSizeBytes { get; }

        UInt16 SystemPartitionLetter { get; }

        string DiskID { get; }

        DiskBusType busType { get; }

        uint partitionsNumber { get; }

        uint freeblocksNumber { get; }

        bool GptInfoBRetained { get; }

        Guid DynamicLdmDiskId { get; }

        bool DynamicLdmBRetained { get; }

        string DynamicLvmDiskUuid { get; }

        string SerialNumber { get; }

        string FirmwareRev { get; }

        string ModelNumber { get; }

        string ModelNumberEx { get; }

        DiskFlags Flags { get; }

        DiskActFlags ActFlags { get; }

        bool IsInited { get; }

        bool IsOnline { get; }

        bool IsInternal { get; }

        bool IsReadonly { get; }

        bool IsReadonlyAttribute { get; }
    }

    /// <summary>
    /// GetDisk returns the IDisk that holds the block; Copy takes another IDiskBlock as
    /// fromPartition, so by type it accepts a block of any kind.
    /// </summary>
    public interface IDiskBlock
    {
        IDisk GetDisk();

        bool isValid();

        DiskMgmtOperationStatus Copy(ICallbackReport callbackReport, IDiskBlock fromPartition, UInt64 partStartBytes = 0,
            UInt64 partSizeBytes = 0, bool bRawProcess = false, bool bSurfaceTest = false, string[] ExcludeList = null);

        string DisplayName { get; }

        uint DiskNumber { get; }

        uint PartitionNumber { get; }

        UInt64 StartOffset { get; }

        UInt64 EndBytes { get; }

        UInt64 SizeBytes { get; }

        Guid GptInfoDiskId { get; }

        byte GptInfoSlotNumber { get; }

        PartitionFlags Flags { get; }

        PartitionActFlags ActFlags { get; }
    }

    /// <summary>
    /// 23 bytes with Pack = 1: 4 (DiskNumber) + 8 + 8 + 2 (Letter) + 1 (MbrType).
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RestartOperationObjectInfo
    {
        public uint DiskNumber;
        public ulong StartBytes;
        public ulong SizeBytes;
        public ushort Letter;
        public byte MbrType;
    }

    /// <summary>
    /// 16 bytes with no padding: NewStartBytes at offset 0 and NewSizeBytes at offset 8.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RestartOperationMoveOperationInfo
    {
        public ulong NewStartBytes;
        public ulong NewSizeBytes;
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RestartOperationResizeOperationInfo
    {
        public ulong NewSizeBytes;
    }

    /// <summary>
    /// With Pack = 1 the size is 4 + 4 + pointer + 23 + 16 + 8, so 63 bytes in a 64-bit process and
    /// 59 in a 32-bit one; the nint is the only member whose size depends on the process.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RestartOperationInfo
    {
        public RestartOperationStatus operationStatus;

        public RestartBrokenOperationCode operationBrokenCode;
        /// <summary>
        /// A raw address, not a string: the text has to be read from it separately, and the struct
        /// itself holds no managed reference.
        /// </summary>
        public nint pOperationBrokenCodeDescription;

        public RestartOperationObjectInfo objectInfo;

        public RestartOperationMoveOperationInfo movePartitionInfo;

        public RestartOperationResizeOperationInfo resizePartitionInfo;
    }

    /// <summary>
    /// Text fields are byte arrays of fixed length (512 for DisplayName, 1024 for MountPath, 259
    /// for Label), so the native size is constant. Because of these array fields, the struct is
    /// copied by the marshaler rather than pinned, and each buffer still needs decoding into a
    /// string.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PartitionInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public byte[] DisplayName;

        public uint DiskNumber;
        public uint PartitionNumber;

        public PartitionFsType FsType;
        public UInt16 Letter;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
        public byte[] MountPath;

        public byte FsVersionMajor;
        public byte FsVersionMinor;

        public byte MbrType;
        public byte MbrTypeEx;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 259)]
        public byte[] Label;

        /// <summary>
        /// LabelBytes and SerialNumberBytes are pointer-sized, so their width is 4 or 8 bytes
        /// depending on the process, and that shifts the offset of every later field.
        /// </summary>
        public nint LabelBytes;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] SerialNumber;

        public nint SerialNumberBytes;

        /// <summary>
        /// Each of StartBytes, EndBytes and SizeBytes has Min and Max companions, and the three FS
        /// sizes follow the same pattern.
        /// </summary>
        public UInt64 StartBytes;
        public UInt64 MinStartBytes;
        public UInt64 MaxStartBytes;

        public UInt64 EndBytes;
        public UInt64 MinEndBytes;
        public UInt64 MaxEndBytes;

        public UInt64 SizeBytes;
        public UInt64 UsedSizeBytes;
        public UInt64 MinSizeBytes;
        public UInt64 MaxSizeBytes;

        public UInt64 FsSizeBytes;
        public UInt64 MinFsSizeBytes;
        public UInt64 MaxFsSizeBytes;

        public UInt64 VolumeSizeBytes;
        public UInt64 VolumeUsedSizeBytes;
        public UInt64 VolumeFsSizeBytes;

        public uint ClusterSizeSectors;
        public uint MinClusterSizeSectors;
        public uint MaxClusterSizeSectors;
        public uint MaskClusterSizeSectors;

        public PartitionFsTypeMask FsTypeMaskFormat;
        public PartitionFsTypeMask FsTypeMaskConvert;

        /// <summary>
        /// Nested structs are embedded inline, so their full size, including their own fixed byte
        /// arrays, is part of PartitionInfo's layout.
        /// </summary>
        public PartitionGptInfo GptInfo;
        public PartitionDynamicLdmInfo DynamicLdmInfo;
        public PartitionDynamicLvmInfo DynamicLvmInfo;

        public PartitionFlags Flags;
        /// <summary>
        /// ActFlags uses the ulong-based enum, so it takes 8 bytes while Flags takes 4.
        /// </summary>
        public PartitionActFlags ActFlags;

        public PartitionWindowsInfo WindowsInfo;

        public PartitionDependenceType DependenceType;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PartitionGptInfo
    {
        /// <summary>
        /// Three 16-byte Guids, a byte slot number and a 4-byte Attributes field come before the
        /// 260-byte description, all packed without gaps.
        /// </summary>
        public System.Guid DiskId;
        public System.Guid PartId;
        public byte SlotNumber;

        public PartitionGptAttributes Attributes;

        public System.Guid PartType;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public byte[] PartTypeDescription;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PartitionDynamicLdmInfo
    {
        public System.Guid DiskId;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] GroupName; // char

        public System.Guid GroupId;

        public PartitionDynamicLdmGroupState GroupState;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] VolumeName; // char

        public System.Guid VolumeId;

        public PartitionDynamicLdmDynamicType DynamicType;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public byte[] DynamicTypeDescription; // char
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PartitionDynamicLvmInfo
    {
        /// <summary>
        /// UUID buffers are 40 bytes, equal to ReportConstants.FDISK_UUID_LENGTH, and the name
        /// buffers are 32.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
        public byte[] DiskUuid; // char

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] GroupName; // char

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
        public byte[] GroupUuid; // char

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] PartName; // char

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
        public byte[] PartUuid; // char

        public PartitionDynamicLvmDynamicType DynamicType;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public byte[] DynamicTypeDescription; // char
    }

    /// <summary>
    /// b64Bit and bServer use default bool marshaling, which maps each to a 4-byte value;
    /// marshaled, the struct is 12 + 4 + 8 + pointer bytes, which is 32 in a 64-bit process and 28
    /// in a 32-bit one.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PartitionWindowsInfo
    {
        public WindowsType Type;
        public WindowsVersion Version;
        public WindowsVersionServer VersionServer;
        public uint BuildNumber;
        public bool b64Bit;
        public bool bServer;

        /// <summary>
        /// A raw address of text, read separately like RestartOperationInfo's description pointer.
        /// </summary>
        public nint pDescription;
    }

    #region Reports

    /// <summary>
    /// Holds only constants; they must be const to be usable as SizeConst in MarshalAs, as
    /// WipeReport does with ALGO_NAME_SIZE and STAMP_SYSTEM_SIZE.
    /// </summary>
    public struct ReportConstants
    {
        public const int FDISK_UUID_LENGTH = 40;
        public const int LABEL_SIZE = 258;
        public const int ALGO_NAME_SIZE = 260;
        public const int MODEL_NUMBER_SIZE = 40;
        public const int SERIAL_NUMBER_SIZE = 20;
        public const int STAMP_SYSTEM_SIZE = 40;
        public const int BIOS_FIELD_SIZE = 64;
        public const int BIOS_OS_DESCRIPTION_SIZE = 256;
    }

    /// <summary>
    /// 16 bytes per element with Pack = 1, two UInt64 sector numbers; this is the stride when
    /// stepping through a native array of them.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WipeReportBadBlocksSet
    {
        public UInt64 StartSectors;
        public UInt64 EndSectors;
    }

    /// <summary>
    /// Bools here are 4 bytes each under default marshaling, and nested report structs are embedded
    /// inline, so any change to an earlier field or nested struct shifts the offset of every field
    /// after it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WipeReport
    {
        public WipeReportWipeType WipeType;

        //--- Wipe target info
        public bool bTargetPart;
        public bool bOperationWipe;
        public UInt64 WipeObjStartSectors;
        public UInt64 WipeObjSizeSectors;

        public WipeReportPartInfo PartInfo;
        public WipeReportDiskInfo DiskInfo;
        public WipeReportSysInfo SysInfo;

        public WipeReportWipeInfo WipeInfo;
        public WipeReportWipeExInfo WipeExInfo;

        public byte VerifyPercent;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = ReportConstants.ALGO_NAME_SIZE)]
        public byte[] CustomAlgorithmName;

        //--- Dates when progress started and completed
        public UInt64 StartTime;
        public UInt64 EndTime;

        public bool SetStamp;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = ReportConstants.STAMP_SYSTEM_SIZE)]
        public byte[] StampSystemID;

        public Guid ReportID;

        public uint Result;
        /// <summary>
        /// Counts and pointers sit in pairs, and each pointer is a raw address, so entries are
        /// marshaled from it one at a time; for example, 3 bad-block sets at pBadBlocksSets span 48
        /// bytes.
        /// </summary>
        public uint SectorsDumpCount;
        public nint pSectorsDumps;
        public UInt64 TotalBadBlocks;
        public uint BadBlocksSetCount;
        public nint pBadBlocksSets;
    };

    /// <summary>
    /// Implicit values 0 to 7 in declaration order; this is the parameter type of
    /// ProgressAllowActionCallback, so these are the numbers that callback receives.
    /// </summary>
    public enum ProgressAllowActionType
    {
        RebootRequiredAndEnabled,
        RebootRequiredAndDisabled,
        ResumeRestartOperation,
        BreakOperation,
        BreakOperationWithDataloss,
        BreakOperationWithWaitingCurrent,
        DiskIoError,
        ResumeRestartApplyQueue
    }

    #endregion Reports
}
#pragma warning restore CS1591
