/*
 * Adapts the native engine's progress callbacks to managed ICallbackReport objects and keeps a
 * snapshot of the latest progress values. The constructor wraps each private handler in a delegate
 * stored in the public nativeCallbacks struct. Each handler asks the shared CallbacksManager for
 * the current callback and forwards the call tagged with the task id. StartOperationCallback uses
 * SwitchCallback instead, so each new operation advances the callback queue. The start, percent
 * and statistics handlers also write into cacheProgress under cacheLock, which GetCachedProgress
 * reads as a copy and ResetCache clears.
 */
using System;
using System.Runtime.InteropServices;
using SrvCtrl;

namespace Jallero.DiskMgmt
{
    /// <summary>
    /// Holds the last progress values reported by the engine. A default instance, with a null name,
    /// false and zeros, is what ResetCache installs.
    /// </summary>
    public struct CachedProgress
    {
        public String operationName;
        public bool inOperation;
        public int operationPercent;
        public int totalPercent;
        public ulong operationElapsedTime; // secods
        public ulong operationRemainingTime; // seconds
        public ulong totalElapsedTime; // secods
        public ulong totalRemainingTime; // seconds
    };

    public class ProgressHdmengine
    {
        /// <summary>
        /// Holding the delegates in this field keeps them reachable for as long as this object
        /// lives, so the garbage collector does not reclaim them while the object is in use.
        /// </summary>
        public NativeCallbacs nativeCallbacks;
        private CallbacksManager m_callbacks;
        private Guid m_taskId;
        private readonly object cacheLock = new object();
        private CachedProgress cacheProgress;

        private readonly IHdmEngineLogger m_logger;
        private void SendMessageCallback(bool bRewrite, IntPtr message)
        {
            ICallbackReport cb = m_callbacks.GetCallback();
            if (cb != null)
            {
                cb.SendMessageCallback(m_taskId, bRewrite, Hdmnative.StringFromUtf8Ptr(message));
            }
        }
        /// <summary>
        /// Marks the cache as inside an operation before switching callbacks. The name pointer is
        /// decoded twice, once for the cache and once for the callback. In this class inOperation
        /// is set only here and cleared only by ResetCache.
        /// </summary>
        private void StartOperationCallback(Int32 index, IntPtr pOperationName)
        {
            lock (cacheLock)
            {
                cacheProgress.inOperation = true;
                cacheProgress.operationName = Hdmnative.StringFromUtf8Ptr(pOperationName);
            }

            ICallbackReport cb = m_callbacks.SwitchCallback();
            if (cb != null)
            {
                cb.StartOperationCallback(m_taskId, index, Hdmnative.StringFromUtf8Ptr(pOperationName));
            }
        }
        /// <summary>
        /// When bOperation is true the value goes to the current-operation slot, and when false to
        /// the whole-task slot. The byte percent widens into the int fields, so values stay in
        /// 0..255.
        /// </summary>
        private void SetPercentCallback(bool bOperation, byte percent)
        {
            lock (cacheLock)
            {
                if (bOperation)
                {
                    cacheProgress.operationPercent = percent;
                }
                else
                {
                    cacheProgress.totalPercent = percent;
                }
            }

            ICallbackReport cb = m_callbacks.GetCallback();
            if (cb != null)
            {
                cb.SetPercentCallback(m_taskId, bOperation, percent);
            }
        }
        /// <summary>
        /// Uses the same bOperation split as SetPercentCallback. Elapsed and remaining seconds are
        /// stored as a pair, so each snapshot holds both values from one report.
        /// </summary>
        private void SetStatisticsCallback(bool bOperation, UInt64 elapsedSeconds, UInt64 remainingSeconds)
        {
            lock (cacheLock)
            {
                if (bOperation)
                {
                    cacheProgress.operationElapsedTime = elapsedSeconds;
                    cacheProgress.operationRemainingTime = remainingSeconds;
                }
                else
                {
                    cacheProgress.totalElapsedTime = elapsedSeconds;
                    cacheProgress.totalRemainingTime = remainingSeconds;
                }
            }

            ICallbackReport cb = m_callbacks.GetCallback();
            if (cb != null)
            {
                cb.SetStatisticsCallback(m_taskId, bOperation, elapsedSeconds, remainingSeconds);
            }
        }
        /// <summary>
        /// When no callback is available it returns 0 and leaves waitOperation unchanged.
        /// </summary>
        private UInt32 CheckBreakOperationCallback(ref bool waitOperation)
        {
            ICallbackReport cb = m_callbacks.GetCallback();
            if (cb != null)
            {
                return cb.CheckBreakOperationCallback(m_taskId, ref waitOperation);
            }
            return 0;
        }

