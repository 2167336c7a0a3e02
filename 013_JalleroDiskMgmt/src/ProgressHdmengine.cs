/*
 * Bridges native engine progress events to managed progress reports for one task. The constructor
 * fills the public nativeCallbacks structure with delegates to private handlers. Each handler
 * records progress in a lock-guarded CachedProgress snapshot where relevant, then forwards the
 * event, tagged with the task id, to the report chosen by the shared CallbacksManager. A new
 * operation advances the manager's queue, while every other event goes to its current report.
 * GetCachedProgress and ResetCache let callers poll or clear the snapshot separately from the
 * report objects.
 */
using System;
namespace Jallero.DiskMgmt
{
    /// <summary>
    /// Last known progress values. Because this is a struct, GetCachedProgress returns a copy taken
    /// under the lock, so readers see a consistent snapshot.
    /// </summary>
    public struct CachedProgress {
        public string operationName;
        public bool inOperation;
        public int operationPercent;
        public int totalPercent;
        public ulong operationElapsedTime;
        public ulong operationRemainingTime;
        public ulong totalElapsedTime;
        public ulong totalRemainingTime;
    }
    public class ProgressHdmengine
    {
        public NativeCallbacs nativeCallbacks;

        private CallbacksManager m_callbacks;
        private Guid m_taskId;

        private readonly object cacheLock = new object();
        private CachedProgress cacheProgress;

        private readonly IHdmEngineLogger m_logger;

        private void SendMessageCallback(bool bRewrite, IntPtr message)
        {
            ICallbackReport callback = m_callbacks.GetCallback();
            if (callback != null)
            {
                callback.SendMessageCallback(m_taskId, bRewrite, Hdmnative.StringFromUtf8Ptr(message));
            }
        }


        /// <summary>
        /// Starting an operation is the only event that calls SwitchCallback, so each native
        /// operation moves on to the next queued report. The first one after SetApply keeps the
        /// head of the queue.
        /// </summary>
        private void StartOperationCallback(int index, IntPtr pOperationName)
        {
            lock (cacheLock)
            {
                cacheProgress.inOperation = true;
                cacheProgress.operationName = Hdmnative.StringFromUtf8Ptr(pOperationName);
            }
            ICallbackReport operationCallback = m_callbacks.SwitchCallback();
            if (operationCallback != null)
            {
                operationCallback.StartOperationCallback(m_taskId, index, Hdmnative.StringFromUtf8Ptr(pOperationName));
            }
        }


        private void SetPercentCallback(bool bOperation, byte percent)
        {
            lock (cacheLock)
            {
                // bOperation selects the current operation's percentage or the overall task
                // percentage. The byte value is widened unchanged into the int field.
                if (bOperation)
                    cacheProgress.operationPercent = percent;
                else
                    cacheProgress.totalPercent = percent;
            }
            // The report is called only after cacheLock is released, so a slow report does not
            // hold up GetCachedProgress.
            ICallbackReport callback = m_callbacks.GetCallback();
            if (callback != null)
            {
                callback.SetPercentCallback(m_taskId, bOperation, percent);
            }
        }


        private void SetStatisticsCallback(bool bOperation, ulong elapsedSeconds, ulong remainingSeconds)
        {
            lock (cacheLock)
            {
                if(bOperation)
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
            ICallbackReport callback = m_callbacks.GetCallback();
            if (callback != null)
            {
                callback.SetStatisticsCallback(m_taskId, bOperation, elapsedSeconds, remainingSeconds);
            }
        }


        private uint CheckBreakOperationCallback(ref bool waitOperation)
        {
            ICallbackReport callback = m_callbacks.GetCallback();
            if (callback != null)
            {
                uint ret = callback.CheckBreakOperationCallback(m_taskId, ref waitOperation);
                return ret;
            }
            // With no report this returns 0 and leaves waitOperation untouched.
            return 0;
        }

        private uint AllowActionCallback(ProgressAllowActionType operation)
        {
            ICallbackReport callback = m_callbacks.GetCallback();
            if (callback != null)
            {
                uint ret = callback.AllowActionCallback(m_taskId, operation);
                if (m_logger != null)
                {
                    m_logger.Info(string.Format("AllowActionCallback {0} receive from progress: {1}", operation, ret));
                }
                return ret;
            }
            else
            {
                if (m_logger != null)
                {
                    m_logger.Info(string.Format("AllowActionCallback {0} no progress, receive default: 0", operation));
                }
                // Without a report the action answer defaults to 0, and that default is logged
                // like a real answer.
                return 0;
            }
        }

        private void ShowReport_FixFsReportCallback(ref FixFsReport pFixFsReport)
        {
            ICallbackReport callback = m_callbacks.GetCallback();
            if (callback != null)
            {
                // Unlike the wipe report, the fix report structure is forwarded by reference
                // without conversion.
                callback.ShowReportFixFsReportCallback(m_taskId, ref pFixFsReport);
            }
        }

        private void ShowReport_WipeReportCallback(ref WipeReport pWipeReport)
        {
            // The native wipe report is converted to its extracted managed form before forwarding,
            // even when no report is registered to receive it.
            WipeReportExtracted extracedReport = WipeReportExtracted.GetExtracted(pWipeReport);
            ICallbackReport callback = m_callbacks.GetCallback();
            if (callback != null)
            {
                callback.ShowReportWipeReportCallback(m_taskId, ref extracedReport);
            }
        }




        public ProgressHdmengine(CallbacksManager callbacks, Guid taskId, IHdmEngineLogger logger)
        {


            m_taskId = taskId;
            m_callbacks = callbacks;
            m_logger = logger;

            nativeCallbacks.sendMessage = SendMessageCallback;
            nativeCallbacks.startOperation = StartOperationCallback;
            nativeCallbacks.setPercent = SetPercentCallback;
            nativeCallbacks.setStatistics = SetStatisticsCallback;
            nativeCallbacks.checkBreakOperation = CheckBreakOperationCallback;
            nativeCallbacks.allowAction = AllowActionCallback;
            nativeCallbacks.fixReport = ShowReport_FixFsReportCallback;
            nativeCallbacks.wipeReport = ShowReport_WipeReportCallback;
        }
        public CachedProgress GetCachedProgress() {
            lock (cacheLock)
            {
                return cacheProgress;
            }
        }

        public void ResetCache() {
            lock(cacheLock) {
                // Replaces the snapshot with a zeroed value: null name, not in an operation, and
                // all percentages and times set to 0.
                cacheProgress = new CachedProgress();
            }
        }


    }
}
