/*
 * Issues and checks password credentials that bind a password to the local machine and the user.
 * GenerateSOSCredential derives an AES-256 key with PBKDF2 from the platform ID, the service tag,
 * the domain-free username and the salted password hash. It uses that key to encrypt a fresh
 * self-checking blob and returns the IV and ciphertext as Base64. CheckUserPasswordHash derives
 * the same key, decrypts the stored value and accepts it only if the blob's embedded hash still
 * matches its random part. CheckUserCredential first turns a plain password into the salted hash
 * that both sides expect.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using SecureString = System.Security.SecureString;
using utilities;
using CryptoUtilities;
using log = LogWrapper.Logger;

using static CryptoUtilities.CryptoUtils;

namespace Authentication
{
    public sealed class AuthManager : Singleton<AuthManager>
    {
        /// <summary>
        /// Passed to PBKDF2 as UTF-16 bytes (Encoding.Unicode), so the issuing and checking paths
        /// must encode it the same way to derive the same key.
        /// </summary>
        private static readonly string PBKDF2SALT = "<PBKDF2_SALT>";
        private static readonly string HASHSALT = "<HASH_SALT>";
        /// <summary>
        /// PBKDF2 iteration count; changing it changes every derived key, and stored credentials
        /// would stop verifying.
        /// </summary>
        private static readonly int InterationNumber = 20000;
        /// <summary>
        /// Sizes are in bits and are divided by 8 where used: 0x100 gives a 32-byte key and 0x80
        /// gives a 16-byte IV.
        /// </summary>
        private static readonly int AES256KeySize = 0x100;
        private static readonly int AES256BlockSize = 0x80;
        private static readonly int RandomNumberByteSize = 16;
        /// <summary>
        /// Length of the random prefix in a password blob; ConstantTimeComparison splits decrypted
        /// data at this same offset.
        /// </summary>
        private static readonly int RandomNumberLength = 32;
        private static readonly string ENTROPY = "<ENTROPY>";

        private static readonly Random random = new Random();

        public static readonly SecureString PasswordFromRS3 = CryptoUtils.StringToSecureString("<RS3_PASSWORD>");

        /// <summary>
        /// Create password's blob by combining random data with the SHA256 hash of that data.
        /// </summary>
        /// <returns>Password blob</returns>
        private byte[] CreatePasswordBlob()
        {
            // Filled with 32 random bytes; their SHA-256 hash is appended so a correct decryption
            // can be recognized without storing the plaintext anywhere.
            byte[] saltedRandomData = new byte[RandomNumberLength];

            try
            {
                using (RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider())
                {
                    provider.GetBytes(saltedRandomData);
                }
            }
            catch (Exception e)
            {
                log.Error("RNGCryptoServiceProvider Error:" + e.Message);
            }

            byte[] dataHash = CryptoUtils.GenerateSHA256Hash(saltedRandomData);

            byte[] passwordBlob = new byte[saltedRandomData.Length + dataHash.Length];

            Array.Copy(saltedRandomData, passwordBlob, saltedRandomData.Length);
            // The blob layout is 32 random bytes followed by their 32-byte SHA-256 hash, 64 bytes
            // in all.
            Array.Copy(dataHash, 0, passwordBlob, RandomNumberLength, dataHash.Length);

            return passwordBlob;
        }

        /// <summary>
        /// Keeps only the text after the first backslash, so "DOMAIN\\alice" becomes "alice" and
        /// "a\\b\\c" becomes "b\\c"; a name without a backslash is returned unchanged, and null
        /// throws.
        /// </summary>
        private string RemoveDomain(string username)
        {
            int index = username.IndexOf("\\");
            if (index != -1)
            {
                username = username.Substring(index + 1);
            }
            return username;
        }

        public static byte[] UnProtectData(byte[] bufData)
        {
            byte[] entropy = Encoding.ASCII.GetBytes(AuthManager.ENTROPY);
            // Reverses a Windows DPAPI protection made under the current user account with the
            // same ASCII entropy bytes; data protected by another user or with other entropy fails
            // to decrypt.
            return ProtectedData.Unprotect(bufData, entropy, DataProtectionScope.CurrentUser);
        }

        /// <summary>
        /// Generate sos credential(encrypted agent password’s blob)
        /// </summary>
        /// <param name="username">Input username.</param>
        /// <param name="saltedPasswordHash">Salted password hash,a salted hashed value of the input password applying sha256 hash algorithm.</param>
        /// <returns>The encrypted agent password’s blob of base64 string</returns>
        public string GenerateSOSCredential(string username, string saltedPasswordHash)
        {
            byte[] encryptedData = null;
            byte[] initVector = null;

            try
            {
                // The key depends on this machine's platform ID and service tag, so a credential
                // verifies only where those values and the username match.
                byte[] derivedkey = CryptographyUtils.PBKDF2GenerateHashValue(utilities.SystemInfo.GetPlatformID() + utilities.SystemInfo.GetServiceTag() + RemoveDomain(username) + saltedPasswordHash, Encoding.Unicode.GetBytes(PBKDF2SALT), InterationNumber, AES256KeySize / 8);
                // A new random IV per call, so two credentials for the same user and hash differ.
                initVector = CryptographyUtils.GenerateRandomSalt(AES256BlockSize / 8);
                encryptedData = CryptographyUtils.AES256_Encrypt(CreatePasswordBlob(), derivedkey, initVector);
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("Exception occurred in AuthManager.GenerateSOSCredential " + e);
            }

            // Any exception above, including a null username, leaves these null, and the caller
            // gets an empty string instead of a credential.
            if (encryptedData == null || initVector == null)
            {
                return String.Empty;
            }

            // Output layout is the 16-byte IV followed by the ciphertext; CheckUserPasswordHash
            // reads the IV back from the first 16 bytes.
            byte[] encryptedDataWithSalt = new byte[encryptedData.Length + initVector.Length];

            Array.Copy(initVector, 0, encryptedDataWithSalt, 0, initVector.Length);
            Array.Copy(encryptedData, 0, encryptedDataWithSalt, initVector.Length, encryptedData.Length);

            return Convert.ToBase64String(encryptedDataWithSalt);
        }

        /// <summary>
        /// Create salted password hash of input password.
        /// </summary>
        /// <param name="password">Input password</param>
        /// <returns>Hash value</returns>
        public string CreateSaltedPasswordHash(string password)
        {

            // The password and HASHSALT are concatenated before UTF-8 encoding; a null password
            // concatenates as empty, so only the salt is hashed.
            return CryptoUtils.GenerateSHA256HashToHexString(Encoding.UTF8.GetBytes(password + HASHSALT));
        }

        /// <summary>
        /// Check inputPassword is matched with agent password stored in mailbox.
        /// </summary>
        /// <param name="usernameInMailbox">The username in mailbox DB</param>
        /// <param name="passwordInMailbox">The password in mailbox DB</param>
        /// <param name="passwordInput">The input password</param>
        /// <returns>True - the inputPassword is equal to the agent password in mailbox.</returns>
        public bool CheckUserCredential(string usernameInMailbox, string passwordInMailbox, string passwordInput)
        {
            string passwordInputSHA256HashString = string.Empty;
            try
            {
                // The plain password must pass through the same salting as at issue time, or the
                // derived key, and therefore decryption, will differ.
                passwordInputSHA256HashString = CreateSaltedPasswordHash(passwordInput);
                return CheckUserPasswordHash(usernameInMailbox, passwordInMailbox, passwordInputSHA256HashString);
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("Exception occurred in AuthManager.CheckUserCredential : " + e);
                return false;
            }
        }

        /// <summary>
        /// Check inputPasswordHash is matched with agent passwordhash stored in mailbox.
        /// </summary>
        /// <param name="usernameInMailbox">The username in mailbox DB</param>
        /// <param name="passwordInMailbox">The password in mailbox DB</param>
        /// <param name="saltedPasswordHash">Salted password hash value of sha256</param>
        /// <returns>True - the inputPasswordHash is equal to the agent password hash in mailbox.</returns>
        public bool CheckUserPasswordHash(string usernameInMailbox, string passwordInMailbox, string saltedPasswordHash)
        {
            byte[] feedData = null;

            try
            {
                // Rebuilds the key exactly as GenerateSOSCredential does; a wrong password hash
                // yields a different key.
                var derivedkey = CryptographyUtils.PBKDF2GenerateHashValue(utilities.SystemInfo.GetPlatformID() + utilities.SystemInfo.GetServiceTag() + RemoveDomain(usernameInMailbox) + saltedPasswordHash, Encoding.Unicode.GetBytes(PBKDF2SALT), InterationNumber, AES256KeySize / 8);

                // Malformed Base64, or data shorter than the 16-byte IV, throws and is reported as
                // a failed check.
                var encryptedBytesWithSalt = Convert.FromBase64String(passwordInMailbox);

                if (encryptedBytesWithSalt != null)
                {
                    // Retrieve IV.
                    byte[] initVectors = new byte[AES256BlockSize / 8];
                    Array.Copy(encryptedBytesWithSalt, 0, initVectors, 0, initVectors.Length);
                    //Retrieve encryptedBytes
                    byte[] encryptedBytes = new byte[encryptedBytesWithSalt.Length - initVectors.Length];
                    Array.Copy(encryptedBytesWithSalt, initVectors.Length, encryptedBytes, 0, encryptedBytes.Length);
                    //Decrypt
                    feedData = CryptographyUtils.AES256_Decrypt(encryptedBytes, derivedkey, initVectors);
                }
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("Exception occurred in AuthManager.CheckUserPasswordHash : " + e);
                return false;
            }

            // A null feedData, for example when decryption yields nothing, is rejected inside
            // ConstantTimeComparison.
            if (ConstantTimeComparison(feedData))
            {
                feedData = null;
                return true;
            }

            feedData = null;
            return false;
        }

        private static bool ConstantTimeComparison(byte[] passwordGuess)
        {
            if (passwordGuess == null)
            {
                log.Warn("ConstantTimeComparison return false, passwordGuess is null");
                return false;
            }

            // Rehashes the first 32 bytes so the result can be compared with the hash stored after
            // them in the blob.
            byte[] randomData = new byte[RandomNumberLength];
            Array.Copy(passwordGuess, 0, randomData, 0, randomData.Length);
            byte[] expectedHash = CryptoUtils.GenerateSHA256Hash(randomData);

            // Takes every byte after the first 32; for a 64-byte blob that is the 32-byte stored
            // hash.
            byte[] actualHash = new byte[passwordGuess.Length - randomData.Length];
            Array.Copy(passwordGuess, randomData.Length, actualHash, 0, actualHash.Length);

            // Matches only when the recomputed and stored hashes give the same Base64 text, which
            // with a wrong key is practically never the case.
            bool result = Convert.ToBase64String(expectedHash).Equals(Convert.ToBase64String(actualHash));

            randomData = null;
            log.Debug("ConstantTimeComparison return " + result.ToString());
            return result;
        }
    }
}
