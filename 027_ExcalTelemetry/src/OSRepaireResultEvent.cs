/*
 * Reports the result of an OS repair session as an action event. Session ID, attempt, status,
 * passed and failed test strings and failure code go into a fresh collection with a
 * BuildTrackCode2 track. That collection is packed into additionalData1 with both flags true.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;

using DawsClient;

using utilities;

namespace Excal.Telemetry
{
    public class OSRepaireResultEvent : EvrivexEvent
    {
        #region repair result event

        protected NameValueCollection Params = new NameValueCollection()
        {
            { "Track",BuildTrackCode(Type.OS_REPAIR, Assembly.GetEntryAssembly().GetName())}
        };

        
        /// <summary>
        /// Status is the EvrivexEvent.Status enum, and its member name is sent. All string
        /// arguments are stored as given, with no null or format check.
        /// </summary>
        public OSRepaireResultEvent(string SessionID, string Attempt, EvrivexEvent.Status Status, string TestPassed, string TestFailed, string FailureCode)
        {
            Utils.Log.Debug(string.Format("SOS_APP.OSREPAIR_APP eventinfo:{0},{1},{2},{3},{4},{5},",
                                          SessionID, Attempt, Status.ToString(), TestPassed, TestFailed, FailureCode));
            Event_Name = LogEvent.EventName.ActionCommonName;
            Event_Category = LogEvent.EventCategory.Action;
            eventTypeName = EventType.OS_REPAIR.ToString();
            // The track's second part is the OSREPAIR_APP event name, whereas OSRepaireEvent,
            // RecoveryApp and SosBackup use AppEvent.Type members there.
            additionalData1 = BuildAdditionalData(new NameValueCollection() { 
                {"Track", BuildTrackCode2(Type.SOS_APP.ToString(),LogEvent.EventName.OSREPAIR_APP.ToString(),  Assembly.GetEntryAssembly().GetName())}, 
                {"SessionID",SessionID}, 
                {"Attempt",Attempt} ,
                {"Status",Status.ToString()},
                { "TestPassed",TestPassed},
                { "TestFailed",TestFailed},
                { "FailureCode",FailureCode}
            }, true, true);
        }
        #endregion

    }

}
