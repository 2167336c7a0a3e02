/*
 * Reads and writes the fixed 64-byte text header that precedes a mailbox payload. The header holds
 * five ':'-separated fields in this order: format tag, version, signature, payload length and
 * secure number, at the positions indexed by Constants. InitFromHeader splits a received buffer
 * and fills the properties, and AsByteArray joins the properties back together and zero-pads them
 * to 64 bytes. Both methods use Encoding.Default, so a header must be read with the same code page
 * it was written with.
 */
namespace Mailbox
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using utilities;

    /// <summary>
    /// The header structure assigned for mailbox object
    /// </summary>
    internal class MailboxHeader
    {
        private string _formatString;

        /// <summary>
        /// Maps stored format tags to MailboxType; the MailboxType property reads and writes
        /// through this dictionary.
        /// </summary>
        private static readonly Dictionary<string, MailboxType> FormatString2Type = new Dictionary<string, MailboxType>
        {
            {Constants.MailboxFormatString_JSON, MailboxType.Json},
            {Constants.MailboxFormatString_GoogleProtoBuffer, MailboxType.ProtoBuffer},
        };
        private const char FieldDelimitter = ':';
        public const int MAX_HEADER_BYTES = Constants.MaxStringLengthMailboxHeader;
        public string FormatString
        {
            get
            {
                return _formatString;
            }
        }
        public MailboxType MailboxType
        {
            get
            {
                // The dictionary indexer throws KeyNotFoundException for a tag it lacks, such as
                // an unknown tag read from a header, and ArgumentNullException when no tag is set
                // yet.
                return FormatString2Type[_formatString];
            }
            set
            {
                // Reverse lookup by value; a type with no tag leaves the current format string
                // unchanged.
                foreach (KeyValuePair<string, MailboxType> pair in FormatString2Type)
                {
                    if (value == pair.Value)
                    {
                        _formatString = pair.Key;
                        break;
                    }
                }
            }
        }

        public string VersionInfo { get; set; }
        public string Signature { get; set; }

        /// <remarks>length of the part following the header, seperated from the other header parts by '\0'</remarks>
        public int PayloadLength { get; set; }

        /// <remarks>secure no is a random num to seperate it from formatstring and signature parts</remarks>
        public int SecureNo { get; set; }

        /// <summary>
        /// init fields from buffer
        /// </summary>
        /// <param name="buffer">byte array buffer</param>
        /// <returns>if success or not</returns>
        public bool InitFromHeader(byte[] buffer)
        {
            LogWrapper.Logger.Info("MailboxHeader. InitFromHeader(). buffer.Count():" + buffer?.Count() ?? "");//println mailbox buffer is removed as it's confidential.
            // Buffers of up to 64 bytes are accepted, including shorter ones.
            if (null == buffer || buffer.Count() > Constants.MaxStringLengthMailboxHeader)
            {
                LogWrapper.Logger.Error("MailboxHeader. InitFromHeader(). Invalid buffer.Count():" + (buffer?.Count().ToString() ?? "") + ", is longer than " + Constants.MaxStringLengthMailboxHeader);
                return false;
            }
            // Only a minimum of five parts is required, so extra ':'-separated parts are ignored;
            // for example, "json:1:sig:120:7" splits into exactly five parts.
            String[] splitValues = Encoding.Default.GetString(buffer).Split(FieldDelimitter);
            if (null == splitValues || splitValues.Count() < Constants.MailBoxHeaderSubSectionNum)
            {
                LogWrapper.Logger.Error("Mailbox header split error");
                return false;
            }
            int length;
            // The numeric fields are parsed before any text property changes, so a failure keeps
            // the earlier format, version and signature. PayloadLength, however, is already
            // updated if only the SecureNo parse fails.
            if (!int.TryParse(splitValues[Constants.MailBoxHeaderSubSectionIndex_Length], out length))
            {
                LogWrapper.Logger.Error("MailboxHeader. InitFromHeader(). int.TryParse failed, length is illegal:" + splitValues[Constants.MailBoxHeaderSubSectionIndex_Length]);
                return false;
            }
            PayloadLength = length;

            int secureNo;
            if (!int.TryParse(splitValues[Constants.MailBoxHeaderSubSectionIndex_SecureNo], out secureNo))
            {
                LogWrapper.Logger.Error("MailboxHeader. InitFromHeader(). int.TryParse failed, secureNo is illegal:" + splitValues[Constants.MailBoxHeaderSubSectionIndex_SecureNo]);
                return false;
            }
            SecureNo = secureNo;
            _formatString = splitValues[Constants.MailBoxHeaderSubSectionIndex_Format];
            VersionInfo = splitValues[Constants.MailBoxHeaderSubSectionIndex_Version];
            Signature = splitValues[Constants.MailBoxHeaderSubSectionIndex_Signature];
            LogWrapper.Logger.Info("MailboxHeader. InitFromHeader(). succeeded.");
            return true;
        }

        /// <summary>
        /// generate byte[] array from fields
        /// </summary>
        public byte[] AsByteArray()
        {
            LogWrapper.Logger.Info("MailboxHeader. AsByteArray().");
            // The array returned is always exactly 64 bytes.
            byte[] mailBoxHeaderArr = new byte[Constants.MaxStringLengthMailboxHeader];
            var mailBoxHeader = _formatString;
            mailBoxHeader += FieldDelimitter;
            mailBoxHeader += VersionInfo;
            mailBoxHeader += FieldDelimitter;
            mailBoxHeader += Signature;
            mailBoxHeader += FieldDelimitter;
            mailBoxHeader += PayloadLength.ToString();
            mailBoxHeader += FieldDelimitter;
            mailBoxHeader += SecureNo.ToString();

            var byteHeader = System.Text.Encoding.Default.GetBytes(mailBoxHeader);
            Array.Clear(mailBoxHeaderArr, 0, Constants.MaxStringLengthMailboxHeader);
            var validLength = byteHeader.Count();
            // Bytes beyond 64 are dropped, and shorter headers are padded with zeros. For example,
            // "json:1:sig:120:7" gives 16 bytes followed by 48 zero bytes.
            var copyLength = Constants.MaxStringLengthMailboxHeader > validLength ? validLength : Constants.MaxStringLengthMailboxHeader;
            Array.Copy(byteHeader, mailBoxHeaderArr, copyLength);
            return mailBoxHeaderArr;
        }
    }
}
