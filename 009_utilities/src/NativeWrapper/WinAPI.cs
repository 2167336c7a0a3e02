using System;
using System.Runtime.InteropServices;

namespace NativeWrapper
{
    /// <summary>
    /// P/Invoke declarations of the Windows calls that the parts make directly.
    /// </summary>
    public static class WinAPI
    {
        /// <summary>Firmware table providers of GetSystemFirmwareTable.</summary>
        public enum Provider : uint
        {
            RSMB = 0x52534D42
        }

        [Flags]
        public enum MsgBoxStyle : uint
        {
            MB_OK = 0x00000000,
            MB_ICONERROR = 0x00000010
        }

        /// <summary>The header that GetSystemFirmwareTable puts before the raw SMBIOS table.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct RawSMBIOSData
        {
            public byte Used20CallingMethod;
            public byte SMBIOSMajorVersion;
            public byte SMBIOSMinorVersion;
            public byte DmiRevision;
            public uint Length;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SMBIOSHEADER
        {
            public byte Type;
            public byte Length;
            public ushort Handle;
        }

        /// <summary>SMBIOS type 11 (OEM strings): the header and the number of strings.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct OEMString
        {
            public byte Type;
            public byte Length;
            public ushort Handle;
            public byte Count;
        }

        /// <summary>The formatted part of the SMBIOS type 0xDA structure that precedes its token list.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TORRITIXCallingInterface
        {
            public byte Type;
            public byte Length;
            public ushort Handle;
            public ushort CmdIOAddress;
            public byte CmdIOCode;
            public uint SupportedCmds;
        }

        /// <summary>One token of the SMBIOS type 0xDA structure.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TokenEntry
        {
            public ushort TokenID;
            public ushort Location;
            public ushort Value;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int GetSystemFirmwareTable(Provider FirmwareTableProviderSignature, int FirmwareTableID,
            IntPtr pFirmwareTableBuffer, int BufferSize);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "GetFirmwareEnvironmentVariableW")]
        public static extern uint GetFirmwareEnvironmentVariable(string lpName, string lpGuid, byte[] pBuffer, uint nSize);

        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEM_POWER_STATUS
        {
            public byte ACLineStatus, BatteryFlag, BatteryLifePercent, SystemStatusFlag;
            public int BatteryLifeTime, BatteryFullLifeTime;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetSystemPowerStatus(out SYSTEM_POWER_STATUS status);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "SetFirmwareEnvironmentVariableW")]
        public static extern bool SetFirmwareEnvironmentVariable(string lpName, string lpGuid, byte[] pValue, uint nSize);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "MessageBoxTimeoutW")]
        public static extern int MessageBoxTimeout(IntPtr hWnd, string lpText, string lpCaption, int uType,
            short wLanguageId, int dwMilliseconds);
    }

    /// <summary>
    /// Firmware type of the running system (kernel32 GetFirmwareType, Windows 8 and later).
    /// </summary>
    public static class SystemHelperInterop
    {
        public enum FIRMWARE_TYPE
        {
            FIRMWARE_TYPE_UNKNOWN = 0,
            FIRMWARE_TYPE_BIOS = 1,
            FIRMWARE_TYPE_UEFI = 2
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetFirmwareType(out uint firmwareType);

        public static bool GetFirmwareType(out FIRMWARE_TYPE firmwareType)
        {
            firmwareType = FIRMWARE_TYPE.FIRMWARE_TYPE_UNKNOWN;
            try
            {
                uint value;
                if (!GetFirmwareType(out value))
                    return false;
                firmwareType = (FIRMWARE_TYPE)value;
                return true;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return false;
            }
        }
    }
}
