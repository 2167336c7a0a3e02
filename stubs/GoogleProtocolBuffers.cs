// Stand-in for the protobuf-csharp-port runtime (namespace Google.ProtocolBuffers), which no registry serves:
// only what the mailbox's generated messages (015 MailboxProtobuf) and their caller use: ByteString, the bases of
// the generated messages and builders, and UninitializedMessageException. The wire work is handed to protobuf-net.
using System;
using System.IO;
using ProtoBuf;

namespace Google.ProtocolBuffers
{
    /// <summary>Immutable bytes, the type of a "bytes" field.</summary>
    public sealed class ByteString
    {
        private readonly byte[] bytes;

        private ByteString(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public int Length => bytes.Length;

        public static ByteString CopyFrom(byte[] bytes) => new ByteString((byte[])bytes.Clone());

        public byte[] ToByteArray() => (byte[])bytes.Clone();
    }

    /// <summary>Base of a generated message: a [ProtoContract] class whose presence of required fields it reports.</summary>
    public abstract class GeneratedMessage<TMessage, TBuilder>
        where TMessage : GeneratedMessage<TMessage, TBuilder>
        where TBuilder : GeneratedBuilder<TMessage, TBuilder>, new()
    {
        /// <summary>True when every required field, in this message and the messages it holds, is set.</summary>
        public abstract bool IsInitialized { get; }

        public static TBuilder CreateBuilder() => new TBuilder();

        public byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                Serializer.Serialize(stream, (TMessage)this);
                return stream.ToArray();
            }
        }
    }

    /// <summary>Base of a generated builder: it fills one message and hands it out on Build.</summary>
    public abstract class GeneratedBuilder<TMessage, TBuilder>
        where TMessage : GeneratedMessage<TMessage, TBuilder>
        where TBuilder : GeneratedBuilder<TMessage, TBuilder>, new()
    {
        protected abstract TMessage MessageBeingBuilt { get; }

        /// <summary>Reads a message in the wire format over the fields set so far.</summary>
        public TBuilder MergeFrom(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                Serializer.Merge(stream, MessageBeingBuilt);
            }
            return (TBuilder)this;
        }

        public TMessage Build()
        {
            if (!MessageBeingBuilt.IsInitialized)
            {
                throw new UninitializedMessageException(typeof(TMessage).Name);
            }
            return MessageBeingBuilt;
        }
    }

    /// <summary>Thrown when a message is built or written with a required field missing.</summary>
    public class UninitializedMessageException : Exception
    {
        public UninitializedMessageException(string messageType)
            : base("Message missing required fields: " + messageType)
        {
        }
    }
}
