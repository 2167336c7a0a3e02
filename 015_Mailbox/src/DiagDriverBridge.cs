/*
 * Exposes BIOS mailbox flash storage and a set of BIOS settings and system-info queries through
 * one lazily created object, serializing each hardware call through a named OS mutex so that other
 * threads or processes opening the same name wait as well. The Instance getter builds the object,
 * runs Initialize on the shared factory, and then detects BIOS Excalibur capability once, caching
 * the result. The mailbox read, write and reset methods check that cached flag before touching
 * flash. Mailbox storage is SOSNumPages pages of SOSPageSize bytes starting at page index
 * SOSPageIdxMin, and writes go either sequentially from the first page or only to pages that
 * differ from what flash currently holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Linq.Expressions;
using System.Threading;
using System.IO;

using NativeWrapper;
using utilities;

namespace Mailbox
{
    /// <summary>
    /// Holds the mailbox and BIOS helpers, all of which share the static mutex and the factory
    /// obtained in the constructor.
    /// </summary>
    public class DiagDriverBridge
    {
        /// <summary>
        /// Name of the system-wide mutex, so the lock is shared by name rather than by this
        /// process's memory.
        /// </summary>
        private const string MutexGUID = "{67798495-57AF-4399-9E11-816916690FED}";
        /// <summary>
        /// Created unowned; static, so every caller in the process takes the same OS mutex before
        /// talking to the BIOS interop.
        /// </summary>
        private static Mutex _mut = new Mutex(false, MutexGUID);
        private static DiagDriverBridge _instance = null;
        /// <summary>
        /// Monitor lock used only to guard creation of the single instance; hardware calls use _mut
        /// instead.
        /// </summary>
        private static readonly System.Object _mutex = new object();
        /// <summary>
        /// Static flag written only by Initialize from its own result, so a failed attempt leaves
        /// it false and a later Initialize call tries again.
        /// </summary>
        private static bool _initialized = false;
        /// <summary>
        /// Read by Initialize; because Instance calls Initialize only once and later calls return
        /// early, SetSupportWMI only takes effect if it runs before the first Instance access.
        /// </summary>
        private static bool _supportWMI = true;
        /// <summary>
        /// Lower bound for page size times page count; for example 512-byte pages times 4 pages
        /// gives 2048, which GetMailboxSize rejects.
        /// </summary>
        private const int min_mailbox_storage_bytes = 4096;
        private SystemHelper.SystemHelperFactory factory;

        public static void SetSupportWMI(bool supported)
        {
            _supportWMI = supported;
        }
        
        /// <summary>
        /// Reapplies the WMI choice directly on the factory without changing _supportWMI or
        /// _initialized, and reports true even when the factory is null.
        /// </summary>
        public bool ResetSupportWMI(bool supportWMI)
        {
            LogWrapper.Logger.Debug("DiagDriverBridge.ResetSupportWmi enter");
            if (null != factory)
                factory.InitWmiInterop(supportWMI);
            return true;
        }
   

        public bool Initialized { get { return _initialized; } }

        /// <summary>
        /// Protected so callers go through Instance; it only captures the factory singleton, and no
        /// hardware work happens until Initialize runs.
        /// </summary>
        protected DiagDriverBridge()
        {
            factory = SystemHelper.SystemHelperFactory.Instance;
        }

        /// <summary>
        /// Double-checked creation: the first null test avoids taking the lock on later calls, and
        /// the second test inside the lock stops two racing threads from both building and
        /// initializing an instance.
        /// </summary>
        public static DiagDriverBridge Instance
        {
            get
            {
                LogWrapper.Logger.Debug("DiagDriverBridge.Instance enter");
                if (_instance == null)
                {
                    lock (_mutex)
                    {
                        if (_instance == null)

                        {
                            LogWrapper.Logger.Debug("DiagDriverBridge.Instance before new DiagDriverBridge()");
                            // The instance is assigned before Initialize and detection run, so a
                            // thread that passes the outer null check at this moment can get an
                            // object whose capability flag is still false.
                            _instance = (new DiagDriverBridge());

                            LogWrapper.Logger.Debug("DiagDriverBridge.Instance before Initialize");
                            _instance.Initialize();

                            // Runs whether or not Initialize succeeded; if detection throws, the
                            // flag stays false and every mailbox operation refuses to run.
                            _instance.DetectBIOSExcaliburCapability();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Queries platform ID and BIOS version only to put them in the log, and stores the SMBIOS
        /// capability answer in __isExcaliburCapableBIOS. Any exception is logged and the flag is
        /// forced to false.
        /// </summary>
        private void DetectBIOSExcaliburCapability()
        {
            string platformId = string.Empty;
            string biosVersion = string.Empty;
            try
            {
                // Acquired inside the try so the finally releases it on every path.
                _mut.WaitOne();

                // Retrieve current platform ID and BIOS version.
                platformId = utilities.SMbios_utils.getPlatformID();
                biosVersion = factory?.SystemInfo?.GetBiosVersion();

                this.__isExcaliburCapableBIOS = SMbios_utils.isExcaliburCapableBIOS(NativeWrapper.WinAPI.Provider.RSMB, 0);
                if (!this.__isExcaliburCapableBIOS)
                {
                    LogWrapper.Logger.Warn("Current BIOS (version: " + (biosVersion ?? String.Empty) +
                        ") of current platform (platform ID: " + (platformId ?? String.Empty) + ") is NOT Excalibur capable!");
                }
                else
                {
                    LogWrapper.Logger.Info("Current BIOS (version: " + (biosVersion ?? String.Empty) +
                        ") of current platform (platform ID: " + (platformId ?? String.Empty) + ") is Excalibur capable.");
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(string.Format(@"Failed to detect BIOS Excalibur capability due to exception: {0}", ex));
                this.__isExcaliburCapableBIOS = false;
            }
            finally
            {
                _mut.ReleaseMutex();
            }
        }

        /// <summary>
        /// Cached capability answer, false until DetectBIOSExcaliburCapability has run;
        /// ReadMailboxFromFlash, TryDumpMailboxToFlash and ResetFlashMailbox all return early while
        /// it is false.
        /// </summary>
        bool __isExcaliburCapableBIOS = false;

        /// <summary>
        /// Check whether current platform BIOS support Excalibur
        /// </summary>
        public bool IsExcaliburCapableBIOS { get { return __isExcaliburCapableBIOS; } }

        /// <summary>
        /// Calls the factory initializer once under the mutex and records the outcome in
        /// _initialized. Exceptions are logged and turned into a false return, so callers must
        /// check the result rather than expect a throw.
        /// </summary>
        public bool Initialize()
        {
            LogWrapper.Logger.Debug("DiagDriverBridge.Initialize enter. Initialized:"
                + Initialized.ToString() + ", supportWMI:" + _supportWMI.ToString());
            // Already initialized: skip the factory call and the mutex entirely.
            if (Initialized)
            {
                return true;
            }

            bool bInitializeResult = false;

            // Taken before the try, so the finally below only releases a mutex this thread
            // actually holds.
            _mut.WaitOne();
            LogWrapper.Logger.Debug("DiagDriverBridge.Initialize after _mut.WaitOne()");

            try
            {
                factory.Initializer(_supportWMI);
                LogWrapper.Logger.Debug("DiagDriverBridge.Initialize after factory.Initializer()");
                bInitializeResult = true;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(string.Format(@"DATokenViewer Main Exception: '{0}'", ex.ToString()));
            }
            finally
            {
                // Set in finally so the static flag mirrors the outcome whether the initializer
                // returned or threw.
                _initialized = bInitializeResult;
                _mut.ReleaseMutex();
            }

            LogWrapper.Logger.Debug("Dump Logger. for SystemHelperFactory: " + SystemHelper.SystemHelperFactory.GetLogMsg());
            LogWrapper.Logger.Debug("DiagDriverBridge.Initialize leave isSuccess:" + bInitializeResult.ToString());
            return bInitializeResult;
        }

        public void Cleanup()
        {

        }

        /// <summary>
        /// Computes storage as SOSPageSize times SOSNumPages without taking the mutex. It returns
        /// false and leaves size at 0 when the interop is null or the product is below
        /// min_mailbox_storage_bytes.
        /// </summary>
        public bool GetMailboxSize(out int size)
        {
            size = 0;
            bool bGetMailboxSize = false;

            SystemHelper.TorritixBiosInterop DBInterop = factory.BiosInterop; //Not null, we already declared in SytemHelperFactory constructor

            int mailboxStorageSize = 0;
            if (null == DBInterop)
            {
                LogWrapper.Logger.Fatal("GetMailboxSize failed since DBInterop is null!");
            }
            else
            {
                // Example: 4096-byte pages times 2 pages gives 8192, which passes the 4096 minimum
                // and is returned through size.
                mailboxStorageSize = DBInterop.SOSPageSize * DBInterop.SOSNumPages;

                if (min_mailbox_storage_bytes > mailboxStorageSize)
                {
                    LogWrapper.Logger.Fatal("GetMailboxSize failed for illegal size info: page size:"
                        + DBInterop.SOSPageSize.ToString() + ". num of pages:" + DBInterop.SOSNumPages.ToString());
                }
                else
                {
                    size = mailboxStorageSize;
                    bGetMailboxSize = true;
                    LogWrapper.Logger.Debug("GetMailboxSize succeeded! Size:" + mailboxStorageSize.ToString());
                }
            }

            return bGetMailboxSize;
        }

        /// <summary>
        /// Reads every mailbox page in order and concatenates the non-empty ones. Because skipped
        /// pages leave no gap, later data shifts forward. It returns null when the BIOS is not
        /// capable or when any exception occurs, and an empty array if every page came back empty.
        /// </summary>
        public byte[] ReadMailboxFromFlash()
        {
            byte[] ret = null;

            SystemHelper.TorritixBiosInterop DBInterop = factory.BiosInterop;
            _mut.WaitOne();
            try
            {
                if (!this.__isExcaliburCapableBIOS)
                {
                    LogWrapper.Logger.Warn("Cannot read mail box data on current platform becdause its current BIOS does not support Excalibur!");
                    return null;
                }

                // The constructor argument is only the initial capacity; the stream grows as pages
                // are written, and ToArray returns just the bytes written.
                using (MemoryStream myData = new MemoryStream(DBInterop.SOSPageSize * DBInterop.SOSNumPages * 2))
                {
                    // Example: SOSPageIdxMin 10 and SOSNumPages 4 read pages 10, 11, 12 and 13.
                    // The bound is computed as an int, and the ushort counter is compared against
                    // it.
                    for (ushort ii = DBInterop.SOSPageIdxMin; ii < DBInterop.SOSPageIdxMin + DBInterop.SOSNumPages; ++ii)
                    {
                        byte[] p = null;

                        p = DBInterop.GetSOSMailboxPage(ii);

                        if (p == null || p.Length == 0)
                        {
                            // ignore invalid data page
                            // its a protection measure to deal with chipset maker's lack of attention
                            // trust but verify
                            continue;
                        }

                        // Each page is appended at its full returned length, so the result length
                        // is the sum of all non-empty page lengths.
                        myData.Write(p, 0, p.Length); // This should _not_ adjust length by the value returned from GetSOSMailboxPage, since each page should be equal size. The arguable exception is at the end of a file but we write the entire page buffer anyway.
                    }

                    ret = myData.ToArray();
                }
            }
            catch (Exception e)
            {
                ret = null;
                LogWrapper.Logger.Error(string.Format(@"ReadMailboxFromFlash: Exception occurs while Reading Mailbox. Detail:" + e.ToString()));
            }
            finally
            {
                _mut.ReleaseMutex();
            }

            return ret;
        }

        /// <summary>
        /// Note: only writing to flash storage. NO NAND WRITE POLICY APPLIES
        /// </summary>
        private bool DumpMailboxToFlash(byte[] data)
        {

            // Writes the buffer sequentially from SOSPageIdxMin without comparing it to current
            // flash or checking the capability flag, so the caller must do that check, as
            // ResetFlashMailbox does. Validation and padding happen before the mutex is taken.
            LogWrapper.Logger.Debug("DumpMailboxToFlash: Begin to verify mailbox data and prepare makeup data to dump.");
            SystemHelper.TorritixBiosInterop DBInterop = factory.BiosInterop; //hNot null, we already declared in SytemHelperFactory constructor

            int mailboxStorageSize = DBInterop.SOSPageSize * DBInterop.SOSNumPages;
            // Rejects null, empty and anything larger than the whole storage; a buffer exactly
            // equal to the storage size passes.
            if ((null == data) || data.Count() <= 0 || (data.Count() > mailboxStorageSize))
            {
                LogWrapper.Logger.Error("DumpMailboxToFlash: Invalid 'data' parameter");
                return false;
            }

            byte[] dataToWrite = data;
            int dataMailboxSize = data.Count();
            // Shorter input is copied into a zero-filled buffer of full storage size. For example,
            // 5000 bytes into 8192 leaves 3192 trailing zeros.
            if ((mailboxStorageSize - dataMailboxSize) != 0)
            {
                dataToWrite = new byte[mailboxStorageSize];
                data.CopyTo(dataToWrite, 0);
            }

            // Page count comes from the unpadded length, so padding only fills out the last page.
            // For example, 5000 bytes with 4096-byte pages gives ceil(1.22) = 2 pages.
            int numOfMailboxPagesToWrite = (int)Math.Ceiling(data.Length / (DBInterop.SOSPageSize * 1.0));
            LogWrapper.Logger.Debug("DumpMailboxToFlash: Completed verification and preparation on mailbox data to dump.");

            _mut.WaitOne();
            try
            {
                LogWrapper.Logger.Info(string.Format("DumpMailboxToFlash: Begin to dump mailbox data: {0} bytes, target flash storage capacity: {1} bytes.",
                                        dataToWrite.Length, mailboxStorageSize));
                using (MemoryStream myData = new MemoryStream(dataToWrite))
                {
                    ushort currentPageToWrite = DBInterop.SOSPageIdxMin;
                    byte[] currentPage = new byte[DBInterop.SOSPageSize];
                    do
                    {
                        // Zeroing before each read keeps bytes from the previous page out of the
                        // buffer when a read returns fewer bytes than a full page.
                        Array.Clear(currentPage, 0, currentPage.Length); //assure that every page has data of 0 at last

                        // A zero-byte read means the stream is exhausted, which ends the loop
                        // before the page count is reached.
                        if (myData.Read(currentPage, 0, currentPage.Length) == 0)
                        {
                            break;
                        }

                        DBInterop.SetSOSMailboxPage(currentPageToWrite, currentPage);
                        // The do-while condition stops once the counter equals SOSPageIdxMin plus
                        // the computed page count, so in the 2-page example pages 10 and 11 are
                        // written.
                        currentPageToWrite += 1;

                    }
                    while (currentPageToWrite != (DBInterop.SOSPageIdxMin + numOfMailboxPagesToWrite));

                    LogWrapper.Logger.Info(string.Format("DumpMailboxToFlash: Completed flushing mailbox data successfully: {0} bytes, target flash storage capacity: {1} bytes.",
                                       dataToWrite.Length, mailboxStorageSize));
                }
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("DumpMailboxToFlash: Exception occurs while dump to flash. Detail: " + e);
                return false;
            }
            finally
            {
                _mut.ReleaseMutex();
            }

            return true;
        }

        /// <summary>
        /// Dump Mailbox data into flash, ignore nand write.
        /// Note: only writing to flash storage. NO NAND WRITE POLICY APPLIES
        /// </summary>
        public bool TryDumpMailboxToFlash(byte[] data)
        {

            // Writes only pages whose content differs from what flash holds now. It checks
            // capability and size, reads the current mailbox, computes the modified pages, waits
            // up to one minute for the mutex and then writes each changed page. The return value
            // is the mutex-wait result, forced to false on early exits and exceptions.
            bool bDumpMailboxToFlash = false;

            try
            {
                // The capability check comes first, so an incapable BIOS never reaches the flash
                // read below.
                if (!this.__isExcaliburCapableBIOS)
                {
                    LogWrapper.Logger.Warn("Cannot write data into flash mail box on current platform becdause its current BIOS does not support Excalibur!");
                    return false;
                }

                LogWrapper.Logger.Debug("TryDumpMailboxToFlash: Begin to verify mailbox data and prepare paged data to dump.");
                // Null and zero-length input are reported as a warning and return false without
                // touching flash.
                if (null == data || 0 >= data.Length)
                {
                    LogWrapper.Logger.Warn("TryDumpMailboxToFlash: no data to dump (data is empty or null)!");
                    return false;
                }

                SystemHelper.TorritixBiosInterop DBInterop = factory.BiosInterop; //Not null, we already declared in SytemHelperFactory constructor

                int mailboxStorageSize = DBInterop.SOSPageSize * DBInterop.SOSNumPages;
                // Data can be smaller than the storage but never larger; for example, with 8192
                // bytes of capacity, 8193 bytes are refused.
                if (data.Length > mailboxStorageSize)
                {
                    LogWrapper.Logger.Error("TryDumpMailboxToFlash: Too much mailbox data to dump (exceeding the capacity " + mailboxStorageSize + " bytes)!");
                    return false;
                }

                // Read through the singleton before this method waits on the mutex;
                // ReadMailboxFromFlash takes and releases _mut itself, so the comparison base is
                // read under a separate hold from the write.
                byte[] mailboxBeforesSave = Instance.ReadMailboxFromFlash();

                byte[] dataToWrite = data;

                // Padding to full size happens only when flash gave nothing back; otherwise the
                // caller's data goes to the comparison at its own length.
                if (null == mailboxBeforesSave || 0 >= mailboxBeforesSave.Length)
                {

                    LogWrapper.Logger.Info("TryDumpMailboxToFlash: no valid data in the flash mailbox!");
                    if ((mailboxStorageSize - data.Length) > 0)
                    {
                        dataToWrite = new byte[mailboxStorageSize];
                        data.CopyTo(dataToWrite, 0);
					}
                }
                
                //check modified pages in flash, write only modified pages.
                SortedDictionary<int, List<byte>> SortedModifiedPages = utilities.Utils.GetModifiedBytePages(dataToWrite, mailboxBeforesSave, DBInterop.SOSPageSize, 0);

                // Data identical to flash yields no modified pages and is reported as a failure,
                // not as a successful no-op.
                if ((null == SortedModifiedPages) || (0 >= SortedModifiedPages.Count))
                {
                    LogWrapper.Logger.Error("TryDumpMailboxToFlash: There is no modified mailbox data to dump to flash storage!"  );
                    return false;
                }

                // A changed-page count above SOSNumPages cannot fit the storage, so nothing is
                // written.
                if (SortedModifiedPages.Count > DBInterop.SOSNumPages)
                {
                    LogWrapper.Logger.Error("TryDumpMailboxToFlash: too many modified mailbox data to dump to flash storage(maximum permitted is " + 
                                      DBInterop.SOSNumPages + ") pages, actual data is " + SortedModifiedPages.Count + " pages!");
                    return false;
                }
                LogWrapper.Logger.Debug("TryDumpMailboxToFlash: Completed verification and paging on mailbox data to dump.");

                // Unlike the other methods here, which wait without limit, this write gives up
                // after one minute.
                TimeSpan timeoutForWaitMutexSignal = TimeSpan.FromMinutes(1); //one minutes timeout
                // The wait result doubles as the return value, so a timeout yields false with
                // nothing written.
                bDumpMailboxToFlash = _mut.WaitOne(timeoutForWaitMutexSignal);
                try
                {
                    if (bDumpMailboxToFlash)
                    {
                        LogWrapper.Logger.Info(string.Format("TryDumpMailboxToFlash: Begin to dump paged mailbox data: {0} pages, {1} bytes, target flash storage capacity is {2} bytes.",
                                             SortedModifiedPages.Count, (SortedModifiedPages.Count * DBInterop.SOSPageSize), mailboxStorageSize));
                        foreach (var kvp in SortedModifiedPages)
                        {
                            //prevent page idx from overflow (duplicated checking)
                            int pageIdx = DBInterop.SOSPageIdxMin + kvp.Key;
                            // Dictionary keys are page offsets, so the flash index is
                            // SOSPageIdxMin plus the key; for example, minimum 10 and key 2 give
                            // page 12. An out-of-range index returns false after any earlier pages
                            // in the loop have already been written, and the finally still
                            // releases the mutex.
                            if (pageIdx < 0 || pageIdx > ushort.MaxValue || pageIdx > DBInterop.SOSPageIdxMin + DBInterop.SOSNumPages || pageIdx < DBInterop.SOSPageIdxMin)
                            {
                                LogWrapper.Logger.Error(string.Format("TryDumpMailboxToFlash: page index {0} out of range(valid range is from {1} to {2})!", pageIdx, DBInterop.SOSPageIdxMin, (DBInterop.SOSPageIdxMin + DBInterop.SOSNumPages -1)));                                
                                return false;
                            }

                            byte[] v = kvp.Value.ToArray();                            
                            // The range check above keeps the value within ushort, so this cast
                            // does not wrap.
                            DBInterop.SetSOSMailboxPage((ushort)pageIdx, v);

                            LogWrapper.Logger.Debug(string.Format("TryDumpMailboxToFlash: mailbox data on page {0} in flash storage has been updated successfully.", pageIdx));
                        }

                        LogWrapper.Logger.Info(string.Format("TryDumpMailboxToFlash: Completed flushing mailbox data successfully: {0} pages, {1} bytes, target flash storage capacity is {2} bytes.",
                                         SortedModifiedPages.Count, (SortedModifiedPages.Count * DBInterop.SOSPageSize), mailboxStorageSize));
                    }
                    else
                    {
                        LogWrapper.Logger.Error(string.Format("TryDumpMailboxToFlash: Failed to wait the signal to write mailbox within {0} seconds!", timeoutForWaitMutexSignal.TotalSeconds));
                    }
                }
                finally {
                    // Released only when acquired, because ReleaseMutex throws if the calling
                    // thread does not own the mutex.
                    if (bDumpMailboxToFlash)
                        _mut.ReleaseMutex();
                }
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("TryDumpMailboxToFlash: Exception occurs while dumping mailbox data to flash storage, details:" + e);
                // Any exception, including one from the flash read or the page comparison, turns
                // into a false result.
                bDumpMailboxToFlash = false;
            }
            return bDumpMailboxToFlash;
        }

        /// <summary>
        /// Clears the whole mailbox by writing a zero buffer of full storage size through
        /// DumpMailboxToFlash, after checking capability and getting the size from GetMailboxSize.
        /// </summary>
        public bool ResetFlashMailbox()
        {
            if (!this.__isExcaliburCapableBIOS)
            {
                LogWrapper.Logger.Warn("Cannot reset flash mail box data on current platform becdause its current BIOS does not support Excalibur!");
                return false;
            }

            bool bResetData = false;
            
            int mailboxStorageSize = 0;

            bResetData = GetMailboxSize(out mailboxStorageSize);
            if (!bResetData)
            {
                LogWrapper.Logger.Fatal("ResetFlashMailbox failed since failed to get mailbox size!");
                return bResetData;
            }

            //initializing...
            byte[] zeros = Enumerable.Repeat<byte>(      (byte)0,                                                mailboxStorageSize).ToArray();

            // A full-size buffer makes DumpMailboxToFlash write all SOSNumPages pages; for
            // example, 8192 bytes with 4096-byte pages writes ceil(2.0) = 2 pages. The result of
            // that call is what this method returns.
            bResetData = DumpMailboxToFlash(zeros);
            LogWrapper.Logger.Info("ResetFlashMailbox succeeded!");
            return bResetData;
        }

        public bool SetOneTimeNextBoot()
        {
            return true;
        }

        /// <summary>
        /// Reads the service tag under the mutex. If the factory or SystemInfo is null, the result
        /// is null rather than the initial empty string.
        /// </summary>
        public string GetServiceTag()
        {
            string serviceTag = string.Empty;
            try
            {
                _mut.WaitOne();
                serviceTag = factory?.SystemInfo?.GetServiceTag();
            }
            catch (AbandonedMutexException aex)
            {
                LogWrapper.Logger.Error("DiagDriveBridge.GetServiceTag(): abandonedMutex exception: " + aex);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(string.Format(@"DiagDriveBridge.GetServiceTag(): Exception occurs while get service tag. Detail:" + ex.ToString()));
            }
            finally
            {
                _mut.ReleaseMutex();
            }

            return serviceTag;
        }
        public bool IsSosEnabled()
        {
            bool bSosEnabled = false;

            try
            {
                _mut.WaitOne();
                // A null factory or interop falls back to false through the null-coalescing
                // operator.
                bSosEnabled = factory?.BiosInterop?.IsSosEnabled() ?? false;
            }
            catch (AbandonedMutexException aex)
            {
                LogWrapper.Logger.Error("DiagDriveBridge.IsSosEnabled(): abandonedMutex exception: " + aex);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("DiagDriveBridge.IsSosEnabled() Exception occurs: " + ex);
            }
            finally
            {
                _mut.ReleaseMutex();
            }
            return bSosEnabled;
        }

        public bool SetSosEnabled(bool enabled)
        {
            bool bSetResult = false;
            try
            {
                _mut.WaitOne();
                bSetResult = factory?.BiosInterop?.SetSosEnabled(enabled) ?? false;
                // Logs the requested value whether or not the setter reported success.
                LogWrapper.Logger.Info("Sos status is set to:" + enabled.ToString());
            }
            catch (AbandonedMutexException aex)
            {
                LogWrapper.Logger.Error("DiagDriveBridge.SetSosEnabled(): abandonedMutex exception: " + aex);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("DiagDriveBridge.SetSosEnabled() Exception occurs: " + ex);
            }
            finally
            {
                _mut.ReleaseMutex();
            }
            return bSetResult;
        }

        public bool IsBIOSConnectEnabled()
        {
            bool bChkResult = false;
            try
            {
                _mut.WaitOne();
                // The read result is logged after the mutex is released, including the false used
                // after an exception.
                bChkResult = factory?.BiosInterop?.IsBiosConnectedEnabled() ?? false;
            }
            catch (AbandonedMutexException aex)
            {
                LogWrapper.Logger.Error("DiagDriveBridge.IsBIOSConnectEnabled(): abandonedMutex exception: " + aex);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("DiagDriveBridge.IsBIOSConnectEnabled() Exception occurs: " + ex);
            }
            finally
            {
                _mut.ReleaseMutex();
            }
            
            LogWrapper.Logger.Info("BiosConnected status is set to:" + bChkResult);

            return bChkResult;
        }

        public bool EanbleBIOSConnected(bool enabled)
        {
            bool bSetResult = false;
            try
            {
                _mut.WaitOne();
                bSetResult = factory?.BiosInterop?.SetBiosConnectedEnabled(enabled) ?? false;
                LogWrapper.Logger.Debug(bSetResult ? "SetBiosConnectedEnabled success" : "SetBiosConnectedEnabled failure");
                // Success requires both the setter's result and a read-back that matches the
                // request. For example, a setter returning true followed by a read-back of false
                // for a request of true yields false.
                bSetResult = bSetResult && ((factory?.BiosInterop?.IsBiosConnectedEnabled() ?? false) == enabled);
                
                LogWrapper.Logger.Info("BiosConnected status is set to:" + enabled.ToString());
            }
            catch (AbandonedMutexException aex)
            {
                LogWrapper.Logger.Error("DiagDriveBridge.EanbleBIOSConnected(): abandonedMutex exception: " + aex);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("DiagDriveBridge.EanbleBIOSConnected() Exception occurs: " + ex);
            }
            finally
            {
                _mut.ReleaseMutex();
            }

            return bSetResult;
        }
        public BCActivateState GetBCActivateState()
        {
            BCActivateState restult = BCActivateState.DEACTIVATE;
            try
            {
                _mut.WaitOne();
                // Null when the factory or interop is missing, in which case DEACTIVATE stays;
                // otherwise the value is converted by its number.
                var state = factory?.BiosInterop?.GetBCActivateState();
                if (state.HasValue)
                    restult = (BCActivateState)state.Value;
            }
            catch (AbandonedMutexException aex)
            {
                LogWrapper.Logger.Error("DiagDriveBridge.GetBCActivateState(): abandonedMutex exception: " + aex);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("DiagDriveBridge.GetBCActivateState(): Exception occurs: " + ex);
            }
            finally
            {
                _mut.ReleaseMutex();
            }

            return restult;
        }

        /// <summary>
        /// Numbering must line up with the SystemHelper enum, because both directions convert by
        /// numeric value.
        /// </summary>
        public enum BCActivateState { DEACTIVATE = 0, LAUNCHPAD = 1, FULL = 2 }

        public void SetBCActivateState(BCActivateState state)
        {
            try
            {
                _mut.WaitOne();
                // Converted to the SystemHelper enum by numeric value; a missing factory or
                // interop makes this a silent no-op.
                factory?.BiosInterop?.SetBCActivateState((SystemHelper.BCActivateState)state);
            }          
            catch (AbandonedMutexException aex)
            {
                LogWrapper.Logger.Error("DiagDriveBridge.SetBCActivateState(): abandonedMutex exception: " + aex);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("DiagDriveBridge.SetBCActivateState(): Exception occurs: " + ex);
            }
            finally
            {
                _mut.ReleaseMutex();
            }
        }

        public string GetBiosVersion()
        {
            string biosVersion = string.Empty;
            try
            {
                _mut.WaitOne();
                biosVersion = factory?.SystemInfo?.GetBiosVersion();
            }
            catch (AbandonedMutexException aex)
            {
                LogWrapper.Logger.Error("DiagDriveBridge.GetBiosVersion(): abandonedMutex exception: " + aex);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here, while the neighbouring methods log
                // the full exception text.
                LogWrapper.Logger.Error(string.Format(@"DiagDriveBridge.GetBiosVersion(): Exception occurs while get bios version. Detail:" + ex.Message));
            }
            finally
            {
                _mut.ReleaseMutex();          
            }
            return biosVersion;
        }

        public string GetSystemID()
        {
            string systemID = string.Empty;
            try
            {
                _mut.WaitOne();
                // The system ID returned here is the BIOS platform ID reported by SystemInfo.
                systemID = factory?.SystemInfo?.GetBiosPlatformID();
            }
            catch (AbandonedMutexException aex)
            {
                LogWrapper.Logger.Error("DiagDriveBridge.GetSystemID(): abandonedMutex exception: " + aex);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(string.Format("DiagDriveBridge.GetSystemID(): Exception occurs while get system ID. Detail:" + ex.ToString()));
            }
            finally
            {
                _mut.ReleaseMutex();
            }
            return systemID;
        }

        public string GetMotherboardPPID()
        {
            string MotherboardPPID = string.Empty;
            try
            {
                _mut.WaitOne();
                MotherboardPPID = factory?.SystemInfo?.GetMotherboardPPID();
            }
            catch (AbandonedMutexException aex)
            {
                LogWrapper.Logger.Error("DiagDriveBridge.GetMotherboardPPID(): abandonedMutex exception: " + aex);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(string.Format("DiagDriveBridge.GetMotherboardPPID(): Exception occurs while get motherboard PPID. Detail:" + ex.ToString()));
            }
            finally
            {
                _mut.ReleaseMutex();
            }
            return MotherboardPPID;
        }

        /// <summary>
        /// Boot-to-SOS support is checked first and wins even if preboot flows are also supported.
        /// Only when it is absent does Excalibur preboot support give SupportPrebootFlows; any
        /// exception leaves UnsupportedPrebootFlows.
        /// </summary>
        public BiosCapsLevel GetBiosCapsLevel()
        {
            var result = BiosCapsLevel.UnsupportedPrebootFlows;
            try
            {
                _mut.WaitOne();
                if (factory?.BiosInterop?.IsSupportBootToSOS() ?? false)
                {
                    result = BiosCapsLevel.SupportBootToSOS;
                }
                else if (factory?.BiosInterop?.IsSupportExcaliburPreboot() ?? false)
                {
                    result = BiosCapsLevel.SupportPrebootFlows;
                }
            }
            catch (AbandonedMutexException aex)
            {
                LogWrapper.Logger.Error("DiagDriveBridge.GetBiosCapsLevel(): abandonedMutex exception: " + aex);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("DiagDriveBridge.GetBiosCapsLevel(): " + ex);
            }
            finally
            {
                _mut.ReleaseMutex();
            }

            return result;
        }
        // This enum must be exactly same as the one defined in TS_DriverInterface.h
        public enum BiosCapsLevel
        {
            /// <summary>
            /// Values rise with capability: 0 is none, 1 is preboot flows and 2 is boot to SOS.
            /// </summary>
            UnsupportedPrebootFlows = 0,
            SupportPrebootFlows = 1,
            SupportBootToSOS = 2
        }
    }

    /// <summary>
    /// Exception type whose three constructors only forward to the matching base Exception
    /// constructors.
    /// </summary>
    public class InvalidSecureNoException : Exception
    {
        public InvalidSecureNoException()
            : base() { }

        public InvalidSecureNoException(string message)
            : base(message) { }

        public InvalidSecureNoException(string message, Exception inner)
            : base(message, inner) { }
    }
}
