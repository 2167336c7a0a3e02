/*
 * Defines the Mixed-type event named OTP, which also sets the base SoftwareEventType to OTP. Its
 * only data property re-exposes the base AgentVersion so it can carry a status attribute.
 * GenerateDummyData leaves all values unchanged.
 */
using SOSDataContract.BusinessData;
using TelemetryWrapper.CoreData;

namespace SOSDataContract.CommonEvent
{
    public class OTPEvent : SOSBaseEvent
    {
        const EventTypeEnum EVENT_TYPE = EventTypeEnum.Mixed;
        private const string EVENT_NAME = "OTP";

        /// <summary>
        /// The new modifier hides the base AgentVersion to attach this attribute; both accessors
        /// forward to the base, so the value is stored once.
        /// </summary>
        [TelemetryEvent(Name = "AgentVersion", IsEventData = true, IsStatusEvent = true)]
        public new string AgentVersion
        {
            get { return base.AgentVersion; }
            set { base.AgentVersion = value; }
        }

        public OTPEvent() : base()
        {
            EventName = EVENT_NAME;
            EventType = EventTypeEnum.Mixed;
            SoftwareEventType = BaseEvent.SoftwareEventTypeEnum.OTP;
        }

        public override void GenerateDummyData()
        {

        }

    }
}
