/*
 * Sends a notification action event that names a Content value under EventSendinfo. The first flag
 * passed to BuildAdditionalData depends on the content: it is true only for
 * MAIN_OS_TELEMETRY_OVERFLOW.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;

using DawsClient;

using utilities;

namespace Excal.Telemetry
{
    public class EventNotfication : EvrivexEvent
    {
        #region EventNotfication
        public enum Content
        {
            MAIN_OS_TELEMETRY_OVERFLOW = 0,
            UNKNOWN = 1
        }

        protected NameValueCollection Params = new NameValueCollection() {
            {"Track", BuildTrackCode(Type.AGENT_SERVICE, Assembly.GetEntryAssembly().GetName())},
        };

        public EventNotfication(Content ct)
        {
            Utils.Log.Debug(string.Format("eventinfo: {0}",ct.ToString()));
            Event_Name = LogEvent.EventName.ActionCommonName;
            Event_Category = LogEvent.EventCategory.Action;
            eventTypeName = EventType.SOS_NETWORK.ToString();
            string datapack = string.Empty;

            Params.Set("EventSendinfo", ct.ToString());

            // Example: Content.UNKNOWN leaves this false, so the call becomes
            // BuildAdditionalData(Params, false, true). The overflow case passes true, true.
            bool needSaveToLocal = false;
            if (ct == Content.MAIN_OS_TELEMETRY_OVERFLOW)
            { 
                //sos_telemetry overflow
                needSaveToLocal = true;
            }

            datapack = BuildAdditionalData(Params, needSaveToLocal, true);

            if (!string.IsNullOrEmpty(datapack))
                additionalData1 = datapack;
        }
        #endregion
    }
}
