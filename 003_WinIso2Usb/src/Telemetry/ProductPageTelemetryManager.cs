/*
 * Builds the device selection page's telemetry: which computer the user chose and, for another
 * computer, its service tag, product code and lob from the web response. It also reports any error
 * hit while looking the computer up. Send queues up to two events in DelaySendQueue, one for the
 * selection and one for errors. Each event is extended with AppExitManager's session,
 * closed-by-user and app mode pairs, and then Reset clears the state. Generating the selection
 * data also fills or clears CustomDeviceInfo's profile as a side effect.
 */
using EsupportServiceClientLib;
using System;
using System.Collections.Generic;
using TelemetryLib;
using utilities;

namespace WinIso2Usb.Telemetry
{
    /// <summary>
    /// Device select page telemetry sending logic
    /// </summary>
    internal class ProductPageTelemetryManager : Singleton<ProductPageTelemetryManager>, IInitializable, IManager
    {
        /// <summary>
        /// Application starting version
        /// </summary>
        public readonly string ApplicationVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// Application Download Mode
        /// </summary>
        public readonly string DownloadMode = App.MaxDownloadThreads != 1 ? "Chunking Mode" : "Single Stream";

        /// <summary>
        /// Serves as the page name compared with AppExitManager.CurrentPage and as a case label in
        /// SendCurrentTelemetryData. The events themselves are queued under TAG_DEVICE_SELECTION
        /// and TAG_ERR_HANDLING instead.
        /// </summary>
        public const string PRODUCT_TELEMETRY_TITLE = "Device Select page";

        private const string APPLICATION_LAUNCHED = "Application Launched";
        private const string Download_Mode = "Download Mode";
        private const string Application_Version = "Application Version";

        // Event work flow
        private const string TAG_DEVICE_SELECTION = "Device Selection";
        /// <summary>
        /// A separate tag, so the error data is queued, and can be removed, independently of the
        /// selection event.
        /// </summary>
        private const string TAG_ERR_HANDLING = "Device Selection-Error Handling";

        // Which computer the user wants to create the USB key for.
        // Could be This computer, Other computer or a local image file.
        private const string TAG_WHICH_COMPUTER = "WhichComputer";

        // User clicked 'Refresh' to detect the current computer.
        private const string TAG_REFRESH_BTN_CLICKED = "Refresh button clicked";

        // For the computer the user wants to create the USB key for. True if it is not made by the manufacturer.
        private const string TAG_NO_TORRITIX_PC = "Non-Torritix PC";

        // For the current computer or the computer the user wants to create the USB key for.
        private const string TAG_SERVICE_TAG = "Service Tag";

        // Info about the computer the user want to create the USB key for (or the current computer).
        private const string TAG_GE_LD = "Geold";
        // Used for errors retrieving this computer's information. Can be: error id or "no connection".
        private const string TAG_ERR_CODE = "Error Code";
        // User closed the application while on this page
        private const string TAG_CLOSE_BY_USER = "Close by user";

        /// <summary>
        /// Keys for the product code and lob taken from the web response for another computer.
        /// </summary>
        private const string TAG_PRODUCT_CODE = "productCode";
        private const string TAG_LOB = "lob";

        #region value
        /// <summary>
        /// Values reported under TAG_WHICH_COMPUTER, one for each SelectDevice branch in
        /// GenerateTelemetryData.
        /// </summary>
        private const string VALUE_THIS_COMPUTER = "ThisComputer";
        private const string VALUE_OTHER_COMPUTER = "OtherComputer";
        private const string VALUE_LOCAL_IMAGE = "LocalImage";
        private const string VALUE_NOT_SELECTED = "NotSelected";
        #endregion
        /// <summary>
        /// The enum names become the reported text through ToString; for example, YesNo.Yes becomes
        /// "Yes".
        /// </summary>
        private enum YesNo
        {
            Yes,
            No
        }

        /// <summary>
        /// Supplies the "True"/"False" text reported for the Non-Torritix PC flag.
        /// </summary>
        private enum TrueFalse
        {
            True,
            False
        }

        public SelectDevice Device { get; set; }

        public string SearchServiceTag { get; set; }

        public bool IsRefreshBtnClicked { get; set; }

        /// <summary>
        /// Reported inverted under TAG_NO_TORRITIX_PC: a false value here sends "True".
        /// </summary>
        public bool IsTorritix { get; set; }

        public string Geold { get; set; }

        public string ErrorCode { get; set; }

        /// <summary>
        /// Lookup result for another computer; when set, its non-empty serviceTag overrides
        /// SearchServiceTag in the report.
        /// </summary>
        public EsupportResponse WebResponse { get; set; }

