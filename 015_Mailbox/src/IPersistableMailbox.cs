using System;

namespace Mailbox
{
    /// <summary>
    /// Converts an IMailBox to bytes and back. Output of AsByteArray is meant to be input to
    /// InitFromByteArray.
    /// </summary>
    public interface IPersistableMailbox
    {
        string GetMailboxVersion();

        void ExcludePrivateFieldsFromSave(bool excludePrivateFields);

        /// <summary>
        /// Initialize a IMailbox object from a byte array
        /// </summary>
        /// <param name="buffer">A byte array</param>
        /// <returns>IMailbox</returns>
        IMailBox InitFromByteArray(byte[] buffer);

        /// <summary>
        /// Convert a IMailBox object to a byte array
        /// </summary>
        /// <param name="data">IMailbox object</param>
        /// <returns>A byte array</returns>
        byte[] AsByteArray(IMailBox data);
    }
}
