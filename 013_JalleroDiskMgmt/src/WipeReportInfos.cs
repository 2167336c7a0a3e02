/*
 * Defines the layouts of a wipe report's records: disk, partition, wipe settings, per-step wipe
 * details and system info, plus an enum of wipe types. Each struct is sequential with 1-byte
 * packing, and fixed-size byte arrays are marshaled inline, so the layouts match packed native
 * records byte for byte.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Jallero.DiskMgmt
{
    /// <summary>
    /// Advanced is pinned at 0, so Mask, TrimSsd and SanitizeSsd get 1, 2 and 3 by implicit
    /// numbering; inserting a member shifts them.
    /// </summary>
    public enum WipeReportWipeType
    {
        Advanced = 0,
        Mask,
        TrimSsd,
        SanitizeSsd
    };

    /// <summary>
    /// Pack = 1 removes padding, so SizeBytes starts at byte offset 8, right after the two UInt32
    /// fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WipeReportDiskInfo
    {
        public UInt32 DiskNumber;
        public UInt32 BytesPerSector;
        public UInt64 SizeBytes;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] SerialNumber;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
        public byte[] ModelNumber;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
        public byte[] Uuid;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WipeReportPartInfo
    {
        public UInt32 PartNumber;
        /// <summary>
        /// Marshaled bool defaults to a 4-byte value, so each flag takes four bytes here.
        /// </summary>
        public bool bExtended;
        public bool bLogical;
        public UInt64 SizeBytes;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 259)]
        public byte[] Label;
    };

    [System.SerializableAttribute()]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WipeReportWipeInfo
    {
        public UInt32 GroupPasses;
        public byte SetsInGroup;       // Number of total method sequences in wipe group iteration
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Mask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] PassCount;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WipeReportWipeExInfo
    {
        public UInt32 Index;        // Index of the wipe set from method sequence
        /// <summary>
        /// Marshaled as raw addresses; reading the text needs something like
        /// Marshal.PtrToStringAnsi.
        /// </summary>
        public IntPtr pName;        // ANSI method/step name string
        public IntPtr pDescription; // ANSI additional description
        public byte VerifyPasses;
        public byte FillPasses;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WipeReportSysInfo
    {
        /// <summary>
        /// Five inline buffers: 64 + 256 + 64 + 64 + 64 = 512 bytes in total.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] CompName;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] OsDescription;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] ProductId;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] BiosVersion;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] BiosDate;
    };
}