        /// <summary>
        /// Also called from Reset, so the device choice returns to NotSelected after each Send.
        /// </summary>
        public void Initialize()
        {
            Device = SelectDevice.NotSelected;
        }

        /// <summary>
        /// Always adds the version and download mode, then exactly one TAG_WHICH_COMPUTER entry
        /// from the switch, so the returned list is never empty.
        /// </summary>
        public List<KeyValuePair<string, string>> GenerateTelemetryData()
        {
            LogWrapper.Logger.Info("ProductPageTelemetryManager.GenerateTelemetryData entry.");
            List<KeyValuePair<string, string>> listKeys = new List<KeyValuePair<string, string>>();

            if (!string.IsNullOrEmpty(ApplicationVersion))
            {
                listKeys.Add(new KeyValuePair<string, string>(Application_Version, ApplicationVersion));
            }

            if (!string.IsNullOrEmpty(DownloadMode))
            {
                listKeys.Add(new KeyValuePair<string, string>(Download_Mode, DownloadMode));
            }

            //report this computer data
            switch (Device)
            {
                case SelectDevice.ThisComputer:
                    // Choosing this computer or a local image drops any profile left over from an
                    // earlier other-computer lookup.
                    CustomDeviceInfo.Instance.Reset();
                    listKeys.Add(new KeyValuePair<string, string>(TAG_WHICH_COMPUTER, VALUE_THIS_COMPUTER));
                    listKeys.Add(new KeyValuePair<string, string>(TAG_REFRESH_BTN_CLICKED, IsRefreshBtnClicked ? YesNo.Yes.ToString() : YesNo.No.ToString()));
                    break;
                // Example: SearchServiceTag "ABC123" with a response whose serviceTag is "XYZ789"
                // reports and stores "XYZ789"; if the response's serviceTag is empty, the typed
                // "ABC123" is used instead.
                case SelectDevice.OtherComputer:
                    listKeys.Add(new KeyValuePair<string, string>(TAG_WHICH_COMPUTER, VALUE_OTHER_COMPUTER));
                    listKeys.Add(new KeyValuePair<string, string>(TAG_NO_TORRITIX_PC, !IsTorritix ? TrueFalse.True.ToString() : TrueFalse.False.ToString()));

                    var searchSt = SearchServiceTag;
                    if (WebResponse != null)
                    {
                        if (!string.IsNullOrEmpty(WebResponse.serviceTag))
                        {
                            searchSt = WebResponse.serviceTag;
                        }

                        // CustomDeviceInfo.Init keeps the previous profile if the tag, product
                        // code and lob are all empty.
                        CustomDeviceInfo.Instance.Init(searchSt, WebResponse.productCode, WebResponse.lob);

                        if (!string.IsNullOrEmpty(searchSt))
                        {
                            listKeys.Add(new KeyValuePair<string, string>(TAG_SERVICE_TAG, searchSt));
                        }

                        if (!string.IsNullOrEmpty(WebResponse.productCode))
                        {
                            listKeys.Add(new KeyValuePair<string, string>(TAG_PRODUCT_CODE, WebResponse.productCode));
                        }

                        if (!string.IsNullOrEmpty(WebResponse.lob))
                        {
                            listKeys.Add(new KeyValuePair<string, string>(TAG_LOB, WebResponse.lob));
                        }
                    }
                    else if (!string.IsNullOrEmpty(searchSt))
                    {
                        // Without a response only the service tag is known, so the profile gets
                        // empty manufacturer and model values.
                        CustomDeviceInfo.Instance.Init(searchSt, "", "");
                        listKeys.Add(new KeyValuePair<string, string>(TAG_SERVICE_TAG, searchSt));
                    }

                    break;
                case SelectDevice.UploadLocalImage:
                    CustomDeviceInfo.Instance.Reset();
                    listKeys.Add(new KeyValuePair<string, string>(TAG_WHICH_COMPUTER, VALUE_LOCAL_IMAGE));
                    break;
                // Catches NotSelected and any other SelectDevice value.
                default:
                    listKeys.Add(new KeyValuePair<string, string>(TAG_WHICH_COMPUTER, VALUE_NOT_SELECTED));
                    break;
            }


            LogWrapper.Logger.Info("ProductPageTelemetryManager.GenerateTelemetryData leave: Service Tag: " + SearchServiceTag
                + "; Select \"Device Selection: \"-" + Device + ".");

            return listKeys;
        }

