/*
 * Records an agent-service status event. The event carries the BIOS version from SystemInfo, the
 * caller's ePSA version string and a Reason name. These go into the per-instance Params collection
 * after its Track entry and are packed into additionalData1.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;

using DawsClient;

using utilities;

namespace Excal.Telemetry
{
    public class AgentServiceDisable : EvrivexEvent
    {
        #region Sos status
        public enum Reason
        {
            AGENT_SERVICE_ENABLE = 0,
            AGENT_SERVICE_DISABLE,
            ERROR_UNKNOWN
        }

        protected NameValueCollection Params = new NameValueCollection() { 
            { "Track", BuildTrackCode( Type.AGENT_SERVICE,Assembly.GetEntryAssembly().GetName()) }
        };

        public AgentServiceDisable(Reason reason, string epsaversion)
        {
            Event_Name = LogEvent.EventName.AgentFunction;
            Event_Category = LogEvent.EventCategory.Status;
            eventTypeName = EventType.SOS_NETWORK.ToString();
            string datapack = string.Empty;

            Params.Set("BIOSVER", SystemInfo.GetBiosVersion());
            // epsaversion is stored exactly as passed, with no check.
            Params.Set("EPSAVER", epsaversion); 
            Params.Set("Reason", reason.ToString());
            // This KeyPair gets a third argument, the name of AGENT_SERVICE_ENABLE, alongside the
            // actual reason name.
            KeyParameters.Add(new KeyPair("Reason", reason.ToString(), Reason.AGENT_SERVICE_ENABLE.ToString()));
            datapack = BuildAdditionalData(Params, false, false);
            if (!string.IsNullOrEmpty(datapack))
                additionalData1 = datapack;
        }
        #endregion
    }
}
