/*
 * Serves as the base for the ciphers: derived classes override Encrypt(byte[]) and
 * Decrypt(byte[]), and the other members here build on those two. Strings travel as UTF-8 bytes
 * through Encrypt and then to Base64, and DecryptFromString runs the reverse. Files are read whole
 * into memory, passed through the same byte methods and written to a new file. A signature is the
 * encrypted SHA-256 digest of a string or file; VerifySignature decrypts a Base64 signature and
 * compares it with a fresh digest of the file. Failures show up as null results or false rather
 * than exceptions.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace CryptoUtilities
{
    public abstract class BaseCipher
    {
        /// <summary>
        /// Largest plaintext file EncryptFile accepts: 8388608 = 8 × 1024 × 1024 bytes.
        /// </summary>
        protected static long Max_File_Encrypt = 8388608;

        /// <summary>
        /// Adds 16 bytes, one AES block, which is the most PKCS7 padding adds: an 8388608-byte file
        /// encrypts to 8388624 bytes, and DecryptFile must still accept that.
        /// </summary>
        protected static long Max_File_Decrypt = Max_File_Encrypt + 16;

        #region for byte[]

        /// <summary>
        /// 对byte数组加密
        /// </summary>
        /// <param name="sourceBytes"></param>
        /// <returns></returns>
        public virtual Byte[] Encrypt(Byte[] sourceBytes)
        {
            // Fallback used when a derived class does not override the byte-array method; the
            // string, file and signature helpers then receive null.
            LogWrapper.Logger.Error("BaseCipher.Encrypt Fail: Please implement it in derived classes");
            return null;
        }

        #endregion for byte[]

        #region for string

        /// <summary>
        /// 对字符串加密
        /// </summary>
        /// <param name="sourceContent"></param>
        /// <returns></returns>
        public virtual Byte[] Encrypt(String sourceContent)
        {
            Byte[] content = null;
            Byte[] toBase64 = null;
            // Null, empty and whitespace-only strings return null, so "   " is never encrypted.
            if (string.IsNullOrWhiteSpace(sourceContent))
            {
                return null;
            }

            try
            {
                content = Encoding.UTF8.GetBytes(sourceContent);
                // The byte[] argument selects the virtual byte-array overload, so this call
                // dispatches to the derived cipher.
                toBase64 = Encrypt(content);
            }
            catch (Exception exception)
            {
                // Failures from encoding or from the derived Encrypt are logged, and toBase64
                // stays null.
                LogWrapper.Logger.Error("The string encryption failed! Exception:" + exception.Message);
            }

            return toBase64;
        }

        /// <summary>
        /// 加密字符串
        /// </summary>
        /// <param name="dataString"></param>
        /// <returns></returns>
        public string EncryptToString(string dataString)
        {
            // 检查字符串是否为空，如果是则返回
            if (string.IsNullOrWhiteSpace(dataString))
            {
                return null;
            }

            // Calls the virtual string overload, which a derived class may replace.
            byte[] cipherBytes = Encrypt(dataString);

            //转成对应的Base64字符串后返回，确保用于传输时不受传输过程的影响
            if (cipherBytes != null)
            {
                // Base64 keeps the ciphertext as printable text; DecryptFromString expects exactly
                // this form.
                return Convert.ToBase64String(cipherBytes);
            }
            return null;
        }

        /// <summary>
        /// 以流的方式加密文件
        /// </summary>
        /// <param name="srcFile"></param>
        /// <param name="dstFile"></param>
        /// <returns></returns>
        public bool EncryptFile(string srcFile, string dstFile)
        {
            bool result = false;

            // A missing source file returns false without logging.
            if (!File.Exists(srcFile))
            {
                return result;
            }

            FileStream fsRead = null;

            try
            {
                //打开源文件
                fsRead = new FileStream(srcFile, FileMode.Open, FileAccess.Read);

                //判断文件长度是否超过限制
                if (fsRead.Length > Max_File_Encrypt)
                {
                    // Early returns inside the try still pass through finally, which closes the
                    // open source stream.
                    LogWrapper.Logger.Error("The size of the encrypted file exceeds the encrypted file size threshold!");
                    return false;
                }


                //将文件读入内存
                byte[] streamPlainFile = new byte[fsRead.Length];

                // The whole file is read into one array whose size is the stream length.
                fsRead.Read(streamPlainFile, 0, streamPlainFile.Length);

                // The source is closed and the variable reset before the same variable is reused
                // for the destination stream.
                fsRead.Close();
                fsRead = null;

                //加密文件
                Byte[] streamEncryptFile = Encrypt(streamPlainFile);

                //创建目标文件
                if (streamEncryptFile != null)
                {
                    // An existing destination is deleted first and then recreated empty by
                    // FileMode.Create.
                    if (File.Exists(dstFile))
                    {
                        File.Delete(dstFile);
                    }

                    //写入加密后的文件
                    fsRead = new FileStream(dstFile, FileMode.Create, FileAccess.ReadWrite);

                    fsRead.Write(streamEncryptFile, 0, streamEncryptFile.Length);
                }
                else
                {
                    LogWrapper.Logger.Warn("EncryptFile()  failed, file:" + srcFile);
                }

                if (fsRead != null)
                {
                    fsRead.Close();
                    fsRead = null;
                }

                result = true;
            }
            catch (Exception exception)
            {
                LogWrapper.Logger.Error("EncryptFile() exceptions:" + exception);
            }
            finally
            {
                // Closing may throw again; that error is only logged, so the method still returns
                // its result.
                try
                {
                    if (fsRead != null)
                    {
                        fsRead.Close();
                        fsRead = null;
                    }
                }
                catch (Exception exception)
                {
                    LogWrapper.Logger.Error("close file error" + exception);
                }
            }

            return result;
        }

        #endregion for string

        #region for file

        /// <summary>
        /// 解密byte数组
        /// </summary>
        /// <param name="encryptorByte"></param>
        /// <returns></returns>
        public virtual Byte[] Decrypt(Byte[] encryptorByte)
        {
            // Fallback used when a derived class does not override decryption; DecryptFromString,
            // DecryptFile and VerifySignature then see null.
            LogWrapper.Logger.Error("BaseCipher.Dncrypt Fail: Please implement it in derived classes");
            return null;
        }

        #endregion for file

        /// <summary>
        /// 解密字符串
        /// </summary>
        /// <param name="dataString"></param>
        /// <returns></returns>
        public string DecryptFromString(string dataString)
        {
            //检查字符串是否为空，如果是则返回
            if (string.IsNullOrWhiteSpace(dataString) == true)
            {
                // Null, empty and whitespace-only input is logged and yields null.
                LogWrapper.Logger.Error("BaseCipher.Dncrypt Fail: dataString is null");
                return null;
            }

            string outputString = null;
            Byte[] bytes = null;
            Byte[] outbytes = null;
            try
            {
                //将从Base64转成对应的字符，本来应该是得到byte[] 数组，此处做了优化，直接得到的byte[] 数组本系统不需要，就转了字符串
                bytes = Convert.FromBase64String(dataString);
                // Decrypt returns null on failure, in which case outputString stays null.
                outbytes = Decrypt(bytes);
                if (outbytes != null)
                {
                    // Treats the plaintext as UTF-8, which is how Encrypt(String) encoded it.
                    outputString = Encoding.UTF8.GetString(outbytes);
                }
            }
            catch (System.FormatException e_formt)
            {
                // Invalid Base64 lands here; each catch only logs, so every failure path returns
                // null.
                LogWrapper.Logger.Error("The length of " + dataString + " (ignoring spaces) is not a multiple of 0 or 4! FormatException:" + e_formt.Message);
            }
            catch (System.ArgumentException e_arg)
            {
                LogWrapper.Logger.Error(String.Format("The byte {0} contains invalid Unicode code points! ArgumentException:{1}", outbytes, e_arg.Message));
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("The string " + dataString + " decryption failed! Exception:" + ex.Message);
            }

            return outputString;
        }

        /// <summary>
        /// 以流的方式解密文件
        /// </summary>
        /// <param name="srcFile"></param>
        /// <param name="dstFile"></param>
        /// <returns></returns>
        public bool DecryptFile(string srcFile, string dstFile)
        {
            bool result = false;

            if (!File.Exists(srcFile))

            {
                return result;
            }

            FileStream fsRead = null;

            try
            {

                //打开源文件

                fsRead = new FileStream(srcFile, FileMode.Open, FileAccess.Read);



                //判断文件长度是否超过限制

                if (fsRead.Length > Max_File_Encrypt && fsRead.Length != Max_File_Decrypt /*判断有些加密后的文件长度与解密限制空间完全一直，不作删除操作*/)
                {
                    // Files up to Max_File_Encrypt pass, and a file exactly Max_File_Decrypt long
                    // also passes; for example, 8388620 bytes is rejected but 8388624 is accepted.
                    LogWrapper.Logger.Error("The size of the decrypted file exceeds the decrypted file size threshold!");
                    return false;
                }



                //将文件读入内存

                byte[] streamEncryptFile = new byte[fsRead.Length];


                // The whole encrypted file is held in memory at once.
                fsRead.Read(streamEncryptFile, 0, streamEncryptFile.Length);


                fsRead.Close();
                fsRead = null;


                //解密文件

                Byte[] streamDecryptFile = Decrypt(streamEncryptFile);



                // A null from Decrypt means decryption failed; the method returns false and leaves
                // any existing destination untouched, since deletion happens only inside this
                // branch.
                if (streamDecryptFile != null)
                {
                    // 创建目标文件
                    if (File.Exists(dstFile))
                    {
                        File.Delete(dstFile);
                    }

                    //写入解密后的文件
                    fsRead = new FileStream(dstFile, FileMode.Create, FileAccess.ReadWrite);
                    fsRead.Write(streamDecryptFile, 0, streamDecryptFile.Length);
                }
                else
                {
                    LogWrapper.Logger.Warn("DecryptFile()  failed, file:" + srcFile);
                    return false;
                }

                if (fsRead != null)
                {
                    fsRead.Close();
                    fsRead = null;
                }

                result = true;
            }
            catch (Exception exception)
            {
                LogWrapper.Logger.Error("DecryptFile() exceptions:" + exception);
            }
            finally
            {
                try
                {
                    if (fsRead != null)
                    {
                        fsRead.Close();
                        fsRead = null;
                    }
                }
                catch (Exception exception)
                {
                    LogWrapper.Logger.Error("close file error" + exception);
                }
            }

            return result;
        }

        /// <summary>
        /// 签名字符串
        /// </summary>
        /// <param name="inputString"></param>
        /// <returns></returns>
        public virtual byte[] GetSignature(string inputString)
        {
            // The signature is the derived cipher's encryption of the 32-byte SHA-256 digest of
            // the UTF-8 string; with AlgorithemicCipher that gives 48 bytes, which is 32 plus one
            // full padding block.
            byte[] sha256Bytes = CryptoUtils.GenerateSHA256Hash(UTF8Encoding.UTF8.GetBytes(inputString));
            return Encrypt(sha256Bytes);
        }

        public virtual string GetSignatureAsString(string inputString)
        {
            byte[] outputBytes = this.GetSignature(inputString);
            // 48 signature bytes become a 64-character Base64 string.
            return Convert.ToBase64String(outputBytes);
        }
        /// <summary>
        /// 计算文件的签名，此处的签名计算中采用了安全哈希算法
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public virtual byte[] GetSignatureOfFile(string filePath)
        {
            // A missing file is logged and returns null before any hashing.
            if (!File.Exists(filePath))
            {
                LogWrapper.Logger.Warn("BaseCipher.GetSignatureOfFile Fail: filePath doesn't exist.");
                return null;
            }

            // Hashes the file contents through CryptoUtils, which holds its shared lock while
            // reading the whole stream.
            byte[] sha256Bytes = CryptoUtils.GenerateSHA256HashFromFile(filePath);
            return Encrypt(sha256Bytes);
        }

        /// <summary>
        /// 获取指定文件的签名值（Base64字符串）
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns>签名值的Base64字符串</returns>
        public virtual string GetSignatureOfFileAsString(string filePath)
        {
            // A null from GetSignatureOfFile is passed through as null rather than encoded.
            byte[] outputBytes = this.GetSignatureOfFile(filePath);
            if (outputBytes == null)
            {
                return null;
            }
            return Convert.ToBase64String(outputBytes);
        }

        /// <summary>
        /// Checks a signature made by GetSignatureOfFileAsString with the same cipher key; a
        /// missing file, an empty signature, bad Base64 or failed decryption each give false.
        /// </summary>
        public virtual bool VerifySignature(string filePath, string signature)
        {
            if (!System.IO.File.Exists(filePath))
            {
                LogWrapper.Logger.Error("BaseCipher.VerifySignature Fail: filePath doesn't exist.");
                return false;
            }
            if (string.IsNullOrEmpty(signature))
            {
                LogWrapper.Logger.Error("BaseCipher.VerifySignature Fail: fileSignatureStr is null");
                return false;
            }

            // Freshly computed digest of the current file contents; any change to the file after
            // signing changes these 32 bytes.
            byte[] fileSeq = CryptoUtils.GenerateSHA256HashFromFile(filePath);
            byte[] fileSignature = null;
            try
            {
                fileSignature = Convert.FromBase64String(signature);
            }
            catch
            {
                LogWrapper.Logger.Error("BaseCipher.VerifySignature Fail: fileSignatureStr can't Convert.FromBase64String");
                return false;
            }

            // Decryption must recover the exact digest: SequenceEqual below compares element by
            // element, so the lengths and every byte must match.
            byte[] decryptOut = this.Decrypt(fileSignature);


            // 检测文件签名与文件散列值是否相等
            if (decryptOut == null)
            {
                return false;
            }

            // 返回签名和散列值判定结果
            return decryptOut.AsQueryable().SequenceEqual(fileSeq);
        }

    }
}
