/*
 * A concrete `BaseEvent` built from a name and a software event type, with `EventType` always set
 * to Status; dummy data generation does nothing.
 */
using TelemetryWrapper.CoreData;

namespace TelemetryWrapper.Spooler
{
    public class GenericBaseEvent : BaseEvent
    {
        private const EventTypeEnum _eventType = EventTypeEnum.Status;

        public GenericBaseEvent(string eventName, BaseEvent.SoftwareEventTypeEnum _softwareEventType)
        {
            EventName = eventName;
            EventType = EventTypeEnum.Status;
            SoftwareEventType = _softwareEventType;
        }

        public override void GenerateDummyData()
        {
            
        }
    }
}
