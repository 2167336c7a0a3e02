/*
 * Signs a payload by taking its MD5 string, appending a fixed salt and hashing that text again
 * with MD5; validation regenerates the signature and compares the two strings ordinally.
 */
namespace Mailbox
{
    using System.Text;

    internal class MailboxSecurity
    {
        private const string _salt = "-SIGNATURE_SALT_PLACEHOLDER";

        public static bool IsValidSignature(byte[] payload, string signature)
        {
            return GenerateSignature(payload) == signature ? true : false;
        }
        public static string GenerateSignature(byte[] payload)
        {
            var secretMsg = utilities.Utils.GetMD5(payload) + _salt;
            var result = utilities.Utils.GetMD5(Encoding.Default.GetBytes(secretMsg));
            return result;
        }
    }
}
