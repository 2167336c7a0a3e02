using System;

namespace Jallero.DiskMgmt
{
    /// <summary>
    /// An unallocated block of a disk: the room where a new partition is created.
    /// </summary>
    public class EmptyBlock : DiskBlock
    {
        internal EmptyBlock(PartitionInfoExtracted partInfo, Disk disk, JalleroSvcSync SvcSunc, IHdmengineApi hdmApi, IHdmEngineLogger logger)
            : base(partInfo, disk, SvcSunc, hdmApi, logger)
        {
        }

        /// <summary>
        /// Queues the creation of a partition in this block, partStartBytes from its start (0: at its start),
        /// partSizeBytes long (0: the whole block).
        /// </summary>
        public DiskMgmtOperationStatus Create(ICallbackReport callbackReport, UInt64 partStartBytes = 0, UInt64 partSizeBytes = 0)
        {
            try
            {
                if (!m_SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                if (!isValid())
                {
                    m_logger.Error("Free block became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                if ((ActFlags & PartitionActFlags.CanCreate) == 0)
                {
                    m_logger.Error("Free block do not allow partition creation");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                m_logger.Info(String.Format("Will create partition on {0}:{1}", DiskNumber, PartitionNumber));

                m_hdmApi.SetCallbacks(callbackReport);

                UInt32 status = m_hdmApi.PartitionCreate(DiskNumber, PartitionNumber, partStartBytes, partSizeBytes);
                if (0 != status)
                {
                    m_logger.Error(String.Format("Can'not queue create partition {0}", status));
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                }

                return m_SvcSync.UpdateConfiguration();
            }
            finally
            {
                m_SvcSync.ReleaseEngine();
            }
        }
    }
}
