using System;

namespace utilities
{
    /// <summary>
    /// The suite's cipher for secrets that every machine shares (the backend credentials in the plug-in's settings): the
    /// AES cipher of CryptoUtilities with its common seeds (not bound to the machine, unlike MBoxCipher).
    /// </summary>
    public class CommonCipher : CryptoUtilities.AlgorithemicCipher
    {
        private static readonly Lazy<CommonCipher> Instance = new Lazy<CommonCipher>(() => new CommonCipher());

        private CommonCipher()
        {
        }

        public static CommonCipher GetInstance() => Instance.Value;

        /// <summary>The text that the base64 data encrypts; null when it can't be decrypted.</summary>
        public string DecryptBase64EncodedData(string data) => DecryptFromString(data);
    }
}
