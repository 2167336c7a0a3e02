/*
 * Reports an OS repair action with its status, locale and country. These are packed directly into
 * additionalData1, using a two-part track code from BuildTrackCode2.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;

using DawsClient;

using utilities;

namespace Excal.Telemetry
{
    public class OSRepaireEvent : EvrivexEvent
    {
        #region app

        private static readonly string repairHistoryFilePath = Path.Combine(DorviNor.TelemetryPathInfo.LocalTelemetryFolderInMainOS, "OS_repair_history.xml");

        /// <summary>
        /// Passed is 0 and Failed is 1. The member name is what is logged and sent.
        /// </summary>
        public enum Status
        {
            Passed = 0,
            Failed
        }

        public enum RepairResult
        {
            COMPLETE = 0,
            UNCOMPLETE
        }

        public OSRepaireEvent(Status status, RepairResult result, string locale, string country)
        {
            // The log line records the status, locale and country.
            Utils.Log.Debug(string.Format("eventinfo: {0},{1},{2}", status.ToString(), locale, country));
            Event_Name = LogEvent.EventName.ActionCommonName;
            Event_Category = LogEvent.EventCategory.Action;
            eventTypeName = EventType.OS_REPAIR.ToString();
            // The track joins the SOS_APP type name, OSREPAIR_COMPLETE and the entry assembly
            // name. additionalData1 takes the packed result even when it is empty.
            additionalData1 = BuildAdditionalData(new NameValueCollection() { 
                {"Track", BuildTrackCode2(Type.SOS_APP.ToString(),   AppEvent.Type.OSREPAIR_COMPLETE.ToString(), Assembly.GetEntryAssembly().GetName())}, 
                {"Status",status.ToString()} ,
                { "Locale",locale},
                { "Country",country}
            }, false, false);
        }

        #endregion

    }
}
