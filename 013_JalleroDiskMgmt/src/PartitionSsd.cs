/*
 * Adds the SSD TRIM wipe to a partition. The method takes the engine, re-checks the partition and
 * its allowed actions, hands the caller's progress report to the engine API and asks the engine to
 * wipe. On success it returns the result of refreshing the configuration. ReleaseEngine runs in
 * the finally block on every exit path.
 */
using System;
using System.Runtime.InteropServices;

namespace Jallero.DiskMgmt
{
    public class PartitionSsd : Partition
    {
        internal PartitionSsd(PartitionInfoExtracted partInfo, Disk disk, JalleroSvcSync SvcSunc, IHdmengineApi hdmApi, IHdmEngineLogger logger) : base(partInfo, disk, SvcSunc, hdmApi, logger)
        {
        }
        public DiskMgmtOperationStatus WipeTrimSsd(ICallbackReport callbackReport, bool bWipeFree = false, byte verifyPercent = 0, Guid reportId = default(Guid), string customAlgorithmName = null)
        {
            try
            {
                if (!m_SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }
                UInt32 dwErr = 0;

                if (!isValid())
                {
                    m_logger.Error("Partition became invalid");
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }
                
                // The required capability depends on bWipeFree: false needs CanWipeTrimSsd and
                // true needs CanWipeFreeTrimSsd. A missing bit returns SERR_INCOMPATIBLEOP before
                // anything reaches the engine.
                if ((!bWipeFree) && ((ActFlags & PartitionActFlags.CanWipeTrimSsd) == 0))
                {
                    m_logger.Error("Partition do not allow wipe trim ssd");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }
                if (bWipeFree && ((ActFlags & PartitionActFlags.CanWipeFreeTrimSsd) == 0))
                {
                    m_logger.Error("Partition do not allow wipe free trim ssd");
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }


                m_logger.Info(String.Format("Will wipe trim SSD partition {0}:{1}", DiskNumber, PartitionNumber));
                // The report is handed to the engine API before the wipe is requested.
                m_hdmApi.SetCallbacks(callbackReport);
                dwErr = m_hdmApi.PartitionWipeTrimSsd(DiskNumber, PartitionNumber, bWipeFree, verifyPercent, reportId, customAlgorithmName);
                // A nonzero engine code is translated into a DiskMgmtOperationStatus by
                // ErrorFromStatus and returned without updating the configuration.
                if (dwErr != 0)
                {
                    m_logger.Error("Can'not queue wipe trim SSD partition " + dwErr);
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(dwErr);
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
