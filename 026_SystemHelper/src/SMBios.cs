/*
 * Declares the managed shapes of SMBIOS table records, plus flag and value enums and a command
 * buffer for that data. The header and per-type structs use sequential layout with Pack = 1, so
 * each field sits at a fixed byte offset with no padding and a struct can be marshaled straight
 * from raw record bytes. SMBiosRecord pairs a parsed header with the record's bytes. Single-byte
 * fields such as Vendor or Manufacturer follow the SMBIOS convention of indexing a string in the
 * record's trailing string set.
 */
using System;
using System.Runtime.InteropServices;
using System.Management;
using System.Security.Cryptography;

namespace SystemHelper
{
    /// <summary>
    /// Adds no members; all three constructors forward to Exception, so callers can catch it apart
    /// from other exceptions.
    /// </summary>
    public class Win32InteropException : Exception
    {
        public Win32InteropException() : base() { }
        public Win32InteropException(string message) : base(message) { }
        public Win32InteropException(string message, Exception inner) : base(message, inner) { }
    }

    public enum BCActivateState : uint
    {
        Deactivate = 0,
        LAUNCHPAD = 1,
        Full = 2
    }

    /// <summary>
    /// Pack = 1 makes this exactly 4 bytes: TypeID at offset 0, Length at 1, Handle at 2 and 3.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SMBiosRecordHdr
    {
        public byte TypeID;
        public byte Length;
        public ushort Handle;
    }

    /// <summary>
    /// Has no layout attribute and holds a managed array, so it is not blitted as one block;
    /// RecordData is a reference, not inline bytes.
    /// </summary>
    public struct SMBiosRecord
    {
        public SMBiosRecordHdr RecordHdr;
        public byte[] RecordData;
    }

    #region Type 0 - BIOS Information structure

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SMBiosTableHeader
    {
        public byte Used20CallingMethod;
        public byte SMBiosMajorVersion;
        public byte SMBiosMinorVersion;
        public byte DMIRevision;
    }

    /// <summary>
    /// Packed size is 20 bytes: 1+1+2+1+1+8+2+1+1+1+1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SMBiosBiosInfo
    {
        public byte Vendor;
        public byte BiosVersion;
        public ushort BiosSegment;
        public byte BiosReleaseDate;
        public byte BiosSize;
        public UInt64 BiosCharacteristics;
        /// <summary>
        /// ByValArray with SizeConst 2 marshals two inline bytes instead of a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=2)]
        public byte[] BIOSCharacteristicsExtensionBytes;
        public byte SystemBiosMajorRelease;
        public byte SystemBiosMinorRelease;
        public byte EmbeddedControllerFirmwareMajorRelease;
        public byte EmbeddedControllerFirmwareMinorRelease;
    }

    #endregion

    #region Type 1 - System Information structure

    /// <summary>
    /// Packed size is 23 bytes, with the 16-byte Guid at offset 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SMBiosSystemInfo
    {
        public byte Manufacturer;
        public byte ProductName;
        public byte Version;
        public byte SerialNumber;
        public Guid Uuid;
        public byte WakeUpType;
        public byte SKUNumber;
        public byte Family;
    }

    #endregion

    #region Type 2 - Baseboard (or Module) Information structure

    /// <summary>
    /// Packed size is 11 bytes; any contained object handles that follow in a record are not part
    /// of this struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SMBiosBaseboard
    {
        public byte Manufacturer;
        public byte ProductName;
        public byte Version;
        public byte SerialNumber;
        public byte AssetTag;
        public byte FeatureFlag;
        public byte LocationInChassis;
        public ushort ChassisHandle;
        public byte BoardType;
        public byte NumberOfContainedObjectHandles;
    }

#endregion

    #region Type 3 - System Enclosure Information structure

    /// <summary>
    /// Packed size is 15 bytes, with the four OemDefined bytes inline at offset 9.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SMBiosSystemEnclosure
    {
        public byte Manufacturer;
        public byte Type;
        public byte Version;
        public byte SerialNumber;
        public byte AssetTag;
        public byte BootupState;
        public byte PowerSupplyState;
        public byte ThermalState;
        public byte SecurityStatus;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst= 4)]
        public byte[] OemDefined;
        public byte Height;
        public byte NumberofPowerCords;
    }


    #endregion

    #region Type 218 - Torritix DA Table

    /// <summary>
    /// Each token is 6 bytes, three UInt16 values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SMBiosDAToken
    {
        public UInt16 TokenID;
        public UInt16 TokenLocation;
        public UInt16 TokenValue;
    }


    #endregion

    /// <summary>
    /// Each argument gets its own byte of the flag word, shifted 8 bits per argument; for example,
    /// Arg1IsPtr | Arg3IsPtr is 0x00010001.
    /// </summary>
    [Flags]
    public enum DACmdArgAttribs : uint
    {
        NoArgPtr = 0,
        ArgTypePtr = 0x1,
        Arg1IsPtr = ArgTypePtr,
        Arg2IsPtr = ArgTypePtr << 8,
        Arg3IsPtr = ArgTypePtr << 16,
        Arg4IsPtr = ArgTypePtr << 24,
    }

    /// <summary>
    /// Packed size is 36 bytes; cbRes1 is the only signed field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct DACmdBuffer
    {
        public UInt16 cbClass;
        public UInt16 cbSelect;
        public UInt32 cbArg1;
        public UInt32 cbArg2;
        public UInt32 cbArg3;
        public UInt32 cbArg4;
        public int cbRes1;
        public UInt32 cbRes2;
        public UInt32 cbRes3;
        public UInt32 cbRes4;
    }

    #region Type 222 Flags

    [Flags]
    public enum PwdCharacteristics : byte
    {
        /// <summary>
        /// A zero member is always reported as set by HasFlag, so KeyScanCode means the ASCII bit
        /// is clear; test with equality instead.
        /// </summary>
        KeyScanCode = 0,
        ASCII = 0x1,
        AlphaNumeric = 0x2,
        NoDeletion = 0x4
    }

    [Flags]
    public enum PwdInstallFlag : byte
    {
        /// <summary>
        /// Installed is 0, the absence of every other flag, so check it with equality rather than
        /// HasFlag.
        /// </summary>
        Installed = 0,
        NotInstalled = 0x1,
        DisabledByJumper = 0x2,
    }

    #endregion

    #region Type 233 Miscellaneous BIOS Flags
    [Flags]
    public enum MiscBiosFlags : UInt16
    {
        RemoteBiosUpdate = 0x0001,
        ACPIWmi = 0x0002,
        CableDetect = 0x0004,
        KeyboardIllumination = 0x0008,
        IlluminationMethod = 0x0010,
        ATGSystem = 0x0020,
        BSSEvents = 0x0040,
        AltLocking = 0x0080
    }

    /// <summary>
    /// Four 16-bit words, 8 bytes in all; MiscBiosFlags values fit in a single word.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SMBiosMiscBiosFlags
    {
        public UInt16 Flags0;
        public UInt16 Flags1;
        public UInt16 Flags2;
        public UInt16 Flags3;
    }

    #endregion

    /// <summary>
    /// Numbering starts at 1, so the default value 0 matches no named member.
    /// </summary>
    public enum TorritixNVStorageIndex : uint
    {
        ServiceOS = 1,
        FactoryConfig = 2,
        ePSALog = 3,
        ePSAParameters = 4,
    }


}
