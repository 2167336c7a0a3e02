/*
 * Collects burn-page telemetry for a single USB operation and sends it as one event. Callers fill
 * the public properties and report outcomes through SetOperationResult and SetPrecheckResult,
 * which turn enum values into fixed display strings. Send calls GenerateTelemetryData to build an
 * ordered key/value list of the non-empty fields. It then appends session, closed-by-user and
 * app-mode entries from AppExitManager and logs the event only when privacy consent is set. Reset
 * runs after each send attempt that passes the data-or-page check, so the instance starts empty
 * for the next operation.
 */
using System.Collections.Generic;
using utilities;

namespace WinIso2Usb.Telemetry
{
    /// <summary>
    /// Shared state lives in this instance; null strings and a zero burn time mean "not reported"
    /// and are left out of the generated list.
    /// </summary>
    class BurnPageTelemetryManager : Singleton<BurnPageTelemetryManager>, IManager
    {
        public string USBKeySizeLabel { get; set; }

        /// <summary>
        /// Overwritten in GenerateTelemetryData with the first word of USBKeyModel whenever the
        /// model contains a space.
        /// </summary>
        public string USBKeyMake { get; set; }
        public string USBKeyModel { get; set; }
        /// <summary>
        /// Reported with two decimals and an "s" suffix, e.g. 12.3456 becomes "12.35s"; the exact
        /// value 0 is treated as unset.
        /// </summary>
        public double USBKeyBurnTime { get; set; }
        /// <summary>
        /// These three results are private and only written by SetOperationResult and
        /// SetPrecheckResult.
        /// </summary>
        private string USBKeyBurnResult { get; set; }
        private string USBKeyVerificationResult { get; set; }
        private string USBKeyPrecheckResult { get; set; }

        public string OSCode { get; set; }


        /// <summary>
        /// Report keys and the result strings sent as their values; the text is what appears in the
        /// logged event.
        /// </summary>
        private const string USB_KEY_SIZE = "USB Key Size";
        private const string USB_KEY_MAKE = "USB Key Make";
        private const string USB_KEY_MODEL = "USB Key Model";
        private const string USB_KEY_BURN_TIME = "USB Key Burn Time";
        private const string USB_KEY_BURN_RESULT = "USB Key Burn Result";
        private const string USB_KEY_BURN_RESULT_SUCCESS = "Success";
        private const string USB_KEY_BURN_RESULT_CANCELED = "Canceled";
        private const string USB_KEY_BURN_RESULT_ERROR = "Error";
        private const string USB_KEY_BURN_RESULT_ERROR_REMOVED = "USB Removed";
        private const string USB_KEY_BURN_RESULT_NOTSTARTED = "Not Started";
        private const string USB_KEY_VERIFICATION_RESULT = "USB Key Verification Result";
        private const string USB_KEY_VERIFICATION_RESULT_SUCCESS = "Success";
        private const string USB_KEY_VERIFICATION_RESULT_CANCELED = "Canceled";
        private const string USB_KEY_VERIFICATION_RESULT_ERROR = "Error";
        private const string USB_KEY_VERIFICATION_RESULT_ERROR_REMOVED = "USB Removed";
        private const string USB_KEY_VERIFICATION_RESULT_NOTSTARTED = "Not Started";
        private const string USB_KEY_PRECHECK_RESULT = "USB Key Precheck Result";
        private const string USB_KEY_PRECHECK_RESULT_NOTSTARTED = "Not Started";
        private const string USB_KEY_PRECHECK_RESULT_NOERROR = "No Error";
        private const string USB_KEY_PRECHECK_RESULT_NOSIGNATURE = "No Signature for External Tools";
        private const string USB_KEY_PRECHECK_RESULT_ACCESSDENIED = "Access Denied";
        private const string USB_KEY_PRECHECK_RESULT_NOENOUGHSPACE_USB = "No Enough Space in Removable Disk";
        private const string USB_KEY_PRECHECK_RESULT_NOENOUGHSPACE_HD = "No Enough Space in Hard Disk";
        private const string USB_KEY_PRECHECK_RESULT_NOIMAGEFOUND = "No Image File Found";
        private const string USB_KEY_PRECHECK_RESULT_UNKNOWNIMAGEFORMAT = "Unknown Image Format";

        public const string BURN_PAGE_TELEMETRY_TITLE = "Burn Page Telemetry Data";

