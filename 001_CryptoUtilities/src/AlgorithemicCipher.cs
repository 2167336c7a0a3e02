/*
 * Derives a fixed AES-256 key and IV from three seed strings and a salt, then encrypts and
 * decrypts byte arrays in CBC mode with PKCS7 padding. The constructor calls InitRijndaelManaged.
 * That method runs ConvertSeed to hash the strings into three 32-byte values, feeds them to
 * GenerateKey and GenerateIV, and stores one encryptor and one decryptor transform in fields that
 * every Encrypt and Decrypt call reuses. The same seeds and salt always give the same key and IV,
 * so data encrypted by one instance decrypts with any other instance built from equal inputs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

namespace CryptoUtilities
{
    /// <summary>
    /// AlgorithemicCipher 使用的 AES 加密算法，AES 是对称加密算法
    /// </summary>
    public class AlgorithemicCipher : BaseCipher
    {
        #region variables

        /// <summary>
        /// Byte length of a SHA-256 digest; the 64-byte buffers below hold two digests back to
        /// back, one at offset 0 and one at offset 32.
        /// </summary>
        private const int SHA256_LENGTH = 32;
        /// <summary>
        /// AES block size in bytes; the IV is the first 16 bytes of a 32-byte digest.
        /// </summary>
        private const int MAX_IV_LENGTH = 16;
        /// <summary>
        /// 256 bits equals 32 bytes, which is the full SHA-256 digest that GenerateKey returns.
        /// </summary>
        private const int KEY_SIZE = 256;

        //加密接口对象
        private ICryptoTransform _encryptor = null;

        //解密接口对象
        private ICryptoTransform _decryptor = null;

        /// <summary>
        ///  加盐氢密算法参数，在衍生类中定义
        /// </summary>
        protected string Salt = "<SALT_PLACEHOLDER>";

        /// <summary>
        /// Default seed strings. A derived class that assigns its own values must call
        /// InitRijndaelManaged again, because the base constructor has already built the transforms
        /// from these defaults.
        /// </summary>
        protected string seed1 = "seed1";
        protected string seed2 = "seed2";
        protected string seed3 = "seed3";

        private object _syncRoot = new object();
        #endregion variables

        #region methods

        /// <summary>
        /// 构造函数
        /// </summary>
        protected AlgorithemicCipher()
        {
            // Runs before any derived constructor body, so it always sees the field initializer
            // values of Salt and the seeds.
            InitRijndaelManaged();
        }

        /// <summary>
        /// 初始化加密，解密接口对象
        /// </summary>
        /// <returns></returns>
        protected bool InitRijndaelManaged()
        {
            Byte[] key = null;
            Byte[] iv = null;
            Byte[] key_seed = null;
            Byte[] iv_seed = null;
            Byte[] softwareSeed = null;

            // Produces key_seed, iv_seed and softwareSeed, each a 32-byte digest; on false the
            // refs stay null and neither transform is created.
            if (ConvertSeed(ref key_seed, ref iv_seed, ref softwareSeed, seed1, seed2, seed3, Salt) == false)
            {
                LogWrapper.Logger.Fatal(this.GetType().Name + ": failed to convert cipher seeds");
                return false;
            }

            //产生加密 Key
            key = GenerateKey(key_seed, iv_seed);

            // The key is the SHA-256 of key_seed followed by iv_seed, giving the 32 bytes that
            // KEY_SIZE needs.
            if (key == null)
            {
                LogWrapper.Logger.Fatal(this.GetType().Name + ": failed to generate cipher key");
                return false;
            }

            //产生加密 IV
            iv = GenerateIV(softwareSeed, iv_seed);

            // The IV mixes softwareSeed with the same iv_seed used in the key, so a change to
            // seed2 changes both the key and the IV.
            if (iv == null)
            {
                LogWrapper.Logger.Fatal(this.GetType().Name + ": failed to generate cipher iv");
                return false;
            }

            //生成对象
            using (RijndaelManaged rij = new RijndaelManaged())
            {
                // With CBC and PKCS7 the ciphertext is the plaintext rounded up to the next
                // multiple of 16, always adding at least one byte: 5 bytes become 16, and 16 bytes
                // become 32.
                rij.KeySize = KEY_SIZE;
                rij.Key = key;
                rij.IV = iv;
                rij.Mode = CipherMode.CBC;
                rij.Padding = PaddingMode.PKCS7;

                //加密接口对象
                _encryptor = rij.CreateEncryptor();

                //解密接口对象
                _decryptor = rij.CreateDecryptor();
            }

            return true;
        }

        /// <summary>
        /// 将-s 后面的三个种生成三个字节数组
        /// </summary>
        /// <param name="tempseed1"></param>
        /// <param name="tempseed2"></param>
        /// <param name="tempseed3"></param>
        /// <param name="seed1"></param>
        /// <param name="seed2"></param>
        /// <param name="seed3"></param>
        private bool ConvertSeed(ref byte[] tempseed1, ref byte[] tempseed2, ref byte[] tempseed3, string seed1, string seed2, string seed3, string seedSalt)
        {
            // Any null input makes the whole derivation fail before hashing, and the ref arrays
            // are left untouched.
            if (seed1 == null || seed2 == null || seed3 == null || seedSalt == null)
            {
                LogWrapper.Logger.Fatal("Crypto seeds can not be null!. seed1:" +
                    (seed1 == null ? "null" : "set") + ", seed2:"
                    + (seed2 == null ? "null" : "set") + ", seed3:"
                    + (seed3 == null ? "null" : "set") + " seedSalt:"
                    + (seedSalt == null ? "null" : "set"));
                return false;
            }

            // Each string is UTF-8 encoded and hashed to 32 bytes; the salt is hashed twice, once
            // as given and once lowercased.
            byte[] seed_one_byte = CryptoUtils.GenerateSHA256Hash(UTF8Encoding.UTF8.GetBytes(seed1));
            byte[] seed_two_byte = CryptoUtils.GenerateSHA256Hash(UTF8Encoding.UTF8.GetBytes(seed2));
            byte[] seed_three_byte = CryptoUtils.GenerateSHA256Hash(UTF8Encoding.UTF8.GetBytes(seed3));
            byte[] seed_salt_byte = CryptoUtils.GenerateSHA256Hash(UTF8Encoding.UTF8.GetBytes(seedSalt));
            byte[] seed_salt_byte_lower = CryptoUtils.GenerateSHA256Hash(UTF8Encoding.UTF8.GetBytes(seedSalt.ToLower()));
            // One 64-byte buffer is reused for all three rounds; each round overwrites both halves
            // completely, so nothing carries over between rounds.
            byte[] buffer = new byte[SHA256_LENGTH * 2];
            seed_one_byte.CopyTo(buffer, 0);
            Array.Copy(seed_salt_byte_lower, 0, buffer, SHA256_LENGTH, SHA256_LENGTH);
            // Round results, where + joins two 32-byte digests: tempseed1 = SHA256(H(seed1) +
            // H(lowercased salt)), tempseed2 = SHA256(H(seed2) + H(salt)), tempseed3 =
            // SHA256(H(lowercased salt) + H(seed3)).
            tempseed1 = CryptoUtils.GenerateSHA256Hash(buffer);
            seed_two_byte.CopyTo(buffer, 0);
            Array.Copy(seed_salt_byte, 0, buffer, SHA256_LENGTH, SHA256_LENGTH);
            tempseed2 = CryptoUtils.GenerateSHA256Hash(buffer);
            seed_salt_byte_lower.CopyTo(buffer, 0);
            Array.Copy(seed_three_byte, 0, buffer, SHA256_LENGTH, SHA256_LENGTH);
            tempseed3 = CryptoUtils.GenerateSHA256Hash(buffer);
            return true;
        }
        /// <summary>
        /// 产生加密需要的Key
        /// </summary>
        protected virtual Byte[] GenerateKey(Byte[] seed1, Byte[] seed2)
        {
            // Virtual so a derived class can replace the key scheme. Both inputs are expected to
            // be 32 bytes, as ConvertSeed supplies, since seed2 is copied as exactly 32 bytes at
            // offset 32.
            if (seed1 == null || seed2 == null)
            {
                return null;
            }

            byte[] buffer = new byte[SHA256_LENGTH * 2];
            seed1.CopyTo(buffer, 0);
            Array.Copy(seed2, 0, buffer, SHA256_LENGTH, SHA256_LENGTH);
            return CryptoUtils.GenerateSHA256Hash(buffer);
        }

        /// <summary>
        /// 产生加密需要的IV，大小为16bytes
        /// </summary>
        protected virtual Byte[] GenerateIV(Byte[] seed1, Byte[] seed2)
        {
            if (seed1 == null || seed2 == null)
            {
                return null;
            }
            byte[] buffer = new byte[SHA256_LENGTH * 2];
            seed1.CopyTo(buffer, 0);
            Array.Copy(seed2, 0, buffer, SHA256_LENGTH, SHA256_LENGTH);
            byte[] tempbyte = CryptoUtils.GenerateSHA256Hash(buffer);
            // Only the first 16 of the 32 digest bytes are kept, to match the AES block size.
            byte[] result = new byte[MAX_IV_LENGTH];
            Array.Copy(tempbyte, 0, result, 0, MAX_IV_LENGTH);
            return result;
        }

        /// <summary>
        /// 对byte数组加密
        /// </summary>
        /// <param name="sourceBytes"></param>
        /// <returns></returns>
        public override byte[] Encrypt(byte[] sourceBytes)
        {
            if (sourceBytes == null)
            {
                return null;
            }
            // The whole input goes through TransformFinalBlock in one call, so it is padded and
            // encrypted as a single message; a null input returns null without touching the
            // transform.
            return _encryptor.TransformFinalBlock(sourceBytes, 0, sourceBytes.Length);
        }

        /// <summary>
        /// 解密byte数组
        /// </summary>
        /// <param name="encryptedData"></param>
        /// <returns></returns>
        public override byte[] Decrypt(byte[] encryptedData)
        {
            //返回解密后的数据
            byte[] decryptedBytes = null;
            //判断是否需要解密
            if (encryptedData == null)
            {
                //检查数据是否为空，如果是则返回
                return null;
            }

            try
            {
                // A wrong key, a length that is not a multiple of 16, or bad padding throws here;
                // the exception is logged and null is returned instead.
                decryptedBytes = _decryptor.TransformFinalBlock(encryptedData, 0, encryptedData.Length);
            }
            catch (Exception exp)
            {
                LogWrapper.Logger.Error("AlgorithemicCipher.Dncrypt Fail exception: " + exp.Message);
                decryptedBytes = null;
            }

            return decryptedBytes;
        }

        #endregion methods
    }
}
