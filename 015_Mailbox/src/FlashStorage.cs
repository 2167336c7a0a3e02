/*
 * Backs the mailbox with device flash reached through the DiagDriverBridge singleton, overriding
 * the Storage hooks for reading, writing and resetting. GetBytes passes on whatever the bridge
 * reads, null included, without checking it. SaveTo checks the payload against the size the bridge
 * reports before dumping it to flash. Reset erases the flash mailbox unless a SecureNo check on
 * the current contents throws InvalidSecureNoException, or unconditionally when forced.
 */
using System;
using System.Linq;

namespace Mailbox
{
    class FlashStorage : Storage
    {
        private FlashStorageDestination _dest;

        public FlashStorage(FlashStorageDestination dest)
        {
            LogWrapper.Logger.Info($"FlashStorage. constructor(). dest:{dest}");
            _dest = dest;
        }

        protected override byte[] GetBytes()
        {
            LogWrapper.Logger.Info($"FlashStorage.GetBytes().");
            // The result is returned as read, so a null or empty array from the driver reaches the
            // caller unchanged.
            var bytes = DiagDriverBridge.Instance.ReadMailboxFromFlash();
            LogWrapper.Logger.Info($"FlashStorage.GetBytes() returned. bytes.Count():{bytes?.Count()}");
            return bytes;
        }

        protected override Results SaveTo(byte[] bytes)
        {
            LogWrapper.Logger.Info($" FlashStorage.SaveTo(). enter bytes len:{bytes?.Length.ToString() ?? "null"}");
            Results result;

            if (bytes == null)
            {
                LogWrapper.Logger.Error($" FlashStorage.SaveTo(). input bytes is null!");
                result = Results.BadParameter;
            }
            else
            {
                var driverBridge = DiagDriverBridge.Instance;
                
                // In case of fuse blew, will get nothing from successful GetMailboxSize(out maxSize), this is expected but still we should have a check here.
                if (!driverBridge.GetMailboxSize(out var maxSize))
                {
                    // When the size query fails, nothing is written and the caller gets Failure
                    // rather than Overflow.
                    result = Results.Failure;
                }
                else if (bytes.Length > maxSize)
                {
                    LogWrapper.Logger.Warn($"FlashStorage.SaveTo() size overflowed! Data:{bytes.Length}, Limit:{maxSize}");
                    // Returns immediately instead of falling through to the shared return; for
                    // example, 4097 bytes against a limit of 4096 gives Overflow, while exactly
                    // 4096 goes on to the dump.
                    return Results.Overflow;
                }
                else
                {
                    var isSuccessful = driverBridge.TryDumpMailboxToFlash(bytes);
                    // The driver reports only success or failure, so every dump error maps to
                    // Results.Failure.
                    result = isSuccessful ? Results.Success : Results.Failure;
                    LogWrapper.Logger.Info($"FlashStorage.SaveTo() dump result {isSuccessful}");
                }
            }

            return result;
        }

        public override Results Reset(bool forceReset = false)
        {
            LogWrapper.Logger.Info($"FlashStorage.Reset(): forceReset={forceReset}");
            Results result;

            // A forced reset skips reading the current contents and the SecureNo check entirely.
            bool isToResetFlashMailbox = forceReset;
            if (!isToResetFlashMailbox)
            {
                // Defaulting to true means every outcome except InvalidSecureNoException leads to
                // the erase, whether CanWrite returns normally or throws something else; its
                // boolean result is not consulted.
                isToResetFlashMailbox = true;
                var currentBytes = GetBytes();
                try
                {
                    CanWrite(currentBytes);
                }
                catch (InvalidSecureNoException ex)
                {
                    LogWrapper.Logger.Error($"FlashStorage SecureNo check failed. Exception:{ex}");
                    isToResetFlashMailbox = false;
                }
                catch (Exception ex)
                {
                    // Other exceptions are only logged, and the reset still goes ahead.
                    LogWrapper.Logger.Error($"Unknown. Exception:{ex}");
                }
            }

            if (isToResetFlashMailbox)
            {
                var isSuccessful = DiagDriverBridge.Instance.ResetFlashMailbox();
                result = isSuccessful ? Results.Success : Results.Failure;
                LogWrapper.Logger.Info($"FlashStorage.Reset() ResetFlashMailbox: isSuccessful={isSuccessful}");
            }
            else
            {
                // AccessDenied separates a refused SecureNo check from a driver-level Failure.
                result = Results.AccessDenied;
            }

            return result;
        }

        private bool IsAccessible()
        {
            LogWrapper.Logger.Fatal("This function hadn't been realized really. Should compare access numbers that will be added by Taylor later!");
            return true;
        }
    }
}