        private const string OS_Code = "OS Code";
        /// <summary>
        /// Maps a result to its string and stores it in the burn or verification slot chosen by the
        /// operation type; any other type or result throws NotSupportedException.
        /// </summary>
        public void SetOperationResult(USBOperationType type, USBOperationResult result)
        {
            switch (result)
            {
                case USBOperationResult.SUCCESS:
                    if (type == USBOperationType.BURN)
                    {
                        USBKeyBurnResult = USB_KEY_BURN_RESULT_SUCCESS;
                    }
                    else if (type == USBOperationType.VERIFY)
                    {
                        USBKeyVerificationResult = USB_KEY_VERIFICATION_RESULT_SUCCESS;
                    }
                    else
                    {
                        throw new System.NotSupportedException("This Operation Type is not Supported.");
                    }
                    break;

                case USBOperationResult.CANCELED:
                    if (type == USBOperationType.BURN)
                    {
                        USBKeyBurnResult = USB_KEY_BURN_RESULT_CANCELED;
                    }
                    else if (type == USBOperationType.VERIFY)
                    {
                        USBKeyVerificationResult = USB_KEY_VERIFICATION_RESULT_CANCELED;
                    }
                    else
                    {
                        throw new System.NotSupportedException("This Operation Type is not Supported.");
                    }
                    break;

                case USBOperationResult.ERROR:
                    if (type == USBOperationType.BURN)
                    {
                        // A generic error does not replace an earlier "USB Removed" result, so
                        // reporting ERROR_REMOVED and then ERROR keeps the more specific removal
                        // reason.
                        if (USBKeyBurnResult != USB_KEY_BURN_RESULT_ERROR_REMOVED)
                        {
                            USBKeyBurnResult = USB_KEY_BURN_RESULT_ERROR;
                        }
                    }
                    else if (type == USBOperationType.VERIFY) {
                        USBKeyVerificationResult = USB_KEY_VERIFICATION_RESULT_ERROR;
                    }
                    else
                    {
                        throw new System.NotSupportedException("This Operation Type is not Supported.");
                    }
                    break;

                case USBOperationResult.ERROR_REMOVED:
                    if (type == USBOperationType.BURN)
                    {
                        USBKeyBurnResult = USB_KEY_BURN_RESULT_ERROR_REMOVED;
                    }
                    else if (type == USBOperationType.VERIFY)
                    {
                        USBKeyVerificationResult = USB_KEY_VERIFICATION_RESULT_ERROR_REMOVED;
                    }
                    else
                    {
                        throw new System.NotSupportedException("This Operation Type is not Supported.");
                    }
                    break;

                default:
                    throw new System.NotSupportedException("This Result Type is not Supported.");
            }
        }

        /// <summary>
        /// Stores the precheck outcome as its display string; any value without a case here throws
        /// NotSupportedException and leaves the previous result in place.
        /// </summary>
        public void SetPrecheckResult(USBPrecheckResult result)
        {
            switch (result)
            {
                case USBPrecheckResult.NOERROR:
                    USBKeyPrecheckResult = USB_KEY_PRECHECK_RESULT_NOERROR;
                    break;

                case USBPrecheckResult.NOSIGNATURE:
                    USBKeyPrecheckResult = USB_KEY_PRECHECK_RESULT_NOSIGNATURE;
                    break;

                case USBPrecheckResult.ACCESSDENIED:
                    USBKeyPrecheckResult = USB_KEY_PRECHECK_RESULT_ACCESSDENIED;
                    break;

                case USBPrecheckResult.NOENOUGHSPACE_USB:
                    USBKeyPrecheckResult = USB_KEY_PRECHECK_RESULT_NOENOUGHSPACE_USB;
                    break;

                case USBPrecheckResult.NOENOUGHSPACE_HD:
                    USBKeyPrecheckResult = USB_KEY_PRECHECK_RESULT_NOENOUGHSPACE_HD;
                    break;

                case USBPrecheckResult.NOIMAGEFOUND:
                    USBKeyPrecheckResult = USB_KEY_PRECHECK_RESULT_NOIMAGEFOUND;
                    break;

                case USBPrecheckResult.UNKNOWNIMAGEFORMAT:
                    USBKeyPrecheckResult = USB_KEY_PRECHECK_RESULT_UNKNOWNIMAGEFORMAT;
                    break;

                default:
                    throw new System.NotSupportedException("This Result Type is not Supported.");
            }
        }

        public BurnPageTelemetryManager()
        {
            // Starts with every reported field null or zero, so nothing is emitted until callers
            // set values.
            Reset();
        }

