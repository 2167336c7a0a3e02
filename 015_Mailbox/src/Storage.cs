/*
 * Stores a mailbox as a fixed-size header followed by a payload, in a backing store that
 * subclasses supply through GetBytes and SaveTo. Save serializes the mailbox with the provider for
 * the chosen format, signs the payload together with the security number, and writes header plus
 * payload only when the stored bytes differ. Extract reads the bytes, validates them with CanRead,
 * then picks the deserializer from the format recorded in the header. By default both paths run
 * DataCheck, which checks length, header, security number and signature.
 */
using System;
using System.Linq;
using Mailbox;
using utilities;

namespace Mailbox
{
    public abstract class Storage
    {
        /// <summary>
        /// Written into every new header, and also the highest stored value DataCheck accepts; a
        /// larger number in a stored header makes DataCheck throw.
        /// </summary>
        public const int SecureNo = 1;
        abstract public Results Reset(bool forceReset = false);

        abstract protected byte[] GetBytes();
        abstract protected Results SaveTo(byte[] bytes);

        /// <summary>
        /// Returns null, with format left as MailboxType.Unknown, when the bytes are missing,
        /// shorter than a header, or fail CanRead. excludePrivateFields is handed to the provider,
        /// which in JsonPersistableMailbox blanks passwords in the loaded data.
        /// </summary>
        public IMailBox Extract(out MailboxType format, bool excludePrivateFields = false)
        {
            LogWrapper.Logger.Info("Enter Storage.Extract().");

            format = MailboxType.Unknown;
            IMailBox data = null;

            byte[] bytes = GetBytes();
            LogWrapper.Logger.Info("Storage.Extract() GetBytes(). bytes len:" + (bytes == null ? "null" : bytes.Length.ToString()));

            if (bytes == null || bytes.Count() < MailboxHeader.MAX_HEADER_BYTES)
            {
                LogWrapper.Logger.Error(bytes == null ? "The Bytes return null when Extract the data" : "The Extracted bytes length(" + bytes.Count().ToString() + ") is less than the max len of MailBox Header:" + MailboxHeader.MAX_HEADER_BYTES.ToString());
                return data;
            }

            // CanRead may throw InvalidSecureNoException from DataCheck instead of returning
            // false, and the exception is not caught here.
            if (!CanRead(bytes))
            {
                LogWrapper.Logger.Error("Storage.Extract() Can not Read");
                return null;
            }

            MailboxHeader mailBoxheader = new MailboxHeader();
            Byte[] head = new Byte[MailboxHeader.MAX_HEADER_BYTES];
            System.Array.Copy(bytes, head, MailboxHeader.MAX_HEADER_BYTES);
            // With the default CanRead this header has already parsed successfully inside
            // DataCheck, so its return value is not checked again here.
            mailBoxheader.InitFromHeader(head);
            byte[] remain = new byte[mailBoxheader.PayloadLength];
            // The payload starts right after the header slot and is exactly PayloadLength bytes
            // long; any bytes after it in the store are ignored.
            System.Buffer.BlockCopy(bytes, MailboxHeader.MAX_HEADER_BYTES, remain, 0, mailBoxheader.PayloadLength);

            format = mailBoxheader.MailboxType;
            IPersistableMailbox mailboxProvider = MailboxProvider.CreatePersistableMailbox(format);
            mailboxProvider.ExcludePrivateFieldsFromSave(excludePrivateFields);
            data = mailboxProvider.InitFromByteArray(remain);

            return data;
        }

        /// <summary>
        /// Returns Results.Unknown when the provider produces no bytes, Results.Success when the
        /// stored bytes already match the new image, and otherwise whatever SaveTo returns.
        /// </summary>
        public Results Save(IMailBox mailbox, MailboxType type = MailboxType.ProtoBuffer, bool excludePrivateFields = false)
        {
            LogWrapper.Logger.Info("Enter Storage.Save().");

            Results result = Results.Unknown;
            var bytes = GetBytes();
            LogWrapper.Logger.Info( "Storage.Save() GetBytes(). bytes len:" + (bytes == null ? "null" : bytes.Length.ToString()));

            if (bytes != null)
            {
                // A failed check is only logged and the save goes ahead, so a corrupt or empty
                // store can be overwritten; DataCheck can still throw here for a security number
                // that is too large.
                if (!CanWrite(bytes))
                {
                    LogWrapper.Logger.Error("Mailbox data corrupt.");
                }
                else
                    LogWrapper.Logger.Info("Storage.Save() CanWrite");
            }

            IPersistableMailbox persistableMailbox = MailboxProvider.CreatePersistableMailbox(type);
            persistableMailbox.ExcludePrivateFieldsFromSave(excludePrivateFields);
            byte[] mbRawBytes = persistableMailbox.AsByteArray(mailbox);
            LogWrapper.Logger.Info( "Storage.Save() persistableMailbox.AsByteArray. mbRawBytes len:" + (mbRawBytes == null ? "null" : mbRawBytes.Length.ToString()));
            if (mbRawBytes != null)
            {
                LogWrapper.Logger.Info(" Storage.Save(). mbRawBytes len:" + mbRawBytes.Length.ToString());
                MailboxHeader mailBoxHeader = new MailboxHeader();
                mailBoxHeader.MailboxType = type;
                mailBoxHeader.VersionInfo = persistableMailbox.GetMailboxVersion();
                mailBoxHeader.SecureNo = Storage.SecureNo;

                // calculate signature
                byte[] seraizedSecurityNo = System.Text.Encoding.Default.GetBytes(mailBoxHeader.SecureNo.ToString());
                // With SecureNo 1 the signed content is the byte for the text "1" followed by the
                // payload; DataCheck rebuilds the same sequence from the stored header to verify
                // it.
                byte[] contentToSign = new byte[seraizedSecurityNo.Length + mbRawBytes.Length];
                seraizedSecurityNo.CopyTo(contentToSign, 0);               
                System.Array.Copy(mbRawBytes, 0, contentToSign, seraizedSecurityNo.Length, mbRawBytes.Length);
                mailBoxHeader.Signature = MailboxSecurity.GenerateSignature(contentToSign);

                // Extract and DataCheck look for the payload at MAX_HEADER_BYTES, so the header
                // bytes written here must be exactly that long for the data to read back.
                mailBoxHeader.PayloadLength = mbRawBytes.Count();
                var atFrontBytes = mailBoxHeader.AsByteArray();
                byte[] finalSaveBytes = new byte[atFrontBytes.Count() + mailBoxHeader.PayloadLength];
                atFrontBytes.CopyTo(finalSaveBytes, 0);

                System.Array.Copy(mbRawBytes, 0, finalSaveBytes, atFrontBytes.Count(), mailBoxHeader.PayloadLength);
                if (bytes == null) bytes = new byte[0];

                // Only the first finalSaveBytes.Length stored bytes are compared, and a shorter
                // store is zero-padded in this copy. A 10-byte store checked against a 50-byte
                // image matches only if the image's last 40 bytes are zero.
                byte[] toCompareBytes = new byte[finalSaveBytes.Length];
                System.Array.Copy(bytes, 0, toCompareBytes, 0, toCompareBytes.Length <= bytes.Length ? toCompareBytes.Length : bytes.Length);
                if (!Utils.IsByteArrayEqual(finalSaveBytes, toCompareBytes))
                {
                    result = SaveTo(finalSaveBytes);
                }
                else
                {
                    LogWrapper.Logger.Info(" Storage.Save(). Since it's same, no need update.");
                    result = Results.Success;
                }
            }
            else
            {
                LogWrapper.Logger.Error("Save failed since mbRawBytes is null.");
            }

            LogWrapper.Logger.Info("Leave Storage.Save(). result=" + result.ToString());
            return result;
        }

