/*
 * Sends a recovery action event holding whether a backup was needed, a status and an optional
 * restore reason. These are packed with a RECOVERY_APP track into additionalData1.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;

using DawsClient;

using utilities;

namespace Excal.Telemetry
{
    public class RecoveryApp:EvrivexEvent
    {
        #region RecoveryApp
        public enum Status
        {
            Pass = 0,
            Fail,
            Canceled,
            RetryDownload
        }

        /// <summary>
        /// restoreReason defaults to an empty string, so omitting it still writes a Restore_Reason
        /// entry, just with no text.
        /// </summary>
        public RecoveryApp(bool needBak, Status status, string restoreReason="")
        {
            Event_Name = LogEvent.EventName.ActionCommonName;
            Event_Category = LogEvent.EventCategory.Action;
            eventTypeName = EventType.SOS_ACTION.ToString();
            additionalData1 = BuildAdditionalData(new NameValueCollection() { 
                {"Track", BuildTrackCode2(Type.SOS_APP.ToString(), AppEvent.Type.RECOVERY_APP.ToString(), Assembly.GetEntryAssembly().GetName())}, 
                {"NeedBak",needBak.ToString()}, 
                {"Status",status.ToString()} ,
                {"Restore_Reason",restoreReason}
            }, true, true);
        }
        #endregion
    }
}
