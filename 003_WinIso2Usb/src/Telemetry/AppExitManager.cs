/*
 * Holds app-wide exit state: the current page, the closed-by-user flag, and the session and mode
 * strings. Every page telemetry manager reads this state when it builds its event. Page managers
 * append the pairs from GenAppSessionEvent, GenClosedByUserEvent and GenAppModeEvent to their own
 * lists. SendCurrentTelemetryData picks the manager matching CurrentPage, lets it queue its event,
 * then asks DelaySendQueue to send everything queued.
 */
using System.Collections.Generic;
using TelemetryLib;
using utilities;

namespace WinIso2Usb.Telemetry
{
    /// <summary>
    ///  app exit manager
    /// </summary>
    internal class AppExitManager : utilities.Singleton<AppExitManager>
    {
        public const string IS_CLOSED_BY_USER = "Is Closed By User";
        public const string APP_SESSION = "appsession";
        public const string APP_MODE = "AppMode";
        public bool IsClosedByUser { get; set; }

        public string CurrentPage { get; set; }

        public string AppSession { get; set; }
        public string AppMode { get; set; }

        private enum YesNo
        {
            Yes,
            No
        }

        /// <summary>
        /// Reports Yes only when the caller's page is the current page and IsClosedByUser is set,
        /// so only the page shown at exit records a close. CurrentPage must be non-null here, or
        /// the Equals call throws.
        /// </summary>
        public KeyValuePair<string, string> GenClosedByUserEvent(string pageName)
        {
            var b = false;
            if (CurrentPage.Equals(pageName) && IsClosedByUser)
            {
                b = true;
            }
            else
            {
                b = false;
            }

            var v = b ? YesNo.Yes.ToString() : YesNo.No.ToString();
            return new KeyValuePair<string, string>(IS_CLOSED_BY_USER, PlatinumClient.DummyHelper(v));
        }

        /// <summary>
        /// Returns a default pair with a null key and a null value when AppSession is empty;
        /// callers check both before adding it to their list.
        /// </summary>
        public KeyValuePair<string, string> GenAppSessionEvent()
        {
            var e = new KeyValuePair<string, string>();
            if (!string.IsNullOrEmpty(AppSession))
            {
                e = new KeyValuePair<string, string>(APP_SESSION, PlatinumClient.DummyHelper(AppSession));
            }

            return e;
        }

        public void SendCurrentTelemetryData()
        {
            // Each case string must match the value stored in CurrentPage exactly. A null or
            // unmatched page sends no page event, but the queue is still flushed below.
            switch (CurrentPage)
            {
                case ProductPageTelemetryManager.PRODUCT_TELEMETRY_TITLE:
                    ProductPageTelemetryManager.Instance.Send();
                    break;
                case DownloadManager.Download_Selection_page:
                    DownloadManager.Instance.Send();
                    break;
                case "Burn Page Telemetry Data":
                    BurnPageTelemetryManager.Instance.Send();
                    break;
                case "Summary Page Telemetry Data":
                    SummaryPageTelemetryManager.Instance.Send();
                    break;
            }

            DelaySendQueue.Instance.TrySendAll();
            LogWrapper.Logger.Info(string.Format("SendCurrentTelemetryData pagename={0}", CurrentPage));
        }

        public KeyValuePair<string, string> GenAppModeEvent()
        {
            // Same default-pair rule as GenAppSessionEvent, but the mode value is added as it
            // stands.
            var e = new KeyValuePair<string, string>();
            if (!string.IsNullOrEmpty(AppMode))
            {
                e = new KeyValuePair<string, string>(APP_MODE, AppMode);
            }

            return e;
        }
    }
}