        /// <summary>
        /// Subclasses may override this, or CanWrite below, to replace the default DataCheck for
        /// reading or writing.
        /// </summary>
        virtual protected bool CanRead(byte[] bytes)
        {
            return DataCheck(bytes);
        }

        virtual protected bool CanWrite(byte[] bytes)
        {
            return DataCheck(bytes);
        }

        /// <summary>
        /// Returns false for null data, a buffer shorter than a header, a header that fails to
        /// parse, a payload shorter than PayloadLength, or a bad signature. It throws instead when
        /// the stored security number exceeds Storage.SecureNo.
        /// </summary>
        private bool DataCheck(byte[] bytes)
        {
            LogWrapper.Logger.Info( "Storage.DataCheck() bytes len:" + (bytes == null ? "null" : bytes.Length.ToString()));
            if (bytes == null)
            {
                LogWrapper.Logger.Error("Storage.DataCheck() bytes is null.");
                return false;
            }

            if (bytes.Length < MailboxHeader.MAX_HEADER_BYTES)
            {
                LogWrapper.Logger.Error("Storage.DataCheck() bytes length is less than the max len of MailBox Header.");
                return false;
            }

            MailboxHeader mailBoxheader = new MailboxHeader();
            Byte[] head = new Byte[MailboxHeader.MAX_HEADER_BYTES];
            System.Array.Copy(bytes, head, MailboxHeader.MAX_HEADER_BYTES);
            if (!mailBoxheader.InitFromHeader(head))
            {
                LogWrapper.Logger.Fatal("Failed to initialize the mailbox header.");
                return false;
            }

            // Equal or smaller numbers pass, so with Storage.SecureNo at 1, stored values of 1 or
            // 0 are accepted while 2 throws.
            if (Storage.SecureNo < mailBoxheader.SecureNo)
            {
                LogWrapper.Logger.Error("Storage.DataCheck() SecureNo:" + Storage.SecureNo.ToString() + " < mailBoxHeader.SecureNo:" + mailBoxheader.SecureNo.ToString());
                throw new Mailbox.InvalidSecureNoException("Secure No is not valid");
            }

            if ((bytes.Length - MailboxHeader.MAX_HEADER_BYTES) < mailBoxheader.PayloadLength)
            {
                LogWrapper.Logger.Error("The bytes data length is less than the expected PayloadLength");
                return false;
            }

            // Rebuilds the content signed in Save: the decimal text of the stored SecureNo in
            // Encoding.Default, followed by the PayloadLength bytes of payload.
            byte[] seraizedSecurityNo = System.Text.Encoding.Default.GetBytes(mailBoxheader.SecureNo.ToString());
            byte[] concatenatedBytes = new byte[seraizedSecurityNo.Length + mailBoxheader.PayloadLength];
            byte[] remain = new byte[mailBoxheader.PayloadLength];
            System.Buffer.BlockCopy(bytes, MailboxHeader.MAX_HEADER_BYTES, remain, 0, mailBoxheader.PayloadLength);
            System.Buffer.BlockCopy(seraizedSecurityNo, 0, concatenatedBytes, 0, seraizedSecurityNo.Length);
            System.Buffer.BlockCopy(remain, 0, concatenatedBytes, seraizedSecurityNo.Length, remain.Length);
            
            if (!MailboxSecurity.IsValidSignature(concatenatedBytes, mailBoxheader.Signature))
            {
                LogWrapper.Logger.Fatal("The mailbox signature is invalid!");
                return false;
            }

            LogWrapper.Logger.Info( "Storage.DataCheck() passed");
            return true;
        }
    }
}
