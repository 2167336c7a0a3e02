/*
 * Keeps the mailbox in a file at the destination's FullFilePath, implementing the same Storage
 * hooks as the flash variant. Reads return null when the file is missing or cannot be read. Writes
 * above a 12 KiB limit are rejected, and accepted ones recreate the file from scratch. CanWrite
 * always allows writing. Reset deletes the file under a private lock and treats a missing file as
 * already reset.
 */
using System;
using System.IO;
using System.Linq;

namespace Mailbox
{
    class LocalFileStorage : Storage
    {
        private LocalFileStorageDestination _dest;
        /// <summary>
        /// Within this class, only Reset takes this lock.
        /// </summary>
        private object _fileLock = new object();
        /// <summary>
        /// 12 * 1024 = 12288 bytes is the largest payload SaveTo accepts and the size above which
        /// GetBytes logs an error.
        /// </summary>
        private const int MaxLocalFileLength = 1024 * 12;

        public LocalFileStorage(LocalFileStorageDestination dest)
        {
            LogWrapper.Logger.Info($"LocalFileStorage constructor dest:{dest}, FullFilePath:{dest.FullFilePath}");
            _dest = dest;
        }

        protected override byte[] GetBytes()
        {
            LogWrapper.Logger.Info($"LocalFileStorage.GetBytes() FullFilePath:{this._dest.FullFilePath}, existed:{File.Exists(this._dest.FullFilePath)}");
            byte[] bytes;

            if (!File.Exists(this._dest.FullFilePath))
            {
                LogWrapper.Logger.Warn($"LocalFileStorage.GetBytes() File doesn't existed!");
                bytes = null;
            }
            else
            {
                // Check length in bytes and log if exceeded.
                try
                {
                    bytes = File.ReadAllBytes(_dest.FullFilePath);
                    // An oversized file is still returned in full; here the limit only produces a
                    // log entry.
                    if (bytes.Length > MaxLocalFileLength)
                    {
                        LogWrapper.Logger.Error($"LocalFileStorage.GetBytes() bytes.Length({bytes.Length}), exceeds maximum({MaxLocalFileLength}) !");
                    }
                }
                catch (Exception ex)
                {
                    LogWrapper.Logger.Error($"LocalFileStorage.GetBytes() File.ReadAllBytes unknown exception! File:{this._dest.FullFilePath}, exception:{ex}");
                    // Read errors collapse to null, the same result as a missing file, so callers
                    // cannot tell the two apart.
                    bytes = null;
                }
            }

            LogWrapper.Logger.Info($"LocalFileStorage.GetBytes() returned. bytes.Count():{bytes?.Count()}");
            return bytes;
        }

        protected override Results SaveTo(byte[] bytes)
        {
            if (_dest == null)
            {
                LogWrapper.Logger.Error($"LocalFileStorage.SaveTo failed since _dest is null.(null == _dest)={(null == _dest)}");
                return Results.Failure;
            }

            if (bytes == null)
            {
                LogWrapper.Logger.Error($"LocalFileStorage.SaveTo(). input bytes is null!");
                return Results.BadParameter;
            }

            // A 12288-byte array is accepted, while 12289 returns Overflow and leaves the existing
            // file untouched.
            if (bytes.Length > MaxLocalFileLength)
            {
                LogWrapper.Logger.Warn($"LocalFileStorage.SaveTo() size overflowed! Data:{bytes.Length}, Limit:{MaxLocalFileLength}");
                return Results.Overflow;
            }

            var result = Results.Failure;
            LogWrapper.Logger.Info($"LocalFileStorage.SaveTo(). BinaryWriter. bytes len:{bytes?.Length.ToString() ?? "null"}");
            // FileMode.Create truncates any existing file, so it ends up holding exactly the new
            // bytes; exceptions from opening or writing are not caught here and reach the caller.
            using (BinaryWriter bw = new BinaryWriter(new FileStream(_dest.FullFilePath, FileMode.Create)))
            {
                bw.Write(bytes);
                LogWrapper.Logger.Info( $"LocalFileStorage.SaveTo(). bw.Write succeeded.");
                result = Results.Success;
            }

            return result;
        }

        protected override bool CanWrite(byte[] bytes)
        {
            // Local files have no SecureNo check, so every write is permitted.
            return true;
        }

        public override Results Reset(bool forceReset = false)
        {
            LogWrapper.Logger.Info($"LocalFileStorage.Reset(): forceReset={forceReset}");
            // Starting at Success means a file that does not exist counts as a successful reset;
            // forceReset is only logged.
            Results result = Results.Success;

            lock (_fileLock)
            {
                if (File.Exists(this._dest.FullFilePath))
                {
                    try
                    {
                        File.Delete(this._dest.FullFilePath);
                    }
                    catch (Exception ex)
                    {
                        // A failed delete, for example from a locked or read-only file, leaves the
                        // old data in place and reports Failure.
                        result = Results.Failure;
                        LogWrapper.Logger.Error($"Failed when try to Reset mailbox data in local file:{this._dest.FullFilePath}, Exception:{ex}");
                    }
                }
            }

            return result;
        }
    }
}
