/*
 * Exception that carries the TransmissionId a lookup failed to find, so callers can read which ID
 * was missing. Each constructor stores the ID in a readonly field. The serialization constructor
 * and GetObjectData use the same "TransmissionId" key, so the ID survives a serialization round
 * trip.
 */
using System;
using System.Runtime.Serialization;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Exceptions;

namespace Torritix.TechHub.Common.Exceptions
{
    /// <summary>
    /// The requested transmission ID was not found.
    /// </summary>
    [Serializable]
    public class TransmissionIdNotFoundException : DtpException
    {
        /// <summary>
        /// Not existent transmission ID.
        /// </summary>
        public readonly TransmissionId TransmissionId;

        /// <inheritdoc/>
        public TransmissionIdNotFoundException(TransmissionId transmissionId)
            : base($"Transmission Id: \"{transmissionId}\" not found.")
        {
            TransmissionId = transmissionId;
        }

        /// <inheritdoc/>
        public TransmissionIdNotFoundException(TransmissionId transmissionId, string message)
            : base(message)
        {
            TransmissionId = transmissionId;
        }

        /// <inheritdoc/>
        public TransmissionIdNotFoundException(TransmissionId transmissionId, string message, Exception inner)
            : base(message, inner)
        {
            TransmissionId = transmissionId;
        }

        /// <inheritdoc/>
        protected TransmissionIdNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the value that GetObjectData wrote, so renaming the key on only one side would
            // make deserialization fail.
            TransmissionId = (TransmissionId)info.GetValue(@"TransmissionId", typeof(TransmissionId));
        }

        /// <inheritdoc/>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(@"TransmissionId", TransmissionId);
            base.GetObjectData(info, context);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Unlike the base ToString, this leaves out the stack trace and inner exception. It
            // always reports the stored ID, even when a custom message was passed.
            return $"Transmission Id: \"{TransmissionId}\" not found.";
        }
    }
}
