/*
 * Static helpers convert between text or bytes and Base64, and pass a file through a crypto
 * transform supplied by the caller. The string helpers use UTF-8, return null for empty input and
 * log errors instead of throwing. The byte helpers return null for null or empty input but let
 * format errors reach the caller.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace utilities
{
    public class Base64Utils
    {
        /// <summary>
        /// Returns null for blank input, invalid Base64 or any failure; for example, "aGk=" decodes
        /// to "hi".
        /// </summary>
        public static string DecodeBase64Data(string base64EncodedData)
        {
            string result = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(base64EncodedData))
                {
                    byte[] decodedBytes = Convert.FromBase64String(base64EncodedData);  // base64 decode
                    if (decodedBytes != null)
                    {
                        result = Encoding.UTF8.GetString(decodedBytes);
                    }
                }
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Fatal("SecureCipher.DecodeBase64Data failed with " + e.ToString());
            }
            return result;
        }

        public static string EncodeBase64String(string data)
        {
            string result = null;
          
            try
            {
                // Returns null for null or empty input; for example, "hi" encodes to "aGk=".
                if(!string.IsNullOrEmpty(data))
                {
                    byte[] tmpBytes = Encoding.UTF8.GetBytes(data);
                    if (tmpBytes != null)
                    {
                        result = Convert.ToBase64String(tmpBytes);
                    }
                }
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Fatal("SecureCipher.EncodeBase64Data failed with " + e.ToString());
            }
            return result;
        }

        /// <summary>
        /// Returns the Base64 text as UTF-8 bytes, so {0x68,0x69} becomes the bytes of "aGk=";
        /// returns null for null or empty input.
        /// </summary>
        public static byte[] EncodeBase64Bytes(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }

            byte[] result = null;
            string strResult = Convert.ToBase64String(data);
            if (strResult != null)
            {
                result = Encoding.UTF8.GetBytes(strResult);
            }

            return result;
        }

        public static byte[] DecodeBase64Bytes(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }

            // Invalid Base64 throws FormatException to the caller, because this method has no
            // catch.
            return Convert.FromBase64String(Encoding.UTF8.GetString(data));
        }

        /// <summary>
        /// The output file is created or truncated before the input is opened, so a missing input
        /// file can leave an empty or partial output. Disposing the CryptoStream flushes the final
        /// block of the transform, for example ToBase64Transform or FromBase64Transform. Errors are
        /// logged as warnings and are not rethrown.
        /// </summary>
        public static void EncodeOrDecodeBase64File(string filein, string fileout, ICryptoTransform transform)
        {
            try
            {
                using (var fileStreamOut = File.Open(fileout, FileMode.Create))
                {
                    using (var cStream = new CryptoStream(fileStreamOut, transform, CryptoStreamMode.Write))
                    {
                        using (var fileStreamIn = File.Open(filein, FileMode.Open))
                        {
                            fileStreamIn.CopyTo(cStream);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Warn("EncodeOrDecodeBase64File failed with " + e.ToString());
            }
        }
    }
}
