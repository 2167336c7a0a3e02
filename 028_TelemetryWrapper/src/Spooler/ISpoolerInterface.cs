using System.Collections.Generic;
using TelemetryWrapper.CoreData;

namespace TelemetryWrapper.Spooler
{
    /// <summary>
    /// Spooler interface
    /// </summary>
    public interface ISpoolerInterface
    {
        /// <summary>
        /// Event path
        /// </summary>
        string EventPath { get; }
        /// <summary>
        /// This is get-only, so callers can use the queue but not replace it. Its items are
        /// EventModel, the type DeleteEvent and GetAllEvents use, while SpoolEvent takes a
        /// BaseEvent.
        /// </summary>
        EventQueue<EventModel> SpoolerEventQueue { get; }
        /// <summary>
        /// Initialize spooler
        /// </summary>
        /// <param name="configData">Configuration</param>
        /// <returns>Result</returns>
        bool Init(IDictionary<string, string> configData);

        /// <summary>
        /// Spool event
        /// </summary>
        /// <param name="baseEvent">Event data</param>
        /// <returns>Result</returns>
        bool SpoolEvent(BaseEvent baseEvent);

        /// <summary>
        /// Delete event
        /// </summary>
        /// <param name="eventData">Event data</param>
        /// <returns>Result</returns>
        bool DeleteEvent(EventModel eventData);

        /// <summary>
        /// Get all events
        /// </summary>
        /// <returns>Event list</returns>
        List<EventModel> GetAllEvents();
    }
}
