/*
 * Queues a TRIM-based SSD wipe of one partition through the engine API, and keeps an ordered queue
 * of progress callbacks for queued operations. WipeTrimSsd takes the shared engine lock, checks
 * that the partition is still valid and that its action flags allow the requested mode, registers
 * the caller's callback, queues the wipe and then refreshes configuration, releasing the engine in
 * its finally block on every exit path. CallbacksManager hands out the head of its queue, advances
 * one entry each time an operation starts after an apply, and falls back to the default callback
 * when the queue is empty.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SrvCtrl;

namespace Jallero.DiskMgmt
{
    public class PartitionSsd : Partition
    {
        internal PartitionSsd(PartitionInfoExtracted partInfo, Disk disk, JalleroSvcSync SvcSunc, IHdmengineApi hdmApi, IHdmEngineLogger logger)
            : base(partInfo, disk, SvcSunc, hdmApi, logger)
        { }

        /// <summary>
        /// bWipeFree chooses which action flag must be set: CanWipeFreeTrimSsd when true,
        /// CanWipeTrimSsd otherwise. A nonzero status from PartitionWipeTrimSsd is mapped with
        /// ErrorFromStatus and UpdateConfiguration is skipped. On zero the method returns whatever
        /// UpdateConfiguration reports.
        /// </summary>
        public DiskMgmtOperationStatus WipeTrimSsd(ICallbackReport callbackReport, bool bWipeFree = false, byte verifyPercent = 0,
            Guid reportId = new Guid(), string customAlgorithmName = null )
        {
            try {
                if(!m_SvcSync.TryAqquireEngine() ){
                    m_logger.Debug("Hdmengine is busy", new object[] { });
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }
                uint status = 0;

                if (!isValid())
                {
                    m_logger.Error("Partition became invalid", new object[] { });
                    return DiskMgmtOperationStatus.SERR_INVALID_OBJECT;
                }

                if (!bWipeFree && (ActFlags & PartitionActFlags.CanWipeTrimSsd) == 0)
                {
                    m_logger.Error("Partition do not allow wipe trim ssd", new object[] { });
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }
                if (bWipeFree && (ActFlags & PartitionActFlags.CanWipeFreeTrimSsd) == 0)
                {
                    m_logger.Error("Partition do not allow wipe free trim ssd", new object[] { });
                    return DiskMgmtOperationStatus.SERR_INCOMPATIBLEOP;
                }

                m_logger.Info(String.Format("Will wipe trim SSD partition {0}:{1}", DiskNumber, PartitionNumber), new object[] { });
                // Callbacks are registered before the wipe is queued, so they are already in place
                // when the engine is asked to start.
                m_hdmApi.SetCallbacks(callbackReport);
                status = m_hdmApi.PartitionWipeTrimSsd(DiskNumber, PartitionNumber, bWipeFree, verifyPercent, reportId, customAlgorithmName);
                if (status != 0)
                {
                    m_logger.Error(String.Format("Can'not queue wipe trim SSD partition {0}", status), new object[] { });
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                }

                return m_SvcSync.UpdateConfiguration();
            }
            finally {
                m_SvcSync.ReleaseEngine();
            }
        }
    }

    /// <summary>
    /// All state is guarded by m_Lock. SwitchCallback calls GetCallback while holding it, which
    /// works because C# locks are reentrant on the same thread. Example: AddCallback(A),
    /// AddCallback(B), SetApply(). The first SwitchCallback keeps A because firstOperation is set.
    /// The second drops A and returns B. The third drops B and returns defaultCallback.
    /// </summary>
    public class CallbacksManager
    {
        ICallbackReport defaultCallback;
        List<ICallbackReport> callbacks;
        bool afterApply;
        bool firstOperation;
        private readonly object m_Lock = new object();

        public CallbacksManager(ICallbackReport defCallback)
        {
            this.defaultCallback = defCallback;
            this.callbacks = new List<ICallbackReport>();
            this.afterApply = false;
            this.firstOperation = false;
        }

        public ICallbackReport GetCallback()
        {
            lock (m_Lock)
            {
                if (callbacks.Count > 0)
                {
                    return callbacks[0];
                }
                else
                {
                    return defaultCallback;
                }
            }
        }

        /// <summary>
        /// Only the first switch after SetApply leaves the head in place. Every later switch
        /// removes one entry, and once the list is empty it keeps returning the default.
        /// </summary>
        public ICallbackReport SwitchCallback()
        {
            lock (m_Lock)
            {
                if (!firstOperation && callbacks.Count > 0)
                {
                    callbacks.RemoveAt(0);
                }

                firstOperation = false;
                return GetCallback();
            }
        }

        /// <summary>
        /// The first add after SetApply clears the previous batch, so a new apply starts with only
        /// the newly added callbacks.
        /// </summary>
        public void AddCallback(ICallbackReport callback)
        {
            lock (m_Lock)
            {
                if (afterApply)
                {
                    callbacks.Clear();
                }

                afterApply = false;
                callbacks.Add(callback);
            }
        }

        public void SetApply()
        {
            lock (m_Lock)
            {
                afterApply = true;

                firstOperation = true;
            }
        }
    }
}
