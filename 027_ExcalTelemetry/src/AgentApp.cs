/*
 * Creates agent telemetry events through two constructors: one records an install or uninstall
 * action, the other a diagnostics-log status. Both set the event name, category and type name.
 * Both then pack a NameValueCollection that starts with a Track code into additionalData1 through
 * BuildAdditionalData.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;

using DawsClient;

using utilities;


namespace Excal.Telemetry
{
    public class AgentApp : EvrivexEvent
    {
        #region MAIN-OS

        /// <summary>
        /// Install is 0 and Uninstall is 1. ToString gives the member name, and that name is what
        /// goes into the payload.
        /// </summary>
        public enum Operation
        {
            Install = 0,
            Uninstall
        }

        /// <summary>
        /// SOS Agent Install/Uninstall
        /// </summary>
        /// <param name="op"></param>
        public AgentApp(Operation op)
        {
            Utils.Log.Debug(string.Format("eventinfo: {0}",op.ToString()));
            Event_Name = LogEvent.EventName.ActionCommonName;
            Event_Category = LogEvent.EventCategory.Action;
            eventTypeName = EventType.SOS_ACTION.ToString();

            // The collection is built and packed in one expression, so additionalData1 takes the
            // result even when it is empty, unlike the DiagsLog constructor below.
            additionalData1 = BuildAdditionalData(new NameValueCollection(){
                {"Track",BuildTrackCode(Type.MAINOS_APP, Assembly.GetEntryAssembly().GetName())},
                { "Operation",op.ToString()}},false,false);
        }

        /// <summary>
        /// DiagsLog
        /// </summary>
        /// <param name="dlog"></param>
        public AgentApp(DiagsLog dlog)
        {
            Utils.Log.Debug(string.Format("eventinfo: {0}", dlog));
            Event_Name = LogEvent.EventName.Diagslog;
            Event_Category = LogEvent.EventCategory.Status;
            eventTypeName = EventType.SOS_APP.ToString();

            NameValueCollection ext2data = new NameValueCollection() { 
                {"Track", BuildTrackCode(Type.MAINOS_APP, Assembly.GetEntryAssembly().GetName())}, 
            };

            string datapack = string.Empty;
            // Adding a whole collection appends all of its entries after Track, so Track stays
            // first.
            ext2data.Add(BuildDiagsLogData(dlog));
            KeyParameters.Add(new KeyPair("Diagslog", dlog.ToString()));
            datapack = BuildAdditionalData(ext2data,false,false);
            if (!string.IsNullOrEmpty(datapack))
                additionalData1 = datapack;
        }
        #endregion

    }
}