        /// <summary>
        /// Returns an empty list when ErrorCode is empty, which makes Send skip the error event.
        /// Otherwise the error code is always the last entry.
        /// </summary>
        public List<KeyValuePair<string, string>> GenerateErrorTelemetryData()
        {
            LogWrapper.Logger.Info("ProductPageTelemetryManager.GenerateErrorTelemetryAsync entry.");

            List<KeyValuePair<string, string>> listKeys = new List<KeyValuePair<string, string>>();

            if (string.IsNullOrEmpty(ErrorCode))
            {
                return listKeys;
            }

            if (!string.IsNullOrEmpty(SearchServiceTag))
            {
                listKeys.Add(new KeyValuePair<string, string>(TAG_SERVICE_TAG, SearchServiceTag));
            }

            // The literal text "null" is treated the same as a missing Geold value.
            if (!string.IsNullOrEmpty(Geold) && !Geold.Equals("null"))
            {
                listKeys.Add(new KeyValuePair<string, string>(TAG_GE_LD, Geold));
            }

            listKeys.Add(new KeyValuePair<string, string>(TAG_ERR_CODE, ErrorCode));

            LogWrapper.Logger.Info("ProductPageTelemetryManager.GenerateErrorTelemetryAsync leave, Service Tag: " + SearchServiceTag
                + "; GE Location: " + Geold + "; Error Code: " + ErrorCode + ".");

            return listKeys;
        }

        /// <summary>
        /// IsTorritix is not cleared here, so it carries over to the next report unless it is set
        /// again.
        /// </summary>
        public void Reset()
        {
            Initialize();

            SearchServiceTag = string.Empty;
            IsRefreshBtnClicked = false;
            ErrorCode = string.Empty;
            Geold = string.Empty;
            WebResponse = null;
        }

        /// <summary>
        /// Because GenerateTelemetryData always returns entries, the selection event is queued on
        /// every call. The error event follows only when ErrorCode is set. CurrentPage must be
        /// non-null, because GenClosedByUserEvent calls Equals on it. Reset runs afterwards in both
        /// cases, so a second Send with no new input reports NotSelected.
        /// </summary>
        public void Send()
        {
            LogWrapper.Logger.Info("ProductPageTelemetryManager.Send entry.");
            List<KeyValuePair<string, string>> listKeys = GenerateTelemetryData();

            if ((listKeys != null && listKeys.Count > 0) || AppExitManager.Instance.CurrentPage.Equals(PRODUCT_TELEMETRY_TITLE))
            {
                var ap = AppExitManager.Instance.GenAppSessionEvent();
                if (!string.IsNullOrEmpty(ap.Key) && !string.IsNullOrEmpty(ap.Value))
                {
                    listKeys.Add(ap);
                }
                listKeys.Add(AppExitManager.Instance.GenClosedByUserEvent(PRODUCT_TELEMETRY_TITLE));
                var todel = AppExitManager.Instance.GenAppModeEvent();
                if (!string.IsNullOrEmpty(todel.Key) && !string.IsNullOrEmpty(todel.Value))
                {
                    listKeys.Add(todel);
                }
                DelaySendQueue.Instance.TryEnqueue(TAG_DEVICE_SELECTION, listKeys);
            }
            List<KeyValuePair<string, string>> listErrorKeys = GenerateErrorTelemetryData();
            if ( listErrorKeys != null && listErrorKeys.Count > 0)
            {
                var ap = AppExitManager.Instance.GenAppSessionEvent();
                if (!string.IsNullOrEmpty(ap.Key) && !string.IsNullOrEmpty(ap.Value))
                {
                    listErrorKeys.Add(ap);
                }
                listErrorKeys.Add(AppExitManager.Instance.GenClosedByUserEvent(PRODUCT_TELEMETRY_TITLE));
                var todel = AppExitManager.Instance.GenAppModeEvent();
                if (!string.IsNullOrEmpty(todel.Key) && !string.IsNullOrEmpty(todel.Value))
                {
                    listErrorKeys.Add(todel);
                }
                DelaySendQueue.Instance.TryEnqueue(TAG_ERR_HANDLING, listErrorKeys);
            }
            // Reset comes after both lists are built and queued, because both read the fields it
            // clears.
            Reset();

            LogWrapper.Logger.Info("ProductPageTelemetryManager.Send normal data count=" + listKeys?.Count + ",error data count=" + listErrorKeys?.Count + " leave.");
        }

        /// <summary>
        /// Removes both of this page's queued event kinds from DelaySendQueue by their tags.
        /// </summary>
        public void RemoveCachedData()
        {
            DelaySendQueue.Instance.RemoveDataByEventTag(TAG_DEVICE_SELECTION);
            DelaySendQueue.Instance.RemoveDataByEventTag(TAG_ERR_HANDLING);
        }
    }
}
