/*
 * Records an exit action event with the goWRE flag, the admin count, the tried-login count and the
 * current page. All four are packed with a SOS_EXIT track into additionalData1 in one call.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;

using DawsClient;

using utilities;

namespace Excal.Telemetry
{
    public class SosExit : EvrivexEvent
    {
        #region Exit

        /// <summary>
        /// SosExit
        /// </summary>
        /// <param name="goWRE"></param>
        /// <param name="admCnt"></param>
        public SosExit(bool goWRE,int admCnt,int triedLoginCnt,string curPg)
        {
            Event_Name = LogEvent.EventName.ActionCommonName;
            Event_Category = LogEvent.EventCategory.Action;
            eventTypeName = EventType.SOS_EXIT.ToString();
            // ToString on a string returns the string itself. A null curPg throws
            // NullReferenceException here, before additionalData1 is assigned.
            additionalData1 = BuildAdditionalData(new NameValueCollection() { 
                {"Track", BuildTrackCode(Type.SOS_EXIT, Assembly.GetEntryAssembly().GetName())}, 
                {"GoWRE",goWRE.ToString()}, 
                {"AdminCnt",admCnt.ToString()} ,
                {"TriedLoginCnt", triedLoginCnt.ToString()},
                { "CurrentPage",curPg.ToString()}
            }, true, true);
        }
        #endregion
    }
}
