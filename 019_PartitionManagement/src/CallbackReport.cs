/*
 * Receives progress, statistics and status callbacks from the disk-management library while a disk
 * operation runs, logs each one, and forwards percent and statistics updates to subscribers.
 * Subscribers are kept in two static events, so every CallbackReport instance shares the same
 * handler lists. RegisterCallbackHandler and UnRegisterCallbackHandler change these lists under
 * one static lock. Callers such as HardDiskCloner register before starting an operation and
 * unregister when it ends. Only callbacks with bOperation false are forwarded.
 */
using Jallero.DiskMgmt;
using System;

namespace PartitionManagement
{
    public class CallbackReport : Jallero.DiskMgmt.ICallbackReport
    {
        /// <summary>
        /// Holds the name from the most recent StartOperationCallback, and is shared by all
        /// instances.
        /// </summary>
        private static string _operation = string.Empty;
        /// <summary>
        /// Holds the last forwarded percent, shared across instances.
        /// </summary>
        private static int _progress = 0;
        private static readonly object _mutex = new object();
        private JalleroLogger _logger;

        public delegate void PartitioningEventHandler(Guid taskId, string operation, int progress);

        public delegate void ProgressEventHandler(string process, double progress);

        public delegate void StatisticsEventHandler(Guid taskId, ulong elapsedSeconds, ulong remainingSeconds);

        private static event PartitioningEventHandler _partitioningEvent;

        private static event StatisticsEventHandler _statisticsEvent;

        public void RegisterCallbackHandler(PartitioningEventHandler handler, StatisticsEventHandler statisticsHandler)
        {
            // The lock serializes adds and removes. Because the event fields are static, all
            // instances contend on this same lock.
            lock (_mutex)
            {
                // A delegate already in the invocation list is not added again, so registering the
                // same handler twice still raises it only once per update.
                if (handler != null && !HandlerAlreadyAdded(_partitioningEvent, handler))
                {
                    _partitioningEvent += handler;
                }

                if (statisticsHandler != null && !HandlerAlreadyAdded(_statisticsEvent, statisticsHandler))
                {
                    _statisticsEvent += statisticsHandler;
                }
            }
        }

        public void UnRegisterCallbackHandler(PartitioningEventHandler handler, StatisticsEventHandler statisticsHandler)
        {
            lock (_mutex)
            {
                // Removing a handler that was never added leaves the event unchanged.
                if (handler != null && _partitioningEvent != null)
                {
                    _partitioningEvent -= handler;
                }

                if (statisticsHandler != null && _statisticsEvent != null)
                {
                    _statisticsEvent -= statisticsHandler;
                }
            }
        }

        public CallbackReport(JalleroLogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Returns 0 only for RebootRequiredAndDisabled and 1 for every other action type.
        /// </summary>
        public uint AllowActionCallback(Guid taskId, ProgressAllowActionType operation)
        {
            _logger.Info($"AllowActionCallback: {taskId}, operation: {operation}");
            if (operation == ProgressAllowActionType.RebootRequiredAndDisabled)
                return 0;
            return 1;
        }

        public void ApplyFinished(Guid taskId, uint status)
        {
            _logger.Info("ApplyFinished: " + taskId + ", status: " + status);
        }

        public uint CheckBreakOperationCallback(Guid taskId, ref bool waitOperation)
        {
            // Always returns 0 and leaves waitOperation as it was passed.
            return 0;
        }

        public void SendMessageCallback(Guid taskId, bool bRewrite, string message)
        {
            _logger.Info("SendMessageCallback: " + taskId + ", bRewrite: " + bRewrite + ", message: " + message);
        }

        public void SetPercentCallback(Guid taskId, bool bOperation, int percent)
        {
            _logger.Debug("SetPercentCallback: " + taskId + ", bOperation: " + bOperation + ", percent: " + percent);
            // Only updates with bOperation false are forwarded, under a fixed operation label; the
            // others are just logged. The ?. reads the event once, so a handler removed at the
            // same moment does not cause a call on null.
            if (bOperation == false)
            {
                _progress = percent;
                _partitioningEvent?.Invoke(taskId, "OSRecoveryPreSetupPartitioning", _progress);
            }
        }

        public void SetStatisticsCallback(Guid taskId, bool bOperation, ulong elapsedSeconds, ulong remainingSeconds)
        {
            _logger.Info("SetStatisticsCallback: " + taskId + ", bOperation: " + bOperation + ", elapsedSeconds: "
                                     + elapsedSeconds + ", remainingSeconds: " + remainingSeconds);
            if (bOperation == false)
            {
                _statisticsEvent?.Invoke(taskId, elapsedSeconds, remainingSeconds);
            }
        }

        public void ShowReportFixFsReportCallback(Guid taskId, ref FixFsReport fixFsReport)
        {
            _logger.Info("ShowReportFixFsReportCallback: " + taskId + ", fixFsReport: " + fixFsReport);
        }

        public void ShowReportWipeReportCallback(Guid taskId, ref WipeReportExtracted wipeReport)
        {
            _logger.Info("ShowReportWipeReportCallback: " + taskId + ", wipeReport: " + wipeReport);
        }

        public void StartOperationCallback(Guid taskId, int index, string operationName)
        {
            _logger.Info("StartOperationCallback: " + taskId + ", index: " + index + ", operationName: " + operationName);
            _operation = operationName;
        }

        /// <summary>
        /// Compares each entry of the invocation list with handler using delegate equality, which
        /// means the same target and method. A null event or a null handler counts as not added.
        /// </summary>
        private bool HandlerAlreadyAdded(Delegate checkEvent, Delegate handler)
        {
            if (checkEvent == null || handler == null)
            {
                return false;
            }
            foreach (var del in checkEvent.GetInvocationList())
            {
                if (del == handler)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
