namespace Jallero.DiskMgmt
{
    /// <summary>
    /// A solid-state disk (DiskFlags.Ssd).
    /// </summary>
    public class DiskSsd : Disk
    {
        internal DiskSsd(DiskInfoExtracted diskInfo, JalleroSvcSync SvcSync, IHdmengineApi hdmApi, IHdmEngineLogger logger)
            : base(diskInfo, SvcSync, hdmApi, logger)
        {
        }
    }
}
