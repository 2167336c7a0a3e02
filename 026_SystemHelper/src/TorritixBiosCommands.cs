using System;

namespace SystemHelper
{
    /// <summary>
    /// DA commands of the BIOS calling interface: builds the command buffer, sends it through the BIOS WMI
    /// method (TorritixWmiInterop) and gives back the buffer that the BIOS returns.
    /// </summary>
    public sealed class TorritixBiosCommands
    {
        private static readonly TorritixBiosCommands _inst = new TorritixBiosCommands();

        /// <summary>Token classes of the calling interface (the NV storage class is DACmds.ClassNVStorage).</summary>
        public const ushort ClassTokenRead = 0;
        public const ushort ClassTokenWrite = 1;
        public const ushort SelectTokenStd = 0;

        private const int MinWmiBufferSize = 32 * 1024;

        private readonly TorritixWmiInterop WmiInterop;
        private readonly SMBiosTableReader smbReader;

        public static TorritixBiosCommands Instance => _inst;

        private TorritixBiosCommands()
        {
            WmiInterop = TorritixWmiInterop.Instance;
            smbReader = SMBiosTableReader.Instance;
        }

        /// <summary>
        /// Sends one command; <paramref name="data"/> goes into the data area after the header.
        /// Returns the BIOS's buffer, or null when the BIOS has no WMI command interface.
        /// </summary>
        public byte[] Invoke(ushort cmdClass, ushort cmdSelect, uint arg1 = 0, uint arg2 = 0, uint arg3 = 0, uint arg4 = 0, byte[] data = null)
        {
            var buffer = new DACmdWmiBuffer(Math.Max(WmiInterop.BDatSize, MinWmiBufferSize));
            buffer.CmdBuffer.cbClass = cmdClass;
            buffer.CmdBuffer.cbSelect = cmdSelect;
            buffer.CmdBuffer.cbArg1 = arg1;
            buffer.CmdBuffer.cbArg2 = arg2;
            buffer.CmdBuffer.cbArg3 = arg3;
            buffer.CmdBuffer.cbArg4 = arg4;
            buffer.CmdBuffer.cbRes1 = DACmdStatus.Eror;
            if (data != null)
                Array.Copy(data, buffer.Data, Math.Min(data.Length, buffer.Data.Length));

            SystemHelperFactory.Log(string.Format("TorritixBiosCommands.Invoke class:{0} select:{1}", cmdClass, cmdSelect));
            return WmiInterop.InvokeTorritixBiosCmd(buffer.ToBytes());
        }

        /// <summary>Reads the current value at the location of a DA token; null when the BIOS lacks the token.</summary>
        public byte[] ReadToken(ushort tokenId)
        {
            SMBiosDAToken? token = smbReader.GetDATokenInstance(tokenId);
            return token.HasValue ? Invoke(ClassTokenRead, SelectTokenStd, token.Value.TokenLocation) : null;
        }

        /// <summary>Writes a value at the location of a DA token (the token's own value activates it).</summary>
        public byte[] WriteToken(ushort tokenId, uint? value = null)
        {
            SMBiosDAToken? token = smbReader.GetDATokenInstance(tokenId);
            if (!token.HasValue)
                return null;
            return Invoke(ClassTokenWrite, SelectTokenStd, token.Value.TokenLocation, value ?? token.Value.TokenValue);
        }
    }
}
