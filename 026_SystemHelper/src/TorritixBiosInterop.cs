using System;

namespace SystemHelper
{
    /// <summary>
    /// The BIOS features that the Service OS uses: its enable switch, BIOS Connect, the Excalibur capability
    /// and the mailbox pages in the BIOS's non-volatile storage.
    /// </summary>
    public sealed class TorritixBiosInterop
    {
        private static readonly TorritixBiosInterop _inst = new TorritixBiosInterop();

        private readonly TorritixBiosCommands BiosCmds;
        private readonly SMBiosTableReader smbReader;

        public static TorritixBiosInterop Instance => _inst;

        /// <summary>Size in bytes of one mailbox page.</summary>
        public int SOSPageSize { get; private set; }

        /// <summary>Number of mailbox pages that the BIOS holds for the Service OS.</summary>
        public int SOSNumPages { get; private set; }

        /// <summary>Index of the first mailbox page.</summary>
        public ushort SOSPageIdxMin => 0;

        private TorritixBiosInterop()
        {
            BiosCmds = TorritixBiosCommands.Instance;
            smbReader = SMBiosTableReader.Instance;
        }

        internal void Initializer()
        {
            Initializer(true);
        }

        /// <summary>Reads the size of the Service OS mailbox storage when the BIOS interface is served through WMI.</summary>
        internal void Initializer(bool supportWMI)
        {
            SystemHelperFactory.Log("TorritixBiosInterop.Initializer enter supportWMI:" + supportWMI);
            SOSPageSize = 0;
            SOSNumPages = 0;
            if (!supportWMI)
                return;

            byte[] result = BiosCmds.Invoke(DACmds.ClassNVStorage, DACmds.SelectProperties, (uint)TorritixNVStorageIndex.ServiceOS);
            if (result != null)
            {
                var props = new DACmdNVStorageProps(result);
                if (props.Result == DACmdStatus.Success)
                {
                    SOSPageSize = (int)props.PageSize;
                    SOSNumPages = (int)props.NumOfPages;
                }
            }
            SystemHelperFactory.Log("TorritixBiosInterop.Initializer leave pages:" + SOSNumPages + " size:" + SOSPageSize);
        }

        public bool IsSosEnabled()
        {
            return IsTokenActive(DAToken.ServiceOSEnabled);
        }

        public bool SetSosEnabled(bool enabled)
        {
            return Succeeded(BiosCmds.WriteToken(enabled ? DAToken.ServiceOSEnabled : DAToken.ServiceOSDisabled));
        }

        public bool IsBiosConnectedEnabled()
        {
            return IsTokenActive(DAToken.BiosConnectEnabled);
        }

        public bool SetBiosConnectedEnabled(bool enabled)
        {
            return Succeeded(BiosCmds.WriteToken(enabled ? DAToken.BiosConnectEnabled : DAToken.BiosConnectDisbled));
        }

        public BCActivateState GetBCActivateState()
        {
            byte[] result = BiosCmds.ReadToken(DAToken.BiosConnectActivateState);
            if (result == null)
                return BCActivateState.Deactivate;
            var props = new DACmdBCActivateStateProps(result);
            return props.Result == DACmdStatus.Success ? (BCActivateState)props.State : BCActivateState.Deactivate;
        }

        public bool SetBCActivateState(BCActivateState state)
        {
            return Succeeded(BiosCmds.WriteToken(DAToken.BiosConnectActivateState, (uint)state));
        }

        /// <summary>The BIOS can boot straight into the Service OS (SupportAssist BIOS 2.x).</summary>
        public bool IsSupportBootToSOS()
        {
            BIOSCapsForExcaliburProps? caps = GetExcaliburCaps();
            return caps.HasValue && caps.Value.MajorVer >= (SuppAssistToken.MajorVer2 >> 8);
        }

        /// <summary>The BIOS runs the Excalibur pre-boot flows (SupportAssist BIOS 1.x and later).</summary>
        public bool IsSupportExcaliburPreboot()
        {
            BIOSCapsForExcaliburProps? caps = GetExcaliburCaps();
            return caps.HasValue && caps.Value.MajorVer >= (SuppAssistToken.MajorVer1 >> 8);
        }

        public byte[] GetSOSMailboxPage(ushort pageIdx)
        {
            byte[] result = BiosCmds.Invoke(DACmds.ClassNVStorage, DACmds.SelectGetNVStorage,
                (uint)TorritixNVStorageIndex.ServiceOS, pageIdx, (uint)SOSPageSize);
            if (result == null)
                return null;
            DACmdWmiBuffer buffer = DACmdWmiBuffer.GetObj(result);
            if (buffer.CmdBuffer.cbRes1 != DACmdStatus.Success)
                return null;
            byte[] page = new byte[Math.Min(SOSPageSize, buffer.Data.Length)];
            Array.Copy(buffer.Data, page, page.Length);
            return page;
        }

        public bool SetSOSMailboxPage(ushort pageIdx, byte[] page)
        {
            if (page == null || page.Length > SOSPageSize)
                throw new TorritixBiosInteropException("SetSOSMailboxPage: the page is empty or larger than " + SOSPageSize + " bytes");
            return Succeeded(BiosCmds.Invoke(DACmds.ClassNVStorage, DACmds.SelectSetNVStorage,
                (uint)TorritixNVStorageIndex.ServiceOS, pageIdx, (uint)page.Length, 0, page));
        }

        private BIOSCapsForExcaliburProps? GetExcaliburCaps()
        {
            byte[] result = BiosCmds.ReadToken(DAToken.SupportAssist);
            if (result == null)
                return null;
            var caps = new BIOSCapsForExcaliburProps(result);
            return caps.Result == DACmdStatus.Success ? caps : (BIOSCapsForExcaliburProps?)null;
        }

        private bool IsTokenActive(ushort tokenId)
        {
            SMBiosDAToken? token = smbReader.GetDATokenInstance(tokenId);
            if (!token.HasValue)
                return false;
            byte[] result = BiosCmds.Invoke(TorritixBiosCommands.ClassTokenRead, TorritixBiosCommands.SelectTokenStd, token.Value.TokenLocation);
            if (result == null)
                return false;
            var props = new BIOSToolDACmdSosEnabledProps(result);
            return props.Result == DACmdStatus.Success && props.Value == token.Value.TokenValue;
        }

        private static bool Succeeded(byte[] result)
        {
            return result != null && DACmdWmiBuffer.GetObj(result).CmdBuffer.cbRes1 == DACmdStatus.Success;
        }
    }
}
