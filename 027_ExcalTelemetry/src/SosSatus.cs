/*
 * Reports the SOS enable flag, BIOS version, ePSA version and a reason as a status event. The
 * values go into Params after Track and are packed into additionalData1. sos_enable and Reason are
 * also added as KeyParameters.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;

using DawsClient;

using utilities;

namespace Excal.Telemetry
{
    public class SosSatus : EvrivexEvent
    {
        #region Sos status
        public enum Reason 
        {
            SOS_ENABLED_IN_BIOS = 0,
            SOS_DISABLED_IN_BIOS,
            ERROR_BIOS_API,
            ERROR_UNKNOWN
        }

        protected NameValueCollection Params = new NameValueCollection() { 
            { "Track", BuildTrackCode( Type.SOS_STATUS,Assembly.GetEntryAssembly().GetName()) }
        };

        /// <summary>
        /// sos_status and reason are independent inputs: true together with ERROR_BIOS_API is sent
        /// exactly as given. The debug line logs only the reason.
        /// </summary>
        public SosSatus(bool sos_status,Reason reason, string epsaversion) 
        {
            Utils.Log.Debug(string.Format("eventinfo: {0}", reason.ToString()));
            Event_Name = LogEvent.EventName.SosStatus;
            Event_Category = LogEvent.EventCategory.Status;
            eventTypeName = EventType.SOS_NETWORK.ToString();
            string datapack = string.Empty;

            Params.Set("sos_enable", sos_status.ToString());
            Params.Set("BIOSVER", SystemInfo.GetBiosVersion());
            Params.Set("EPSAVER",epsaversion);
            Params.Set("Reason", reason.ToString());
            KeyParameters.Add(new KeyPair("sos_enable", sos_status.ToString()));
            KeyParameters.Add(new KeyPair("Reason", reason.ToString()));
            // Both flags match SosNetwork's call: false, then true.
            datapack = BuildAdditionalData(Params, false, true);
            if (!string.IsNullOrEmpty(datapack))
                additionalData1 = datapack;
        }
        #endregion
    }
}