        /// <summary>
        /// Returns the callback's answer, or 0 when none is set. Either path is logged only when a
        /// logger was supplied.
        /// </summary>
        private UInt32 AllowActionCallback(ProgressAllowActionType operation)
        {
            ICallbackReport cb = m_callbacks.GetCallback();
            if (cb != null)
            {
                UInt32 ret = cb.AllowActionCallback(m_taskId, operation);
                if(m_logger != null)
                    m_logger.Info(String.Format("AllowActionCallback {0} receive from progress: {1}", operation, ret), new object[] { });

                return ret;
            }
            else
            {
                if (m_logger != null)
                    m_logger.Info(String.Format("AllowActionCallback {0} no progress, receive default: 0", operation), new object[] { });
                return 0;
            }
        }

        private void ShowReport_FixFsReportCallback(ref FixFsReport pFixFsReport)
        {
            ICallbackReport cb = m_callbacks.GetCallback();
            if (cb != null)
            {
                cb.ShowReportFixFsReportCallback(m_taskId, ref pFixFsReport);
            }
        }
        /// <summary>
        /// The native report is converted to WipeReportExtracted before the callback lookup, so the
        /// conversion runs even when no callback is set.
        /// </summary>
        private void ShowReport_WipeReportCallback(ref WipeReport pWipeReport)
        {
            WipeReportExtracted wre = WipeReportExtracted.GetExtracted(pWipeReport);

            ICallbackReport cb = m_callbacks.GetCallback();
            if (cb != null)
            {
                cb.ShowReportWipeReportCallback(m_taskId, ref wre);
            }
        }

        public ProgressHdmengine(CallbacksManager callbacks, Guid taskId, IHdmEngineLogger logger)
        {
            m_taskId = taskId;
            m_callbacks = callbacks;
            m_logger = logger;
            //callbacks
            this.nativeCallbacks.sendMessage = new ProgressSendMessageCallback(this.SendMessageCallback);
            this.nativeCallbacks.startOperation = new ProgressStartOperationCallback(this.StartOperationCallback);
            this.nativeCallbacks.setPercent = new ProgressSetPercentCallback(this.SetPercentCallback);
            this.nativeCallbacks.setStatistics = new ProgressSetStatisticsCallback(this.SetStatisticsCallback);
            this.nativeCallbacks.checkBreakOperation = new ProgressCheckBreakOperationCallback(this.CheckBreakOperationCallback);
            this.nativeCallbacks.allowAction = new ProgressAllowActionCallback(this.AllowActionCallback);
            this.nativeCallbacks.fixReport = new ProgressShowReportFixFsReportCallback(this.ShowReport_FixFsReportCallback);
            this.nativeCallbacks.wipeReport = new ProgressShowReportWipeReportCallback(this.ShowReport_WipeReportCallback);
        }

        /// <summary>
        /// Returns the struct by value under the lock, so callers get a consistent copy that later
        /// callback writes do not change.
        /// </summary>
        public CachedProgress GetCachedProgress()
        {
            lock (cacheLock)
            {
                return this.cacheProgress;
            }
        }

        public void ResetCache()
        {
            lock (cacheLock)
            {
                this.cacheProgress = new CachedProgress();
            }
        }
    }
}
