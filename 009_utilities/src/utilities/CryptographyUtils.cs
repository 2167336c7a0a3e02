using System.Security.Cryptography;

namespace utilities
{
    /// <summary>
    /// Key derivation, random salts and AES-256 (CBC, PKCS7 padding) with a caller-supplied key and IV.
    /// </summary>
    public static class CryptographyUtils
    {
        /// <summary>PBKDF2 (RFC 2898, HMAC-SHA1) of the password's UTF-8 bytes.</summary>
        public static byte[] PBKDF2GenerateHashValue(string password, byte[] salt, int iterations, int length)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations))
                return pbkdf2.GetBytes(length);
        }

        /// <summary>Cryptographically random bytes.</summary>
        public static byte[] GenerateRandomSalt(int length)
        {
            byte[] salt = new byte[length];
            using (var rng = new RNGCryptoServiceProvider())
                rng.GetBytes(salt);
            return salt;
        }

        public static byte[] AES256_Encrypt(byte[] data, byte[] key, byte[] iv)
        {
            using (Aes aes = CreateAes(key, iv))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
                return encryptor.TransformFinalBlock(data, 0, data.Length);
        }

        public static byte[] AES256_Decrypt(byte[] data, byte[] key, byte[] iv)
        {
            using (Aes aes = CreateAes(key, iv))
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
                return decryptor.TransformFinalBlock(data, 0, data.Length);
        }

        private static Aes CreateAes(byte[] key, byte[] iv)
        {
            Aes aes = Aes.Create();
            aes.KeySize = 256;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = key;
            aes.IV = iv;
            return aes;
        }
    }
}
