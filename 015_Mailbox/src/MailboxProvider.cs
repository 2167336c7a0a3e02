namespace Mailbox
{
    /// <summary>
    /// A simple Mailbox provider for creating <see cref="Mailbox"/> instances.
    /// </summary>
    internal class MailboxProvider
    {
        /// <summary>
        /// Create a mailbox storage based on the specified StorageDestination.
        /// </summary>
        /// <param name="destination">The StorageDestination which specifies a storage.</param>
        public static Storage CreateMailboxStorage(IStorageDestination destination)
        {
            // A null destination, or any other destination type, is logged and returns null, so
            // callers must check the result.
            Storage storage = null;
            if (destination is FlashStorageDestination)
            {
                storage = new FlashStorage(destination as FlashStorageDestination);
            }
            else if (destination is LocalFileStorageDestination)
            {
                storage = new LocalFileStorage(destination as LocalFileStorageDestination);
            }
            else
            {
                LogWrapper.Logger.Fatal("StorageDestination can only be FlashStorageDestination or LocalFileStorageDestination! Instead of " + destination);
            }
            return storage;
        }

        /// <summary>
        /// Create an implementation of <see cref="IPersistableMailbox"/> based on the MailboxType definition.
        /// </summary>
        /// <param name="type">The MailboxType which specifies an implementation of <see cref="IPersistableMailbox"/>.</param>
        public static IPersistableMailbox CreatePersistableMailbox(MailboxType type)
        {
            // Any type other than Json or ProtoBuffer is logged and returns null, so callers must
            // check the result.
            IPersistableMailbox persistableObject = null;
            if (type == MailboxType.Json)
            {
                persistableObject = new JsonPersistableMailbox();
            }
            else if (type == MailboxType.ProtoBuffer)
            {
                persistableObject = new GProtoBufferPersistableMailbox();
            }
            else
            {
                LogWrapper.Logger.Fatal("MailboxType can only be Json(" + MailboxType.Json.ToString() + " or ProtoBuffer(" + MailboxType.ProtoBuffer.ToString() + ")! Instead of " + type.ToString());
            }
            return persistableObject;
        }
    }
}
