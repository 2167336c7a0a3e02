/*
 * Receives per-task events, each keyed by a Guid task id. Text, progress, timing and final reports
 * flow in, while the uint returns and the ref waitOperation flag carry the receiver's answers back
 * to the caller.
 */
using System;

namespace Jallero.DiskMgmt
{
    public interface ICallbackReport
    {
        void SendMessageCallback(Guid taskId, bool bRewrite, string message);

        void StartOperationCallback(Guid taskId, int index, string operationName);

        void SetPercentCallback(Guid taskId, bool bOperation, int percent);

        void SetStatisticsCallback(Guid taskId, bool bOperation, ulong elapsedSeconds, ulong remainingSeconds);

        uint CheckBreakOperationCallback(Guid taskId, ref bool waitOperation);

        uint AllowActionCallback(Guid taskId, ProgressAllowActionType operation);

        /// <summary>
        /// Reports arrive by ref, so the struct is not copied for the call.
        /// </summary>
        void ShowReportFixFsReportCallback(Guid taskId, ref FixFsReport fixFsReport);
        void ShowReportWipeReportCallback(Guid taskId, ref WipeReportExtracted wipeReport);
    };
}
