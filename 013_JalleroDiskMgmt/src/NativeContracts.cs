/*
 * Declares eight callback delegate types and NativeCallbacs, which holds one instance of each.
 * Message and operation text arrive as nint addresses, and three delegates take ref parameters, so
 * a flag or report struct is passed by reference and the callback can write to it.
 */
using System;
using nint = System.IntPtr;

#pragma warning disable CS1591
namespace Jallero.DiskMgmt
{
    public delegate void ProgressSendMessageCallback(bool bRewrite, nint pMessage);

    public delegate void ProgressStartOperationCallback(int index, nint pOperationName);

    public delegate void ProgressSetPercentCallback(bool bOperation, byte percent);

    public delegate void ProgressSetStatisticsCallback(bool bOperation, UInt64 elapsedSeconds, UInt64 remainingSeconds);

    public delegate uint ProgressCheckBreakOperationCallback(ref bool waitOperation);

    public delegate uint ProgressAllowActionCallback(ProgressAllowActionType operation);

    public delegate void ProgressShowReportFixFsReportCallback(ref FixFsReport pFixFsReport);

    public delegate void ProgressShowReportWipeReportCallback(ref WipeReport pWipeReport);

    /// <summary>
    /// If these delegates are passed to native code as function pointers, each instance must stay
    /// referenced for as long as it can be called, because the marshaled pointer does not keep the
    /// delegate alive.
    /// </summary>
    public struct NativeCallbacs
    {
        public ProgressSendMessageCallback sendMessage;
        public ProgressStartOperationCallback startOperation;
        public ProgressSetPercentCallback setPercent;
        public ProgressSetStatisticsCallback setStatistics;
        public ProgressCheckBreakOperationCallback checkBreakOperation;
        public ProgressAllowActionCallback allowAction;
        public ProgressShowReportFixFsReportCallback fixReport;
        public ProgressShowReportWipeReportCallback wipeReport;
    }
}
#pragma warning restore CS1591