        /// <summary>
        /// customize node key-value pair list
        /// </summary>
        public List<KeyValuePair<string, string>> GenerateTelemetryData()
        {
            // Entries are added in a fixed order: size, make, model, burn time, verification, burn
            // result, precheck, OS code; each is skipped when empty.
            var infoList = new List<KeyValuePair<string, string>>();
            if (!string.IsNullOrEmpty(USBKeySizeLabel))
            {
                infoList.Add(new KeyValuePair<string, string>(USB_KEY_SIZE, USBKeySizeLabel));
            }
            if (!string.IsNullOrEmpty(USBKeyModel))
            {
                // The model string is split at its first space into make and model, e.g. "Kingston
                // DataTraveler 3.0" gives make "Kingston" and model "DataTraveler 3.0".
                var modelIndex = USBKeyModel.IndexOf(' ');
                if (modelIndex >= 0)
                {
                    USBKeyMake = USBKeyModel.Substring(0, modelIndex);
                }
                if (!string.IsNullOrEmpty(USBKeyMake))
                {
                    infoList.Add(new KeyValuePair<string, string>(USB_KEY_MAKE, USBKeyMake));
                }
                // With no space, modelIndex is -1, so Substring(0) keeps the whole model string
                // and the make is not taken from it.
                USBKeyModel = USBKeyModel.Substring(modelIndex + 1);
                if (!string.IsNullOrEmpty(USBKeyModel))
                {
                    infoList.Add(new KeyValuePair<string, string>(USB_KEY_MODEL, USBKeyModel));
                }
            }
            if (USBKeyBurnTime != 0)
            {
                infoList.Add(new KeyValuePair<string, string>(USB_KEY_BURN_TIME, string.Format("{0:f2}s", USBKeyBurnTime)));
            }
            if (!string.IsNullOrEmpty(USBKeyVerificationResult))
            {
                infoList.Add(new KeyValuePair<string, string>(USB_KEY_VERIFICATION_RESULT, USBKeyVerificationResult));
            }
            if (!string.IsNullOrEmpty(USBKeyBurnResult))
            {
                infoList.Add(new KeyValuePair<string, string>(USB_KEY_BURN_RESULT, USBKeyBurnResult));
            }
            if (!string.IsNullOrEmpty(USBKeyPrecheckResult))
            {
                infoList.Add(new KeyValuePair<string, string>(USB_KEY_PRECHECK_RESULT, USBKeyPrecheckResult));
            }
            if (!string.IsNullOrEmpty(OSCode))
            {
                infoList.Add(new KeyValuePair<string, string>(OS_Code, OSCode));
            }
            return infoList;
        }


        public void Reset()
        {
            USBKeySizeLabel = null;
            USBKeyModel = null;
            USBKeyBurnTime = 0;
            USBKeyVerificationResult = null;
            USBKeyBurnResult = null;
            USBKeyPrecheckResult = null;
            OSCode = null;
        }

        public void Send()
        {
            var dataList = GenerateTelemetryData();
            // && binds tighter than ||, so this sends when the list has entries, or when
            // AppExitManager's current page is the burn page even with an empty list.
            if (dataList != null && dataList.Count > 0 || AppExitManager.Instance.CurrentPage.Equals(BURN_PAGE_TELEMETRY_TITLE))
            {
                LogWrapper.Logger.Info($"Prepare send telemetry {BURN_PAGE_TELEMETRY_TITLE} data,count={dataList?.Count}");
                var appSessionData = WinIso2Usb.Telemetry.AppExitManager.Instance.GenAppSessionEvent();
                // Session and app-mode entries are appended only when both key and value are
                // non-empty; the closed-by-user entry is always appended.
                if (!string.IsNullOrEmpty(appSessionData.Key) && !string.IsNullOrEmpty(appSessionData.Value))
                {
                    dataList.Add(appSessionData);
                }
                dataList.Add(WinIso2Usb.Telemetry.AppExitManager.Instance.GenClosedByUserEvent(BURN_PAGE_TELEMETRY_TITLE));

                var appModeData = WinIso2Usb.Telemetry.AppExitManager.Instance.GenAppModeEvent();
                if (!string.IsNullOrEmpty(appModeData.Key) && !string.IsNullOrEmpty(appModeData.Value))
                {
                    dataList.Add(appModeData);
                }
                // The event is passed to the App's service client only with privacy consent; the
                // ?. skips the call when the service is null.
                if (App.privacyConstent)
                {
                    App.PlatinumService?.Client.LogEvent(BURN_PAGE_TELEMETRY_TITLE, dataList, CustomDeviceInfo.Instance.CustomerDeviceProfile);
                }
                // Resetting regardless of consent means data gathered without consent is dropped
                // rather than kept for a later send.
                Reset();
            }
        }
    }
}
