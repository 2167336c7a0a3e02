namespace Jallero.DiskMgmt
{
    /// <summary>
    /// A virtual disk (DiskFlags.VirtualDrive), such as an attached VHD.
    /// </summary>
    public class DiskVirtual : Disk
    {
        internal DiskVirtual(DiskInfoExtracted diskInfo, JalleroSvcSync SvcSync, IHdmengineApi hdmApi, IHdmEngineLogger logger)
            : base(diskInfo, SvcSync, hdmApi, logger)
        {
        }
    }
}
