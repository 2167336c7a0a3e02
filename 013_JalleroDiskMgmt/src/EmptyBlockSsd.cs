namespace Jallero.DiskMgmt
{
    /// <summary>
    /// An unallocated block of an SSD (its free space can be trimmed).
    /// </summary>
    public class EmptyBlockSsd : EmptyBlock
    {
        internal EmptyBlockSsd(PartitionInfoExtracted partInfo, Disk disk, JalleroSvcSync SvcSunc, IHdmengineApi hdmApi, IHdmEngineLogger logger)
            : base(partInfo, disk, SvcSunc, hdmApi, logger)
        {
        }
    }
}
