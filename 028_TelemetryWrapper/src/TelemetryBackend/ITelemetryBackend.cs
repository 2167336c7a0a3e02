using System;
using System.Collections.Generic;
using System.Net;
using TelemetryWrapper.CoreData;

namespace TelemetryWrapper.TelemetryBackend
{
    /// <summary>
    /// Telemetry backend interface
    /// </summary>
    public interface ITelemetryBackend : IDisposable
    {
        /// <summary>
        /// Initialize interface
        /// </summary>
        /// <returns>Result</returns>
        bool Init(IDictionary<string, string> configData);

        /// <summary>
        /// Add event to telemetry
        /// </summary>
        /// <param name="baseEvent">Event data</param>
        /// <returns>Result</returns>
        bool AddEvent(BaseEvent baseEvent);

        /// <summary>
        /// Send event
        /// </summary>
        /// <param name="eventData">Event data</param>
        /// <returns>Result</returns>
        bool SendEvent(BaseEvent eventData);

        /// <summary>
        /// Move event path
        /// </summary>
        /// <param name="path">Path</param>
        /// <returns>Result</returns>
        bool MoveEventPath(string path);

        /// <summary>
        /// This has a public setter, so any holder of the interface can change the flag.
        /// </summary>
        bool IsPostRunning { get; set; }

        int GetSendTimes();

        /// <summary>
        /// Takes any System.Net IWebProxy the caller supplies.
        /// </summary>
        void SetProxy(IWebProxy webProxy);

        /// <summary>
        /// This is get-only. The path changes only through MoveEventPath, which returns a result.
        /// </summary>
        string EventPath { get; }

    }
}
