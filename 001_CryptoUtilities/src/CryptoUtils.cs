/*
 * Provides static helpers for three jobs: setting the process-wide TLS protocol through
 * ServicePointManager with retries, copying text into and out of SecureString, and SHA-256
 * hashing. Every hash goes through one shared SHA256CryptoServiceProvider, and each use is wrapped
 * in a lock on _syncRoot because a single HashAlgorithm instance cannot safely compute two hashes
 * at once. The hex-string helpers build on the byte-array and file hash methods.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security;
using System.Threading;
using System.Net;

namespace CryptoUtilities
{
    public static class CryptoUtils
    {
        static object _syncRoot = new object();

        /// <summary>
        /// Shared by GenerateSHA256Hash and GenerateSHA256HashFromFile; use it only inside lock
        /// (_syncRoot).
        /// </summary>
        static System.Security.Cryptography.HashAlgorithm _iSHA = new SHA256CryptoServiceProvider();

        /// <summary>
        /// Tries up to three times: attempt 1 fails, then a 100 ms wait; attempt 2 fails, then a
        /// 200 ms wait; attempt 3 fails and returns false with no further wait.
        /// </summary>
        private static bool SetSecurityProtocolType(SecurityProtocolType type)
        {
            const int maxRetries = 3;

            for (int attempt = 1; attempt <= maxRetries; attempt++)
            {
                try
                {
                    // 验证协议类型有效性
                    if (!Enum.IsDefined(typeof(SecurityProtocolType), type))
                    {
                        // Enum.IsDefined accepts only single named values, so a combination such
                        // as Tls11 | Tls12 ends here with false, before any retry.
                        LogWrapper.Logger.Error($"Invalid security protocol type specified: {type}");
                        return false;
                    }

                    // 设置新的安全协议
                    ServicePointManager.SecurityProtocol = type;

                    // Reads the setting back; a mismatch is thrown so that the catch below counts
                    // it as a failed attempt.
                    if (ServicePointManager.SecurityProtocol != type)
                    {
                        throw new InvalidOperationException($"Failed to apply security protocol {type}. Current protocol: {ServicePointManager.SecurityProtocol}");
                    }

                    LogWrapper.Logger.Info($"Security protocol successfully set to {type} (attempt {attempt})");
                    return true;
                }
                catch (Exception ex)
                {
                    LogWrapper.Logger.Warn($"Attempt {attempt} failed to set security protocol {type}: {ex.Message}");

                    // 最后一次尝试失败则记录错误
                    if (attempt == maxRetries)
                    {
                        LogWrapper.Logger.Error($"Failed to set security protocol {type} after {maxRetries} attempts. Using default system protocol.");
                        return false;
                    }

                    // 等待一段时间后重试
                    try
                    {
                        // The delay grows with the attempt number.
                        Thread.Sleep(100 * attempt);
                    }
                    catch (Exception)
                    {
                        LogWrapper.Logger.Warn("Sleep was interrupted during retry delay");
                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 初始化默认TLS配置，优先使用TLS 1.2
        /// </summary>
        public static void SetupDefaultTLSConfiguration()
        {
            // 尝试设置TLS 1.2
            bool tlsSetupSuccess = SetSecurityProtocolType(SecurityProtocolType.Tls12);

            if (tlsSetupSuccess)
            {
                //记录成功信息
                LogWrapper.Logger.Info("Default TLS configuration (TLS 1.2) applied successfully");
            }
            else
            {
                LogWrapper.Logger.Info("TLS 1.2 setup failed, continuing with default system protocol");
            }
        }

        static public string SecureStringToString(SecureString value)
        {
            IntPtr valuePtr = IntPtr.Zero;
            try
            {
                if (value == null)
                {
                    return null;
                }
                // The text is copied to unmanaged memory and turned into an ordinary managed
                // string; the finally zeroes and frees the unmanaged copy even if the conversion
                // throws.
                valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(valuePtr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }

        static public SecureString StringToSecureString(string str)
        {
            SecureString ss = null;

            if (str != null)
            {
                // Null gives null and an empty string gives an empty SecureString; characters are
                // appended one by one, and the result is left writable.
                ss = new SecureString();
                foreach (char c in str)
                {
                    ss.AppendChar(c);
                }
            }

            return ss;
        }

        /// <summary>
        /// 产生byte数组的SHA256散列码
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static Byte[] GenerateSHA256Hash(Byte[] bytes)
        {
            // Null input returns null; otherwise the result is always 32 bytes.
            if (bytes == null)
            {
                return null;
            }

            Byte[] hashbyte = null;

            lock (_syncRoot)
            {
                hashbyte = _iSHA.ComputeHash(bytes);
            }

            return hashbyte;
        }

        /// <summary>
        /// A missing file gives null; otherwise the 32 digest bytes become 64 hex characters with
        /// the separators removed, so "AB-01-..." becomes "AB01...".
        /// </summary>
        public static String GenSHA256HashStringFromFile(string path)
        {
            byte[] sha256Bytes = GenerateSHA256HashFromFile(path);
            if (sha256Bytes == null)
            {
                return null;
            }
            return System.BitConverter.ToString(
                            sha256Bytes
                        ).Replace("-", "").ToUpper();

        }

        public static String GenerateSHA256HashToHexString(byte[] bytes)
        {
            byte[] sha256Bytes = GenerateSHA256Hash(bytes);
            if (sha256Bytes == null)
            {
                return null;
            }
            return BitConverter.ToString(sha256Bytes).Replace("-", "").ToUpper();
        }

        /// <summary>
        /// 产生文件的Hash值
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static Byte[] GenerateSHA256HashFromFile(string filePath)
        {
            Byte[] hashByte = null;
            // A missing file returns null instead of throwing.
            if (System.IO.File.Exists(filePath))
            {
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // The lock is held for the whole read of the file, so hashing a large file
                    // delays every other hash call in the process.
                    lock (_syncRoot)
                    {
                        hashByte = _iSHA.ComputeHash(fileStream);
                    }
                }// close FileStream
            }

            return hashByte;
        }
    }
}
