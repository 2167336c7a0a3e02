using System;
using System.Runtime.InteropServices;

namespace SystemHelper
{
    /// <summary>SMBIOS structure types that SystemHelper looks up by name.</summary>
    public enum SMBiosTypeID : byte
    {
        SMBiosDATableTypeID = 0xDA
    }

    /// <summary>Bits of Flags0 in the SMBIOS type 0xB1 (miscellaneous BIOS flags) structure.</summary>
    public static class MiscBiosFlags0
    {
        /// <summary>The BIOS serves the DA command interface through ACPI-WMI.</summary>
        public const ushort WMIDAAuthenticationSupported = (ushort)MiscBiosFlags.ACPIWmi;
    }

    /// <summary>
    /// The byte buffer of one DA command as it goes through the BIOS WMI method (BDat.Bytes):
    /// the command header (class, select, four arguments, four results) followed by the data area.
    /// </summary>
    internal sealed class DACmdWmiBuffer
    {
        public static readonly int CmdBufferSize = Marshal.SizeOf(typeof(DACmdBuffer));

        public DACmdBuffer CmdBuffer;
        public byte[] Data;

        public DACmdWmiBuffer(int size)
        {
            Data = new byte[Math.Max(0, size - CmdBufferSize)];
        }

        public static DACmdWmiBuffer GetObj(byte[] byteBuffer)
        {
            if (byteBuffer == null || byteBuffer.Length < CmdBufferSize)
                throw new TorritixBiosInteropException("DA command buffer is missing or too short");

            var buffer = new DACmdWmiBuffer(byteBuffer.Length);
            buffer.CmdBuffer = (DACmdBuffer)Utils.DeserializeObj(byteBuffer, typeof(DACmdBuffer));
            Array.Copy(byteBuffer, CmdBufferSize, buffer.Data, 0, buffer.Data.Length);
            return buffer;
        }

        public byte[] ToBytes()
        {
            byte[] bytes = new byte[CmdBufferSize + Data.Length];
            IntPtr ptr = Marshal.AllocHGlobal(CmdBufferSize);
            try
            {
                Marshal.StructureToPtr(CmdBuffer, ptr, false);
                Marshal.Copy(ptr, bytes, 0, CmdBufferSize);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            Array.Copy(Data, 0, bytes, CmdBufferSize, Data.Length);
            return bytes;
        }
    }
}
