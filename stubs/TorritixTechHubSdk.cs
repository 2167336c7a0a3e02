// Working replacement for the maker's TechHub SDK types (Torritix.TechHub.Sdk) that 010, 012 and 016 use:
// the client and transmission identifiers and the SDK's exceptions. Only what those parts call.
using System;
using System.Runtime.Serialization;

namespace Torritix.TechHub.Sdk.Common.Identifiers
{
    /// <summary>Identifies a client application of the agent.</summary>
    [Serializable]
    public class ClientAppId : IEquatable<ClientAppId>
    {
        public ClientAppId(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }

        public bool Equals(ClientAppId other) => other != null && other.Id == Id;

        public override bool Equals(object obj) => Equals(obj as ClientAppId);

        public override int GetHashCode() => Id.GetHashCode();

        public override string ToString() => Id.ToString();
    }

    /// <summary>Identifies one transmission (an event, ping, heartbeat or upload) handed to the agent.</summary>
    [Serializable]
    public class TransmissionId : IEquatable<TransmissionId>
    {
        public TransmissionId(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }

        public bool Equals(TransmissionId other) => other != null && other.Id == Id;

        public override bool Equals(object obj) => Equals(obj as TransmissionId);

        public override int GetHashCode() => Id.GetHashCode();

        public override string ToString() => Id.ToString();
    }
}

namespace Torritix.TechHub.Sdk.Exceptions
{
    /// <summary>Base of the SDK's exceptions.</summary>
    [Serializable]
    public class DtpException : Exception
    {
        public DtpException(string message) : base(message) { }

        public DtpException(string message, Exception inner) : base(message, inner) { }

        protected DtpException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>The client application is registered with the agent already.</summary>
    [Serializable]
    public class ClientAlreadyRegisteredException : DtpException
    {
        public ClientAlreadyRegisteredException(string message) : base(message) { }
    }
}
