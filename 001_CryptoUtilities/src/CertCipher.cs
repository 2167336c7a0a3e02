/*
 * Wraps RSA from an X509 certificate as a BaseCipher, so the inherited string, file and signature
 * helpers run on RSA. Each constructor loads or receives the certificate, records the OAEP or
 * PKCS#1 v1.5 padding choice, and picks the public or private key. Encrypt and Decrypt pass that
 * padding choice to every RSA call. Constructor failures are logged, not thrown, and _rsa then
 * stays null.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace CryptoUtilities
{
    public class CertCipher : BaseCipher
    {
        private X509Certificate2 _certificate = null;

        // 非对称加密算法对象
        private RSACryptoServiceProvider _rsa = null;

        // 是否使用OAEP填充算法
        private bool _fOAEP = true;
        /// <summary>
        /// 初始化加密和解密方法
        /// </summary>
        public CertCipher(string certificatePath, string pwd = "", bool isPublicKey = true, bool fOAEP = true)
        {
            if (File.Exists(certificatePath))
            {
                try
                {
                    // A blank password loads the certificate file without one; otherwise the given
                    // password is used to open it.
                    _certificate = string.IsNullOrWhiteSpace(pwd) ? new X509Certificate2(certificatePath) : new X509Certificate2(certificatePath, pwd);
                    // The casts throw InvalidCastException when the key is not an
                    // RSACryptoServiceProvider; the catch logs it and _rsa keeps its null value.
                    _fOAEP = fOAEP;
                    // 设置是否使用公钥
                    if (isPublicKey)
                    {
                        //使用公钥加密
                        _rsa = (RSACryptoServiceProvider)_certificate?.PublicKey.Key;
                    }
                    else
                    {
                        //使用私钥加密
                        _rsa = (RSACryptoServiceProvider)_certificate?.PrivateKey;
                    }
                }
                catch (Exception exp)
                {
                    LogWrapper.Logger.Error("CertCipher.CertCipher failed with exception. Message:" + exp.Message);
                }
            }
            else
            {
                LogWrapper.Logger.Error("CertCipher.CertCipher failed." + "The " + certificatePath + " doesn't exist.");
                _rsa = null;
            }
        }

        /// <summary>
        /// Uses the same key selection as the path constructor, but with a certificate object
        /// supplied by the caller.
        /// </summary>
        public CertCipher(X509Certificate2 cert, bool isPublicKey = true, bool fOAEP = true)
        {
            if (cert != null)
            {
                try
                {
                    _certificate = cert;
                    _fOAEP = fOAEP;
                    // 设置是否使用公钥
                    if (isPublicKey)
                    {
                        //使用公钥加密
                        _rsa = (RSACryptoServiceProvider)_certificate?.PublicKey.Key;
                    }
                    else
                    {
                        //使用私钥加密
                        _rsa = (RSACryptoServiceProvider)_certificate?.PrivateKey;
                    }
                }
                catch (Exception exp)
                {
                    LogWrapper.Logger.Error("CertCipher.CertCipher failed with exception. Message:" + exp.Message);
                }
            }
            else
            {
                LogWrapper.Logger.Error($"CertCipher.CertCipher failed.The {cert} doesn't exist.");
                _rsa = null;
            }
        }


        /// <summary>
        /// 对Byte数组加密
        /// </summary>
        /// <returns></returns>
        public override byte[] Encrypt(byte[] sourceBytes)
        {
            if (sourceBytes == null)
            {
                return null;
            }
            // RSA encrypts a single block: with a 2048-bit key, OAEP allows at most 214 bytes (256
            // − 2×20 − 2) and PKCS#1 v1.5 allows 245 (256 − 11). Larger input throws and is not
            // caught here. A 32-byte SHA-256 digest from GetSignature fits.
            return _rsa.Encrypt(sourceBytes, _fOAEP);
        }
        /// <summary>
        /// 对byte数组进行解密
        /// </summary>
        /// <param name="encryptorByte"></param>
        /// <returns></returns>
        public override byte[] Decrypt(byte[] encryptorByte)
        {
            //返回解密后的数据
            byte[] decryptedBytes = null;
            //判断是否需要解密
            if (encryptorByte == null)
            {
                LogWrapper.Logger.Error("CertCipher.Dncrypt Fail: encryptorByte is null");
                //检查数据是否为空，如果是则返回
                return null;
            }

            try
            {
                // A wrong key, a mismatched padding mode, or a key without its private part throws
                // here; the error is logged and null is returned.
                decryptedBytes = _rsa.Decrypt(encryptorByte, _fOAEP);
            }
            catch (Exception exp)
            {
                LogWrapper.Logger.Error("CertCipher Fail exception: " + exp.Message);
            }

            return decryptedBytes;
        }

    }
}
