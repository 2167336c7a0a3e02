using System.Security.Cryptography;
using System.Text;

namespace utilities
{
    /// <summary>Hashes of the suite's identifiers.</summary>
    public static class SecureCipher
    {
        /// <summary>SHA-1 of the text's UTF-8 bytes as an upper-case hex string.</summary>
        public static string GenerateStringSHA1(string text)
        {
            using (SHA1 sha1 = SHA1.Create())
                return System.BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty))).Replace("-", "");
        }
    }
}
