/*
 * Declares the enums and structures that describe disks when they are exchanged with the native
 * disk engine: capability and state bit flags, bus and layout kinds, copy parameters, and the
 * DiskInfo record with its GPT, LDM, LVM and virtual-disk sub-records. Structures with byte-packed
 * sequential layout must match the native field order and sizes exactly, so their fields cannot be
 * reordered or resized unless the native side changes too.
 */
using System;
using System.Runtime.InteropServices;

namespace Jallero.DiskMgmt
{
    public enum ChangeReadonlyType
    {
        ReadWrite = 0,
        ReadOnly = 1,
    }


    /// <summary>
    /// Each member is one bit of a 64-bit mask. A disk's allowed actions are combined with bitwise
    /// or and tested with a mask, so CanCopy | CanWipe is 0x5.
    /// </summary>
    public enum DiskActFlags : ulong
    {
        CanCopy = 0x0000000000000001,
        CanCopyHere = 0x0000000000000002,
        CanWipe = 0x0000000000000004,
        CanWipeEx = 0x0000000000000008,
        CanWipeTrimSsd = 0x0000000000000010,
        CanConvertMbrToGpt = 0x0000000000000020,
        CanConvertGptToMbr = 0x0000000000000040,
        CanDetachVd = 0x0000000000000080,
        CanSetReadonly = 0x0000000000000100,
        CanWipeSanitizeBlocksSsd = 0x0000000000000200,
        CanWipeSanitizeCryptoSsd = 0x0000000000000400,
        CanCleanLayout = 0x0000000000000800
    }

    public enum DiskBusType
    {
        Unknown = 0,
        Scsi = 1,
        Ata = 2,
        Usb = 3,
        RAID = 4,
        iScsi = 5,
        Sas = 6,
        Sata = 7,
        Sd = 8,
        Nvme = 9
    }

    /// <summary>
    /// Options for a disk copy. When marshalled, the Bool members travel as 4-byte Win32 BOOL
    /// values rather than single bytes.
    /// </summary>
    public struct DiskCopyExParam
    {
        [MarshalAs(UnmanagedType.Bool)]
        public bool bExclude;
        public SelectPartitionAddType addType;
        public ulong partSizeBytes;
        [MarshalAs(UnmanagedType.Bool)]
        public bool bNoresize;
        [MarshalAs(UnmanagedType.Bool)]
        public bool bRawProcess;
        [MarshalAs(UnmanagedType.Bool)]
        public bool bSurfaceTest;
        public string[] ExcludeList;

    }


    public enum DiskCopyLayoutStyle
    {
        Source = 0,
        Mbr = 1,
        Gpt = 2,
        Destination = 3
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DiskDynamicLdmInfo
    {
        public Guid DiskId;
        [MarshalAs(UnmanagedType.Bool)]
        public bool bRetained;
    }


    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DiskDynamicLvmInfo
    {
        /// <summary>
        /// Exactly 40 bytes are marshalled in place inside the structure rather than through a
        /// pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
        public byte[] DiskUuid;// char[40]
    }

    [Serializable]
    public struct DiskDynamicLvmInfoExtracted
    {
        public string DiskUuid; 
    }


    /// <summary>
    /// Each value is a single bit, so a disk's state is the bitwise or of several members. An SSD
    /// with a GPT layout reports at least 0x2000 | 0x800 = 0x2800, so membership must be tested
    /// with (Flags &amp; DiskFlags.Gpt) != 0 rather than with equality.
    /// </summary>
    public enum DiskFlags
    {
        Dynamic = 0x00000001,
        Readonly = 0x00000002,
        VirtualDrive = 0x00000004,
        Removable = 0x00000008,
        Offline = 0x00000010,
        HasBootable = 0x00000020,
        Empty = 0x00000040,
        HasExtended = 0x00000080,
        Hotplug = 0x00000100,
        Inited = 0x00000200,
        NoMbr = 0x00000400,
        Ssd = 0x00000800,
        SsdNvme = 0x00001000,
        Gpt = 0x00002000,
        Apt = 0x00004000,
        Ldm = 0x00008000,
        Lvm = 0x00010000,
        Vmfs = 0x00020000,
        RestartOperation = 0x00040000,
        ReadonlyAttribute = 0x00080000,
        WriteProtected = 0x00100000,
        StorageSpace = 0x00200000,
        StorageSpacePool = 0x00400000,
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DiskGptInfo
    {
        public Guid DiskId;
        [MarshalAs(UnmanagedType.Bool)]
        public bool bRetained;
    }


    /// <summary>
    /// Per-disk record exchanged with the native engine. With Pack = 1 there is no padding between
    /// fields, so the byte arrays, nested structs and enum fields must keep their declared sizes
    /// and order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DiskInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public byte[] DisplayName;//char[HDM_DISK_DISPLAY_SIZE]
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

        public DiskGptInfo GptInfo;

        public DiskVdInfo VdInfo;

        public DiskDynamicLdmInfo DynamicLdmInfo;

        public DiskDynamicLvmInfo DynamicLvmInfo;

        /// <summary>
        /// Identification text arrives as fixed byte buffers of 20, 8, 40 and 40 bytes, not as
        /// managed strings, and any text must be decoded from them by the caller.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] SerialNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] FirmwareRev;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
        public byte[] ModelNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
        public byte[] ModelNumberEx;

        public DiskFlags Flags;

        public DiskActFlags ActFlags;

        public EnumPartitionsInfo enumPartitionsInfo;
    }


    public enum DiskLayoutType
    {
        MBR = 0,
        GPT = 1,
    }
}
