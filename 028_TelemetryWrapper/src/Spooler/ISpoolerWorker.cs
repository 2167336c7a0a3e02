using System.Collections.Generic;

namespace TelemetryWrapper.Spooler
{
    /// <summary>
    /// Spooler worker interface
    /// </summary>
    public interface ISpoolerWorker
    {
        /// <summary>
        /// This is get-only, like the EventPath members of ISpoolerInterface and ITelemetryBackend,
        /// so a worker reports the path it uses.
        /// </summary>
        string EventPath { get; }

        /// <summary>
        /// Initialize spooler worker
        /// </summary>
        /// <param name="configData">Configuration</param>
        /// <returns>Result</returns>
        bool Init(IDictionary<string, string> configData);

        /// <summary>
        /// Start worker
        /// </summary>
        /// <returns>Result</returns>
        bool StartWorker();

        /// <summary>
        /// Stop worker
        /// </summary>
        /// <returns>Result</returns>
        bool StopWorker();
    }
}
