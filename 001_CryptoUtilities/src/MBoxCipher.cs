/*
 * Provides one process-wide AES cipher whose seeds come from three values read through
 * SystemHelperFactory, so its key and IV depend on what that factory reports for the running
 * machine. The static constructor fills the seeds once, GetInstance builds the single instance
 * under a lock, and the private constructor copies the seeds into the inherited fields and
 * rebuilds the transforms. MBoxCipherStatic hashes a user name, a secret and a salt into a
 * credential.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using SystemHelper;

namespace CryptoUtilities
{
    /// <summary>
    /// MBoxCipher 使用的 AES 加密算法，AES 是对称加密算法
    /// </summary>
    public class MBoxCipher : AlgorithemicCipher
    {
        private MBoxCipher()
        {
            Salt = _Salt;
            seed1 = _seed1;
            seed2 = _seed2;
            seed3 = _seed3;
            // The base constructor already built transforms from the default seeds; this second
            // call replaces them with transforms derived from the machine seeds.
            InitRijndaelManaged();
        }

        private static string _Salt = "<SALT_PLACEHOLDER>";
        private static string _seed1 = null;
        private static string _seed2 = null;
        private static string _seed3 = null;
        private static MBoxCipher _instance = null;
        private static object _syncRoot = new object();
        /// <summary>
        /// Static field initializers run before the static constructor body, so factory and
        /// _cipher_seeds_prefix are already set when SetCipherSeeds runs.
        /// </summary>
        private static SystemHelperFactory factory = SystemHelperFactory.Instance;

        static MBoxCipher()
        {
            //获取三种密钥，从加盐的硬件参数中获取
            SetCipherSeeds();
      
        }

        /// <summary>
        /// Double-checked lock: the outer test skips locking once the instance exists, and the
        /// inner test stops two threads that both saw null from creating two instances.
        /// </summary>
        public static MBoxCipher GetInstance()
        {
            if (_instance == null)
            {
                lock (_syncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = new MBoxCipher();
                    }
                }
            }
            return _instance;
        }

        public static byte[] GenerateSosCredential(string userName, string cipher)
        {
            // Passes this class's salt, the same value the singleton's key derivation receives.
            return MBoxCipherStatic.GenerateSosCredential(userName, cipher, _Salt);
        }

        private static readonly string _cipher_seeds_prefix = "s:";

        /// <summary>
        /// 设置机器种子
        /// </summary>
        /// <returns></returns>
        private static void SetCipherSeeds()
        {
            factory.Initializer(true);

            string st = factory?.SystemInfo?.GetServiceTag();
            string uuid = factory?.SystemInfo?.GetMotherboardPPID(); ;
            string bios_platform_id = factory?.SystemInfo?.GetBiosPlatformID();

            LogWrapper.Logger.FatalIf(!string.IsNullOrWhiteSpace(st), "get s1 failed!");
            LogWrapper.Logger.FatalIf(!string.IsNullOrWhiteSpace(uuid), "get s2 failed!");
            LogWrapper.Logger.FatalIf(!string.IsNullOrWhiteSpace(bios_platform_id), "get s3 failed!");

            if (_seed1 == null && _seed2 == null && _seed3 == null)
            {
                // A null value from the factory concatenates as empty, so each seed is at least
                // "s:" and never null, and ConvertSeed does not reject it.
                _seed1 = _cipher_seeds_prefix + st;
                _seed2 = _cipher_seeds_prefix + uuid;
                _seed3 = _cipher_seeds_prefix + bios_platform_id;
            }
            else
            {
                LogWrapper.Logger.Fatal("Seeds were set already. They can't be overridden now!");
            }
        }

    }

    public class MBoxCipherStatic
    {
        // 用户名与密文的间隔符
        const string User_Name_Cipher_Separator = "<SEPARATOR_PLACEHOLDER>";

        public static byte[] GenerateSosCredential(string name, string cipher, string salt)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            string cipher2 = string.Empty;
            if (cipher != null)
            {
                cipher2 = cipher;
            }
            // A null or blank name gives null, and a null secret counts as empty. The name is
            // uppercased, so "bob" and "BOB" give the same 32-byte hash of name, separator, secret
            // and salt joined into one UTF-8 string.
            return CryptoUtils.GenerateSHA256Hash(Encoding.UTF8.GetBytes(name.ToUpper() + User_Name_Cipher_Separator + cipher2 + salt));
        }
    }
}
