/*
 * Declares an attribute carrying an event name and two boolean flags.
 */
using System;

namespace TelemetryWrapper.CoreData
{
    /// <summary>
    /// Telemetry event attribute
    /// </summary>
    public class TelemetryEventAttribute : Attribute
    {
        public string Name = string.Empty;

        public bool IsStatusEvent = false;
        /// <summary>
        /// Defaults to true, unlike IsStatusEvent.
        /// </summary>
        public bool IsEventData = true;
    }
}
