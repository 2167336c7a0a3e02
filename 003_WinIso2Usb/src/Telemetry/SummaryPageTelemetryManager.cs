using System.Collections.Generic;
using utilities;

namespace WinIso2Usb.Telemetry
{
    /// <summary>Summary page telemetry: the session, mode and whether the user closed the program on this page.</summary>
    internal class SummaryPageTelemetryManager : Singleton<SummaryPageTelemetryManager>, IManager
    {
        public const string SUMMARY_PAGE_TELEMETRY_TITLE = "Summary Page Telemetry Data";

        public List<KeyValuePair<string, string>> GenerateTelemetryData()
        {
            var dataList = new List<KeyValuePair<string, string>>();
            var appSessionData = AppExitManager.Instance.GenAppSessionEvent();
            if (!string.IsNullOrEmpty(appSessionData.Key) && !string.IsNullOrEmpty(appSessionData.Value))
            {
                dataList.Add(appSessionData);
            }

            dataList.Add(AppExitManager.Instance.GenClosedByUserEvent(SUMMARY_PAGE_TELEMETRY_TITLE));
            var appModeData = AppExitManager.Instance.GenAppModeEvent();
            if (!string.IsNullOrEmpty(appModeData.Key) && !string.IsNullOrEmpty(appModeData.Value))
            {
                dataList.Add(appModeData);
            }

            return dataList;
        }

        public void Reset()
        {
        }

        public void Send()
        {
            DelaySendQueue.Instance.TryEnqueue(SUMMARY_PAGE_TELEMETRY_TITLE, GenerateTelemetryData());
        }
    }
}
