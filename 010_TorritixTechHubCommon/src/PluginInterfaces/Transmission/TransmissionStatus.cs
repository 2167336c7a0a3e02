using System;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Common.PluginInterfaces.Transmission
{
    /// <summary>
    /// Data structure about Transmission state
    /// </summary>
    [Serializable]
    public class TransmissionStatus
    {
        /// <summary>
        /// Transmission id
        /// </summary>
        public TransmissionId Id { get; set; }

        /// <summary>
        /// Identification of the transmitter that this configuration is for.
        /// </summary>
        public Transmitter Transmitter { get; set; } = Transmitter.Astra;

        /// <summary>
        /// Current transmission state.
        /// </summary>
        public TransmissionState State { get; set; }

        /// <summary>
        /// Optional additional informational state message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Time that the state was last updated if in progress
        /// </summary>
        public DateTimeOffset? UpdatedTime { get; set; }

        /// <summary>
        /// Cannot construct default
        /// </summary>
        private TransmissionStatus()
        {
        }

        /// <summary>
        /// Create status with minimal fields populated.
        /// </summary>
        /// <param name="id">transmission id</param>
        /// <param name="transmitter">transmitter</param>
        /// <param name="state">transmission state</param>
        public TransmissionStatus(TransmissionId id, Transmitter transmitter, TransmissionState state)
            : this(id, transmitter, state, string.Empty, default)
        {
        }

        /// <summary>
        /// Create status with all fields assignable.
        /// </summary>
        /// <param name="id">transmission id</param>
        /// <param name="transmitter">transmitter</param>
        /// <param name="state">transmission state</param>
        /// <param name="message">transmission message</param>
        /// <param name="updatedTime">update time stamp</param>
        public TransmissionStatus(
            TransmissionId id,
            Transmitter transmitter,
            TransmissionState state,
            string message,
            DateTimeOffset? updatedTime = default)
        {
            // These assignments replace the property initializers. The Astra default therefore
            // holds only when the private parameterless constructor is used, and a null
            // transmitter is stored as null.
            Id = id;
            Transmitter = transmitter;
            State = state;
            // The three-argument constructor passes an empty string here, not null.
            Message = message;
            // Null means no update time is recorded; it is also the value when the argument is
            // omitted.
            UpdatedTime = updatedTime;
        }
    }
}
