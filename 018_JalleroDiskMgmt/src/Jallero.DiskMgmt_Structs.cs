/*
 * Declares the flag sets, enumerations and interop layouts used to describe disks exchanged with
 * native code. DiskInfo is marshaled with the nested GPT, LDM and LVM structs embedded inline, so
 * its field order, fixed array lengths and MarshalAs sizes must stay matched to the native layout.
 * Its Flags and ActFlags members carry the bit sets declared here. Managed-only counterparts such
 * as DiskDynamicLvmInfoExtracted carry decoded strings instead of raw byte arrays.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace Jallero.DiskMgmt
{
    /// <summary>
    /// Each member is one bit, tested with a mask such as (ActFlags &amp; DiskActFlags.CanCopy) !=
    /// 0. The members occupy bits 0 to 11. The UInt64 base type matches the U8 marshaling of
    /// DiskInfo.ActFlags.
    /// </summary>
    public enum DiskActFlags : UInt64
    {
        CanCopy             = (1 << 0),
        CanCopyHere         = (1 << 1),
        CanWipe             = (1 << 2),
        CanWipeEx           = (1 << 3),
        CanWipeTrimSsd      = (1 << 4),
        CanConvertMbrToGpt  = (1 << 5),
        CanConvertGptToMbr  = (1 << 6),
        CanDetachVd         = (1 << 7),
        CanSetReadonly      = (1 << 8),
        CanWipeSanitizeBlocksSsd = (1 << 9),
        CanWipeSanitizeCryptoSsd = (1 << 10),
        CanCleanLayout = (1 << 11),
    }

    /// <summary>
    /// Several bits can be set at once. For example, a value of 14336 is 2048 + 4096 + 8192, which
    /// is Ssd, SsdNvme and Gpt together. It is marshaled as a 32-bit value in DiskInfo.Flags.
    /// </summary>
    public enum DiskFlags
    {
        Dynamic         = (1 << 0),
        Readonly        = (1 << 1),
        VirtualDrive    = (1 << 2),
        Removable       = (1 << 3),
        Offline         = (1 << 4),
        HasBootable     = (1 << 5),
        Empty           = (1 << 6),
        HasExtended     = (1 << 7),
        Hotplug         = (1 << 8),
        Inited          = (1 << 9),
        NoMbr           = (1 << 10),
        Ssd             = (1 << 11),
        SsdNvme         = (1 << 12),
        Gpt             = (1 << 13),
        Apt             = (1 << 14),
        Ldm             = (1 << 15),
        Lvm             = (1 << 16),
        Vmfs            = (1 << 17),

        RestartOperation    = (1 << 18),
        ReadonlyAttribute   = (1 << 19),
        WriteProtected      = (1 << 20),

        StorageSpace        = (1 << 21),
        StorageSpacePool    = (1 << 22),
    };

    /// <summary>
    /// Values are fixed explicitly because BusType is marshaled as a raw 32-bit integer.
    /// Renumbering a member would change which native value maps to it.
    /// </summary>
    public enum DiskBusType
    {
        Unknown = 0,
        Scsi = 1,
        Ata = 2,
        Usb = 3,                    //1394 too
        RAID = 4,
        iScsi = 5,
        Sas = 6,
        Sata = 7,
        Sd = 8,
        Nvme = 9,
    }

    /// <summary>
    /// Pack = 1 removes padding between fields. The bool uses default struct marshaling as a 4-byte
    /// Win32 BOOL, so the native size is 16 + 4 = 20 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1), Serializable]
    public struct DiskGptInfo
    {
        public Guid DiskId;
        public bool bRetained;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1), Serializable]
    public struct DiskDynamicLdmInfo
    {
        public Guid DiskId;
        public bool bRetained;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DiskDynamicLvmInfo
    {
        /// <summary>
        /// Raw 40-byte identifier held inline. DiskDynamicLvmInfoExtracted carries the same value
        /// as a String.
        /// </summary>
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 40)]
        public byte[] DiskUuid;
    }

    [Serializable]
    public struct DiskDynamicLvmInfoExtracted
    {
        public String DiskUuid;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DiskInfo
    {
        /// <summary>
        /// Fixed 512-byte inline buffer, not a pointer, so it adds exactly 512 bytes to the layout.
        /// </summary>
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 512)]
        public byte[] DisplayName;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        public UInt32 DiskNumber;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U8)]
        public UInt64 DiskSizeBytes;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U8)]
        public UInt64 DiskPhysicalSizeBytes;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U8)]
        public UInt64 DiskMinSizeBytes;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        public UInt32 BytesPerSector;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        public UInt32 BytesPerPhysicalSector;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U8)]
        public UInt64 CylindersPerDisk;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        public UInt32 TracksPerCylinder;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        public UInt32 SectorsPerTrack;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        public UInt32 CylinderSizeBytes;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
        public UInt16 SystemPartitionLetter;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        public DiskBusType BusType;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        public UInt32 DiskMbrID;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        public UInt32 partitionsNumber; //number of partitions. 
        //If this number is undefined, DISK_PARTITIONS_UNLIMITED 
        //is assigned to this member. Valid if DF_EMPTY flag is not set.

        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        public UInt32 freeblocksNumber;//number of free blocks. Valid if DF_EMPTY flag is not set.
        /// <summary>
        /// Nested structs are embedded inline, so a change to their size or packing shifts every
        /// DiskInfo field after them.
        /// </summary>
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        public DiskGptInfo GptInfo;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        public DiskVdInfo VdInfo;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        public DiskDynamicLdmInfo DynamicLdmInfo;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        public DiskDynamicLvmInfo DynamicLvmInfo;
        /// <summary>
        /// SerialNumber, FirmwareRev, ModelNumber and ModelNumberEx are raw byte buffers of 20, 8,
        /// 40 and 40 bytes, not strings.
        /// </summary>
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] SerialNumber;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] FirmwareRev;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 40)]
        public byte[] ModelNumber;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 40)]
        public byte[] ModelNumberEx;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        public DiskFlags Flags;
        /// <summary>
        /// U8 matches DiskActFlags' UInt64 base type. Flags above is marshaled as U4 because
        /// DiskFlags has the default int base type.
        /// </summary>
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U8)]
        public DiskActFlags ActFlags;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        public EnumPartitionsInfo enumPartitionsInfo;

    };

    /// <summary>
    /// Sequential without Pack, so the marshaler uses default alignment here, unlike the Pack = 1
    /// disk structs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DiskCopyExParam
    {
        public bool bExclude;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        public SelectPartitionAddType addType;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U8)]
        public UInt64 partSizeBytes;
        public bool bNoresize;
        public bool bRawProcess;
        public bool bSurfaceTest;
        public string[] ExcludeList;
    }

    /// <summary>
    /// MBR is 0 and GPT is 1 by implicit numbering, so reordering the members changes their numeric
    /// values.
    /// </summary>
    public enum DiskLayoutType
    {
        MBR,
        GPT,
    }

    /// <summary>
    /// Source is 0, so a default-initialized field of this type selects Source.
    /// </summary>
    public enum DiskCopyLayoutStyle
    {
        Source = 0,
        Mbr = 1,
        Gpt = 2,
        Destination = 3,
    }

    /// <summary>
    /// ReadWrite is 0, so a default-initialized value means read-write.
    /// </summary>
    public enum ChangeReadonlyType
    {
        ReadWrite   = 0,
        ReadOnly    = 1
    }
}
