using System.Collections.Generic;
using System.Xml;
using utilities;

namespace Excal.Telemetry
{
    /// <summary>
    /// An event of the DAWS telemetry: its name and category (EventManager drops a status event whose key parameters
    /// equal the last ones of its name), how it is sent and how it is kept in the event file.
    /// </summary>
    public abstract class LogEvent
    {
        public enum EventName
        {
            Invalid,
            ActionCommonName,
            AccountInfo,
            AgentFunction,
            DDRE_RESTORE,
            Diagslog,
            HeartbeatInfo,
            ManifestFailUpdate,
            Network,
            OSREPAIR_APP,
            SosStatus,
            VOC_APP
        }

        public enum EventCategory
        {
            Invalid,
            Action,
            Status
        }

        /// <summary>How a send ended: received, or not (kept for a later send), or refused for good.</summary>
        public enum Result
        {
            RESPONSE_RECEIVED = 0,
            RESPONSE_NOT_RECEIVED,
            REQ_OR_ENV_ISSUE,
            EXCEPTION_ON_BACKEND
        }

        public EventName Event_Name { get; set; }

        public EventCategory Event_Category { get; set; }

        /// <summary>The values that tell one status from the next.</summary>
        public List<KeyPair> KeyParameters { get; } = new List<KeyPair>();

        public abstract Result Send();

        /// <summary>Appends the event as an element to the document's root.</summary>
        public abstract void BuildXmlFromEvent(ref XmlDocument doc);
    }
}
