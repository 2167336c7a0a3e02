/*
 * Keeps one process-wide mailbox data object in memory and reads and writes it on behalf of
 * callers, loading it from flash (NVRAM) storage in protobuf format or from a local file in JSON
 * format. GetInstance creates the singleton and runs Init, which calls LoadMailboxData to pick the
 * store, load the data and start the background flush thread. Each setter compares the new value
 * with the stored one and writes only on a real change, then calls OnMailboxDataUpdated to raise
 * _updateCounter. The flush thread wakes every 30 minutes, or when Dispose signals it, and writes
 * pending changes to the chosen store. Every read and write of the shared data goes through the
 * _syncObj lock.
 */
using NativeWrapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using Authentication;
using utilities;

namespace Mailbox
{
    /// <summary>
    /// Implements IMailBox by forwarding each item call to the inner _mailbox object. It adds
    /// change detection, dirty counting, persistence to a chosen storage destination and the
    /// lifetime of the flush thread.
    /// </summary>
    public class MainMailBox : IMailBox, IDisposable
    {
        /// <summary>
        /// This api is to get the last error in mainmailbox module
        /// </summary>
        /// <returns> the last error detail message </returns>
        public static string GetLastError()
        {
            return _lastError;
        }

        /// <summary>
        /// The constructor is private, so instances come only from GetInstance, which also runs
        /// Init before it publishes the instance.
        /// </summary>
        private MainMailBox()
        {
        }

        /// <summary>
        /// Whether the mailbox data has been loaded.
        /// </summary>
        public bool Initialized
        {
            get
            {
                // The lock orders this read after LoadMailboxData, which sets the flag inside the
                // same lock. Note that the flag is a static field guarded by an instance lock.
                lock (_syncObj)
                {
                    return initialized;
                }
            }
        }

        /// <summary>
        /// Get the singleton instance of <see cref=" MainMailBox"/>, creating it when not created yet.
        /// </summary>
        /// <returns> the singleton instance </returns>
        public static MainMailBox GetInstance ()
        {
            // This is double-checked locking. The unlocked test avoids taking _syncRoot once the
            // instance exists, and _mainmailbox is volatile, so the unlocked read sees the
            // assigned reference. The test is repeated inside the lock so that two racing callers
            // cannot both create an instance.
            if (_mainmailbox == null)
            {
                lock (_syncRoot)
                {
                    if (_mainmailbox == null)
                    {
                        // Records whether DiagDriverBridge is initialized. FlushData checks the
                        // same flag, together with isLoadedSuccess, before it allows a write.
                        LogWrapper.Logger.Info($"DiagDriverBridge initialized={DiagDriverBridge.Instance.Initialized}.");
                        MainMailBox instance = new MainMailBox();
                        // Init runs before the instance is stored in _mainmailbox. Threads that
                        // pass the unlocked check therefore never get an instance whose data has
                        // not been loaded yet.
                        instance.Init();
                        _mainmailbox = instance;
                    }
                }
            }
            return _mainmailbox;
        }

        /// <summary>
        /// Initialize the singleton instance
        /// </summary>
        private void Init()
        {
            // A debug switch decides whether the mailbox lives in the local file or in flash
            // storage. That choice becomes both the load source and the flush target.
            bool bUseLocalFileForMailbox = ExcalDebugSwitcher.ShouldUseLocalFileSysForMailbox(false);
            string flushMailboxToLocalFilePath = string.Empty;
            if (bUseLocalFileForMailbox)
            {
                // With this path, LoadMailboxData takes its file branch: it creates the folder,
                // flushes as JSON and loads from this file.
                flushMailboxToLocalFilePath = Local_Flush_Mailbox_File_FullPath;
            }
            else
            {
                // A null path makes LoadMailboxData take the flash branch, because that method
                // tests the path with IsNullOrWhiteSpace.
                flushMailboxToLocalFilePath = null;
            }
            try
            {
                // The arguments are: no reset when loading fails, no forced reset, and periodic
                // flushing on. A failed load therefore leaves an empty in-memory MailboxData and
                // does not touch the store.
                LoadMailboxData(false, flushMailboxToLocalFilePath, false, true);
            }
            catch (Exception e)
            {
                // Exceptions that escape LoadMailboxData are only logged. GetInstance still
                // publishes the instance, possibly before its flush target or data has been set.
                LogWrapper.Logger.Fatal("LoadMailboxData exception in MainMailBox GetInstance: " + e.ToString());
            }
        }
        #region Automatic flush related operation.
        /// <summary>
        /// DIAG-53422 [CSE][Data flush model update][MailBox]
        /// To support automatic data flush.
        /// </summary>
        /// <param name="isReadonly"></param>
        public static void InitReadonlyMailBox(bool isReadonly = true)
        {
            // This static flag is passed to storage.Extract in Load, and it makes FlushData return
            // false without writing. It must be set before the first GetInstance for the
            // extraction step to see it.
            isReadonlyMailBox = isReadonly;
        }

        /// <summary>
        /// Implement Dispose method of IDispose
        /// </summary>
        public void Dispose()
        {
            // clear singleton instance.
            lock (MainMailBox._syncRoot)
            {
                // Clearing the singleton first means that a later GetInstance builds and loads a
                // fresh instance while this one shuts down its thread.
                _mainmailbox = null;
            }
            // clear async thread instance.
            // Below call means 'if (_threadFlush==null) stop wait'
            bool bStopWaitExitEvent = false;
            // Whether a flush thread exists is checked, and the stop flag set, under the same lock
            // that Load uses to start the thread. The thread cannot be created between the check
            // and the flag.
            lock (_syncObj)
            {
                if (_threadFlush == null)
                {
                    // With no flush thread, nobody will set exitEventWait, so Dispose must not
                    // wait on it.
                    bStopWaitExitEvent = true;
                }
                // The flush loop in _flushDataTaskProc reads this volatile flag each time it
                // wakes.
                _stopSaveProc = true;
            }

            if (bStopWaitExitEvent == false)
            {
                // wait _flushDataTaskProc to stop.
                this.saveEventWait.Set();
                // The Set call on saveEventWait wakes the thread out of its 30-minute wait, so it
                // sees the stop flag, runs its final flush and sets exitEventWait. The wait here
                // is capped at wait_thread_timeout_ms (1000 ms), so Dispose returns after one
                // second even if that final flush is still running.
                exitEventWait.WaitOne(MainMailBox.wait_thread_timeout_ms);
            }
            // The bridge cleanup runs whether or not the flush thread signalled its exit within
            // the timeout.
            DiagDriverBridge.Instance.Cleanup();
            LogWrapper.Logger.Info($"Leave MainMailBox Dispose()");
        }

        /// <summary>
        /// Sets the destination used by the public Save, flushTargetData, OnMailboxDataUpdated and
        /// the instance ResetData. Only LoadMailboxData calls this.
        /// </summary>
        private void SetFlushToFile(string fileFullPath)
        {
            // Each call builds a new destination object, so the previous target is simply
            // replaced.
            LocalFileStorageDestination dest = new LocalFileStorageDestination();
            dest.FullFilePath = fileFullPath;
            _flushTargetStorage = dest;
            LogWrapper.Logger.Info($"Leave MainMailBox SetFlushToFile() fileFullPath:{fileFullPath}");
        }
        /// <summary>
        /// Makes flash storage the flush target. It is paired with the protobuf format in
        /// LoadMailboxData.
        /// </summary>
        private void SetFlushToNVRAM()
        {
            FlashStorageDestination dest = new FlashStorageDestination();
            _flushTargetStorage = dest;
            LogWrapper.Logger.Info($"Leave MainMailBox SetFlushToNVRAM()");
        }
        private void SetFlushTargetFormatType(MailboxType type)
        {
            // Later flushes to _flushTargetStorage serialize in this format. It is independent of
            // _loadedFormat, which records the format that was actually read.
            _flushTargetFormatType = type;
            LogWrapper.Logger.Info($"Leave MainMailBox SetFlushTargetFormatType() type:{type}");
        }
        /// <summary>
        /// Just same as recent LoadNVRAMDataWithoutReset but it will reset data if not exist
        /// </summary>
        /// <returns> Success If Mailbox is got Failure if _mailbox is not set </returns>
        public bool LoadMailboxData(bool resetOnFailLoad, string localMailboxFile = null, bool forceReset = false, bool shouldFlushPeriod=false)
        {
            // ret stays false unless the chosen Load call returns true. An exception thrown inside
            // the try also leaves it false.
            bool ret = false;
            LogWrapper.Logger.Info("MainMailBox.localMailboxFile localfile:" + localMailboxFile + ", forceReset:" + forceReset +
                ", flushPeriod:" + shouldFlushPeriod);
            // The whole load, fallback and flag update runs under _syncObj, so getters and setters
            // never see a half-switched target or data object.
            lock (_syncObj)
            {
                // Set before loading, because the flush thread reads it on every wake and again
                // when it exits.
                _shouldFlushPeriod = shouldFlushPeriod;
                try
                {
                    // A null or blank path selects flash with protobuf; any other path selects
                    // that file with JSON. Load source and flush target always come from the same
                    // choice, so later flushes go back to where the data was read.
                    if (string.IsNullOrWhiteSpace(localMailboxFile))
                    {
                        SetFlushToNVRAM();
                        SetFlushTargetFormatType(MailboxType.ProtoBuffer);
                        ret = LoadFromNVRAM();
                    }
                    else
                    {
                        FileInfo flushMailboxFile = new FileInfo(localMailboxFile);
                        // CreateDirectory makes any missing parent folders and does nothing if
                        // they exist, so the first flush to the file does not fail on a missing
                        // folder. For a file at root\a\b.data, DirectoryName is root\a.
                        Directory.CreateDirectory(flushMailboxFile.DirectoryName);
                        SetFlushToFile(localMailboxFile);
                        SetFlushTargetFormatType(MailboxType.Json);
                        ret = LoadFromFile(localMailboxFile);
                    }
                }
                catch (InvalidSecureNoException e)
                {
                    // Load rethrows InvalidSecureNoException after its finally block has run. It
                    // ends up here, is logged, and leaves ret false so the fallback below runs.
                    LogWrapper.Logger.Fatal("Load data failed : InvalidSecureNoException  " + e.Message);
                }
                catch (Exception e)
                {
                    LogWrapper.Logger.Fatal("Load data failed with unknown exception: " + e.Message);
                }
                // if load failed, try initialized to default and save
                if (ret == false)
                {
                    // When resetOnFailLoad is true, ResetData replaces _mailbox with empty data
                    // and also resets the flush target store. Otherwise only the in-memory data is
                    // replaced and the store is left as it was.
                    if (resetOnFailLoad)
                    {
                        Results result = this.ResetData(forceReset);
                        //add log by client request.
                        LogWrapper.Logger.FatalIf(result == Results.Success, "MainMailBox.LoadMailboxData Try ResetData failed! result: " + result);
                    }
                    else
                    {
                        // This replaces _mailbox even when Load kept older data after a failed
                        // reload, so any data loaded earlier is dropped here.
                        _mailbox = new MailboxData();
                        //add log by client request.
                        LogWrapper.Logger.Error("MainMailBox.LoadMailboxData load failed, created empty MailboxData");
                    }
                }

                // initialized means a load was attempted; isLoadedSuccess records whether it
                // worked. FlushData refuses to write when isLoadedSuccess is false and
                // DiagDriverBridge is also not initialized.
                initialized = true;
                isLoadedSuccess = ret;
            }
            LogWrapper.Logger.Info("MainMailBox Load mailbox data succeeded? " + ret);
            return ret;
        }

        /// <summary>
        /// Builds its own flash destination instead of reusing _flushTargetStorage. The result is
        /// the same kind of store that SetFlushToNVRAM selects.
        /// </summary>
        private bool LoadFromNVRAM()
        {
            IStorageDestination dest = new FlashStorageDestination();
            bool ret = Load(dest);
            LogWrapper.Logger.Info($"Leave MainMailBox LoadFromNVRAM() hadLoaded:{ret}");
            return ret;
        }

        /// <summary>
        /// Builds a file destination for the given path and loads through Load. Any exception from
        /// Load propagates to LoadMailboxData.
        /// </summary>
        private bool LoadFromFile(string fileFullPath)
        {
            LocalFileStorageDestination dest = new LocalFileStorageDestination();
            dest.FullFilePath = fileFullPath;
            bool ret = Load(dest);
            LogWrapper.Logger.Info($"Leave MainMailBox LoadFromFile() hadLoaded:{ret}, fileFullPath:{fileFullPath}");
            return ret;
        }
        
        /// <summary>
        /// Creates storage for the destination, extracts a mailbox and its detected format, and
        /// then commits the result in the finally block, so the commit also runs when an exception
        /// is on its way out. The return value is true only when extraction produced a mailbox.
        /// </summary>
        private bool Load(IStorageDestination dest)
        {
            bool ret = false;
            IMailBox mailBox = null;
            MailboxType type = MailboxType.Unknown;
            // The provider can return null. In that case nothing is extracted and the load counts
            // as failed.
            Storage storage = MailboxProvider.CreateMailboxStorage(dest);
            try
            {
                if (storage != null)
                {
                    // Extract reports the format it found through the out parameter, and that
                    // value is stored in _loadedFormat. The static readonly flag is passed along
                    // to the extraction.
                    mailBox = storage.Extract(out type, isReadonlyMailBox);
                }
                else
                {
                    mailBox = null;
                }
            }
            catch (InvalidSecureNoException e)
            {
                // The exception is rethrown, but the finally block runs first. It can therefore
                // still install an empty MailboxData and start the flush thread before
                // LoadMailboxData catches the exception.
                LogWrapper.Logger.Error("Load data failed: InvalidSecureNoException " + e.Message);
                //20230330: the InvalidSecureNoException is very critical in rebooting/recovery. This exception will also cause PS to crash.
                //So, need to send this exception to upper caller.
                throw;
            }
            catch (Exception e)
            {
                // Other exceptions are swallowed. mailBox stays null, so the finally block treats
                // the load as failed.
                LogWrapper.Logger.Error("Unknow exception: " + e.Message);
            }
            finally
            {
                // A failed extraction is replaced by an empty MailboxData, so there is always an
                // object that can be installed if _mailbox is still unset.
                if (mailBox == null)
                {
                    mailBox = new MailboxData();
                    ret = false;
                }
                else
                {
                    ret = true;
                }

                lock (_syncObj)
                {
                    // A successful load always replaces _mailbox. A failed one installs the empty
                    // object only when nothing is loaded yet. Example: the first load succeeds,
                    // then a reload from an unreadable file gives ret false with _mailbox
                    // non-null, so the earlier data stays.
                    if (ret || _mailbox == null)
                    {
                        _mailbox = mailBox;
                        _loadedFormat = type;

                        // The flush thread is started once, by the first Load that installs data.
                        // _threadFlush returns to null only when the thread procedure ends, and
                        // the next such Load then starts a new thread.
                        if (_threadFlush == null)
                        {
                            _threadFlush = new Thread(_flushDataTaskProc);
                            _threadFlush.Start();
                        }
                    }
                }
            }
            LogWrapper.Logger.Debug("Leave MainMailBox Load() " +
                "hasSucceeded:" + ret.ToString() + ", dest:" + dest + ", mailbox:" + mailBox);
            return ret;
        }
        /// <summary>
        /// Saves to the target chosen by LoadMailboxData. If no load has run, _flushTargetStorage
        /// is null, and an immediate save is refused and logged inside the private Save.
        /// </summary>
        public bool Save(bool shouldSaveAtOnce, bool onlyIfUpdated)
        {
            return Save(shouldSaveAtOnce, onlyIfUpdated, _flushTargetStorage, _flushTargetFormatType);
        }
       
        /// <summary>
        /// Always writes immediately and ignores the dirty counter. It serializes to the given file
        /// in the requested format, which defaults to protobuf, and passes excludePrivateFields
        /// through to storage.Save.
        /// </summary>
        public bool Export2LocalFile(string fileFullPath,MailboxType type= MailboxType.ProtoBuffer,bool excludePrivateFields = false)
        {
            LocalFileStorageDestination dest = new LocalFileStorageDestination();
            dest.FullFilePath = fileFullPath;
            return Save(true, false, dest, type, excludePrivateFields);
        }
        /// <summary>
        /// Writes the current data to flash storage at once, in the given format, whether or not
        /// anything changed.
        /// </summary>
        public bool Export2NVRAM(MailboxType type = MailboxType.ProtoBuffer)
        {
            FlashStorageDestination dest = new FlashStorageDestination();
            return Save(true, false, dest, type);
        }

        /// <summary>
        /// Handles every save path. It can write now to dest, or only mark the data for the next
        /// periodic flush, and it can skip entirely when onlyIfUpdated is set and the counter is
        /// zero. Skips and deferrals return true; immediate writes return FlushData's result.
        /// </summary>
        private bool Save(
            bool shouldSaveAtOnce, bool onlyIfUpdated,
            IStorageDestination dest,
            MailboxType type = MailboxType.ProtoBuffer,
            bool excludePrivateFields=false)
        {
            LogWrapper.Logger.Debug("MainMailBox Save4() enter  " +
                "dest:" + dest +
                ", atOnce:" + shouldSaveAtOnce +
                ", type:" + type +
                ", onlyIfUpdated:" + onlyIfUpdated +
                ", updateCounter:" + this._updateCounter);

            bool ret = true;
            // The unlocked read of the volatile counter avoids the lock when nothing changed. The
            // check is repeated under the lock because the flush thread may have reset the counter
            // in between.
            if (onlyIfUpdated == false || 0 < this._updateCounter)
            {
                lock (this._syncObj)
                {
                    if (onlyIfUpdated == false || 0 < this._updateCounter)
                    {
                        // When writing now, dest must be non-null. When deferring,
                        // OnMailboxDataUpdated raises the counter so the next periodic flush, or
                        // an immediate flush switched on by the debug setting, writes the data.
                        if (shouldSaveAtOnce)
                        {
                            if (dest == null)
                            {
                                LogWrapper.Logger.Fatal("Since shouldSaveAtOnce is true, dest can't be null in MainMailBox.Save()!!!");
                                ret = false;
                            }
                            else
                            {
                                // FlushData can return false without writing (read-only mailbox,
                                // unloaded data, storage failure). It can also throw, in which
                                // case the counter is left unchanged.
                                ret = this.FlushData(dest, type, excludePrivateFields);
                                LogWrapper.Logger.Info("MainMailbox.Save FlushData ret:" + ret);
                                // The counter is cleared whatever FlushData returned. The periodic
                                // thread will not write this state again until another change
                                // raises the counter.
                                this._updateCounter = 0;
                            }
                        }
                        else
                        {
                            // This raises the counter even when no item changed, which forces the
                            // next periodic flush to write.
                            OnMailboxDataUpdated();
                            ret = true;
                            LogWrapper.Logger.Info("MainMailbox.Save will be updated on next periodic flush");
                        }
                    }
                    else
                    {
                        //log by request from security review.
                        LogWrapper.Logger.Info("MainMailbox.Save Ignored since no change");
                    }
                }
            }
            else
            {
                //log by request from security review.
                LogWrapper.Logger.Info("MainMailbox.Save Ignored since no change");
            }

            LogWrapper.Logger.Debug("Leave MainMailBox Save4() " +
                "hasSucceeded:" + ret.ToString() +
                ", dest:" + dest +
                ", atOnce:" + shouldSaveAtOnce +
                ", type:" + type);

            return ret;
        }

        /// <summary>
        /// Reads the counter under the lock; any value above zero means unsaved changes.
        /// </summary>
        public bool IsDirty()
        {
            int counter=0;
            lock (_syncObj)
            {
                counter = _updateCounter;
            }
            return counter > 0;
        }

        /// <summary>
        /// Serializes _mailbox to dest in the given format and returns true only when the storage
        /// reports Success. Callers must hold _syncObj, because the overflow loop below edits
        /// _mailbox in place.
        /// </summary>
        private bool FlushData(IStorageDestination dest, MailboxType type = MailboxType.ProtoBuffer, bool excludePrivateFields = false)
        {
            LogWrapper.Logger.Info("Enter FlushData");
            // In read-only mode nothing is written and the result is false. flushTargetData then
            // keeps its counter, so every later wake tries again.
            if (isReadonlyMailBox)
            {
                LogWrapper.Logger.Info("Leave FlushData. This mainbox is readonly.");
                return false;
            }
            // A write is blocked only when both checks fail. Example: bridge not initialized but
            // the last load succeeded, so the flush goes ahead. Bridge not initialized and the
            // load failed, so it returns false.
            if ((DiagDriverBridge.Instance.Initialized == false) && (isLoadedSuccess == false))
            {
                LogWrapper.Logger.Info($"Leave FlushData. DiagDriverBridge.Instance.Initialized=false, MainMailBox LoadMailboxData successful=false, ret=false.");
                return false;
            }

            LogWrapper.Logger.Info($"DiagDriverBridge initialized={DiagDriverBridge.Instance.Initialized}, MainMailBox LoadMailboxData successful={isLoadedSuccess}");

            bool ret = false;
            Results result = Results.Unknown;
            // A null storage skips the write and gives false.
            Storage storage = MailboxProvider.CreateMailboxStorage(dest);
            if (storage == null)
            {
                ret = false;
            }
            else
            {
                try
                {
                    // On Overflow, shrinkMailboxData removes the last Wi-Fi profile (or the last
                    // user when there are no profiles) from _mailbox itself, and the save is
                    // retried. The loop ends on any other result or when nothing more can be
                    // removed. Example: a save that fits after two profiles are dropped runs three
                    // times. The removals stay in memory.
                    do
                    {
                        result = storage.Save(_mailbox, type, excludePrivateFields);
                        if (Results.Overflow == result && shrinkMailboxData(_mailbox) == false)
                        {
                            break;
                        }
                        LogWrapper.Logger.Debug($"FlushData storage.Save ret:{result}, data:{_mailbox}");
                    } while (Results.Overflow == result);
                    LogWrapper.Logger.ErrorIf(result == Results.Success, $"FlushData storage.Save failed. ret={result}");
                }
                catch (InvalidSecureNoException e)
                {
                    LogWrapper.Logger.Error("FlushData storage.Save failed with InvalidSecureNoException: " + e.Message);
                    // Exceptions are rethrown after logging, so ret from the finally block is
                    // never returned. flushTargetData catches them; Save and OnMailboxDataUpdated
                    // let them reach their caller.
                    throw;
                }
                catch (Exception e)
                {
                    LogWrapper.Logger.Error("FlushData storage.Save failed with Exception: " + e.Message);
                    throw;
                }
                finally
                {
                    // Only Success counts. An Overflow that could not be shrunk away gives false.
                    ret = (result == Results.Success);
                }
            }

            LogWrapper.Logger.Info($"Leave FlushData. ret={ret}");
            return ret;
        }

        /// <summary>
        /// Reset to empty the Mailbox
        /// </summary>
        /// <returns> Success, Overflow or Failure of the save operation in NVRAM or Exception if _mailbox is not set </returns>
        public Results ResetData(bool forceReset = false)
        {
            LogWrapper.Logger.Debug("ResetData forceReset:" + forceReset);
            lock (_syncObj)
            {
                // Replacing the data object under the lock means concurrent getters see either the
                // old data or the new empty data.
                _mailbox = new MailboxData();
            }
            // If no load ever set _flushTargetStorage, a null destination goes to the provider,
            // and the static ResetData turns a null storage into BadParameter.
            Results ret = ResetData(_flushTargetStorage, forceReset);
            LogWrapper.Logger.Info($"ResetData forceReset:{forceReset}, result:{ret}");
            return ret;
        }

        /// <summary>
        /// This static reset works without an instance. It resets only the file store and never
        /// forces, and any _mailbox already loaded from that file keeps its data.
        /// </summary>
        public static Results ResetDataLocalFile(string fileFullPath)
        {
            IStorageDestination dest = new LocalFileStorageDestination()
            {
                FullFilePath = fileFullPath
            };
            return ResetData(dest,false);
        }

        /// <summary>
        /// Resets the flash store only, passing forceReset through to storage.Reset. In-memory data
        /// is untouched.
        /// </summary>
        public static Results ResetDataNVRAM(bool forceReset = false)
        {
            IStorageDestination dest = new FlashStorageDestination();
            return ResetData(dest, forceReset);
        }
        /// <summary>
        /// Returns BadParameter when no storage can be made for the destination; otherwise it
        /// returns whatever storage.Reset reports.
        /// </summary>
        private static Results ResetData(IStorageDestination dest, bool forceReset = false)
        {
            Results ret;
            Storage storage = MailboxProvider.CreateMailboxStorage(dest);
            if (storage == null)
            {
                ret = Results.BadParameter;
            }
            else
            {
                ret = storage.Reset(forceReset);
            }
            LogWrapper.Logger.Info($"Leave MainMailBox ResetData2() hasSucceeded:{ret}, " +
                                   $"ret:{dest}, reset:{forceReset}");
            return ret;
        }

        /// <summary>
        /// The flush thread body. It waits, validates users once, and flushes pending changes when
        /// periodic flushing is on, no audio is playing and the system is in user mode. After the
        /// stop flag is seen it runs a final flush. Exceptions end the thread and are logged at
        /// debug level only.
        /// </summary>
        private void _flushDataTaskProc()
        {
            try
            {
                LogWrapper.Logger.Debug("MainMailBox Enter flushData TaskProc");
                // The loop checks the volatile flag that Dispose sets. A flag raised during a wait
                // is seen once the wait returns.
                while (this._stopSaveProc == false)
                {
                    // The wait returns either when Dispose calls Set or after flush_interval_ms
                    // (1800000 ms = 30 minutes). saveEventWait is an AutoResetEvent, so one Set
                    // releases one wait and clears itself.
                    this.saveEventWait.WaitOne(MainMailBox.flush_interval_ms);
                    // _validated is static, so user validation runs on the first wake of the first
                    // thread in the process, 30 minutes after the start or at Dispose, and never
                    // for later instances.
                    if (_validated==false)
                    {
                        ValidateMailbox();
                        _validated = true;
                    }
                    if (_shouldFlushPeriod)
                    {
                        //DIAG-42242 [CSE][Migration to RS3a][BE][Request] Coordination of Mabilbox.exe and SACore.
                        //This is to check audio playing. If playing, will return true & skip current flush.
                        //If call failed, will flush data.
                        bool bAudioPlaying = false;
                        //20200212 DIAG-43573 [CSE][Migration to RS3a][BE][Info][Request]Mailbox.exe -> Check whether library is working.
                        //Add log on the audio detecting state
                        bool shouldFlush = true;
                        // The call's return value says whether detection worked, and the ref
                        // argument carries the playing state. If detection fails, shouldFlush
                        // stays true and the flush proceeds.
                        if (CommonNativeAPI.IsAudioPlaying(ref bAudioPlaying))
                        {
                            shouldFlush = !bAudioPlaying;
                            LogWrapper.Logger.Info("Detect audio result: " + (bAudioPlaying ? "True" : "False"));
                        }
                        else
                        {
                            LogWrapper.Logger.Error("Failed to detect audio playing.");
                        }

                        // 20201208. Should not flush mailbox data when in kiosk mode.
                        if (shouldFlush && Utils.IsInUserMode())
                        {
                            // When skipped because of audio or mode, the counter is left as it is,
                            // so the changes are written on a later wake.
                            flushTargetData();
                        }
                    }
                }                
                LogWrapper.Logger.Info("Exit Thread log _shouldFlushPeriod: "+ _shouldFlushPeriod);

                // Add last-flushing before thread exiting.
                // DIAG-11281 Optimization: Avoid DWORD_PTR during Oobe if untouched
                if (_shouldFlushPeriod && Utils.IsInUserMode())
                {
                    // The final flush on exit uses the same mode condition but skips the audio
                    // check, so pending changes are written during shutdown even while audio
                    // plays.
                    flushTargetData();
                }
                LogWrapper.Logger.Debug($"MainMailBox Leave flushData TaskProc FlushPeriod:{_shouldFlushPeriod}");
            }
            catch(Exception e)
            {
                //mark debug into log to aviod to much logging during security test.
                LogWrapper.Logger.Debug(string.Format("Error occurs while flushing data of mailbox. Error: {0}",e.Message));
            }
            finally
            {
                // exitEventWait is set only when the thread ends because of the stop flag. If the
                // thread ends through an exception without the flag set, no signal is sent, and a
                // later Dispose skips its wait only if _threadFlush is already null by then.
                if (this._stopSaveProc)
                {
                    exitEventWait.Set();
                }
                // Clearing the reference lets a later Load start a new flush thread and tells
                // Dispose that there is no thread to wait for. The assignment is made without the
                // lock.
                _threadFlush = null;
            }
        }

        /// <summary>
        /// The valid window user will be checked when taskproc startup,if there is invalid user will removed from mailbox file
        /// Invalid  user is :  the window user with RS3 pwd ,and can pass the authentication
        /// refer to defect DIAG-36057
        /// </summary>
        private void ValidateMailbox()
        {
            // The list comes from GetWindowsUsers. A null or empty list means there is nothing to
            // check.
            List<WindowsUserSettings> users = this.GetWindowsUsers();
            if (users == null || users.Count()==0)
            {
                return;
            }
            List<WindowsUserSettings> validUsers = new List<WindowsUserSettings>();
            foreach(WindowsUserSettings user in users)
            {
                // Only local accounts are tested; other account types are always kept.
                if (user.GetAcctType()==AccountType.Local)
                {
                    WinAcctLocal acct = user.AccountInfo as WinAcctLocal;
                    // The SecureString is turned into a plain string because the credential check
                    // takes strings.
                    var rPwd = CryptoUtilities.CryptoUtils.SecureStringToString(AuthManager.PasswordFromRS3);
                    // An account whose stored name and password pass the check with that password
                    // is dropped. The "as" cast can give null, in which case the null-conditional
                    // accesses pass null name and password to the check.
                    if (Singleton<AuthManager>.Instance.CheckUserCredential(acct?.UserName, acct?.Password, rPwd))
                    {
                        var username = Utils.ObfuscateMsg.ObfuscateUsername(acct?.UserName);
                        LogWrapper.Logger.Warn(string.Format("User with RS3 pwd {0} is removed from mailbox.",username));
                        continue;
                    }
                }
                validUsers.Add(user);
            }

            // The list is written back only when some user was dropped. SetWindowsUsers then
            // raises the counter, so the next flush persists the shorter list.
            if (validUsers.Count() != users.Count())
            {
                SetWindowsUsers(validUsers);
            }
        }

        /// <summary>
        /// Periodic flush step. Under the lock, it flushes to the flush target in the target format
        /// only when data exists and changes are pending. The counter is reset only after a
        /// successful write, so a failed write is retried on the next wake.
        /// </summary>
        private void flushTargetData()
        {
            LogWrapper.Logger.FatalIf(_mailbox != null, "_mailbox is null in MainMailBox.flushTargetData()!!!");

            lock (_syncObj)
            {
                LogWrapper.Logger.Info("flushTargetData: mailbox" + _mailbox + ", updateCounter=" + _updateCounter);
                // The null test is made again under the lock, because the warning above runs
                // without it.
                if (_mailbox != null && 0 < _updateCounter)
                {
                    try
                    {
                        if (FlushData(_flushTargetStorage, _flushTargetFormatType))
                        {
                            _updateCounter = 0;
                        }
                    }
                    catch (InvalidSecureNoException ie)
                    {
                        // Exceptions from FlushData are logged and swallowed here, so one failed
                        // write does not end the flush thread.
                        LogWrapper.Logger.Error("FlushData() failed with InvalidSecureNoException:" + ie);
                    }
                    catch (Exception e)
                    {
                        LogWrapper.Logger.Error("FlushData() failed with Exception:" + e);
                    }
                }
            }
        }

        /// <summary>
        /// get UpdateCounter,default value is zero
        /// </summary>
        public int GetUpdateCounter()
        {
            int counter = 0;
            lock (_syncObj)
            {
                counter = _updateCounter;
            }
            return counter;
        }

        /// <summary>
        /// get LoadedFormat,default value is MailboxType.Unknown
        /// </summary>
        public MailboxType GetLoadedFormat()
        {
            MailboxType format = MailboxType.Unknown;
            lock (_syncObj)
            {
                format = _loadedFormat;
            }
            return format;
        }
        #endregion

        #region Mailbox Item Operation
        /// <summary>
        /// Writes the user list only when it differs from the stored one. Lists match when both are
        /// null or empty, or when the counts agree and every new entry is Contains-equal to a
        /// stored one. Order is ignored. Example: stored [A,B] against new [A,A] counts as equal
        /// and nothing is written.
        /// </summary>
        public Results SetWindowsUsers(List<WindowsUserSettings> users)
        {
            Results finalResult = Results.Failure;

            bool bIsEqual = true;
            // The stored list is read in its own lock section, and the comparison happens outside
            // the lock; only the write below is locked.
            List<WindowsUserSettings> userList2 = GetWindowsUsers();
            if (userList2 != null
                && users != null
                && userList2.Count == users.Count)
            {
                foreach (var u in users)
                {
                    if (userList2.Contains(u) == false)
                    {
                        bIsEqual = false;
                        break;
                    }
                }
            }
            else if ((userList2 == null || userList2.Count() == 0)
                     && (users == null || users.Count() == 0))
            {
                // Null and empty are treated alike, so replacing an empty list with null, or the
                // other way round, reports Success without writing.
                bIsEqual = true;
            }
            else
            {
                bIsEqual = false;
            }

            if (bIsEqual)
            {
                finalResult = Results.Success;
            }
            else
            {
                lock (_syncObj)
                {
                    // The counter is raised only when the inner mailbox accepted the list.
                    finalResult = _mailbox.SetWindowsUsers(users);
                    if (finalResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }

            LogWrapper.Logger.Debug("MainMailBox Leave SetWindowsUsers " +
                "ret:" + finalResult + ", isEqua:" + bIsEqual);
            return finalResult;
        }

        public List<WindowsUserSettings> GetWindowsUsers()
        {
            List<WindowsUserSettings> finalResult = null;
            lock (_syncObj)
            {
                // Returns the list that the inner mailbox gives back; no copy is made here.
                finalResult = this._mailbox.GetWindowsUsers();
            }
            return finalResult;
        }


        /// <summary>
        /// Same change check as SetWindowsUsers, using Contains and IPV4Configuration equality and
        /// ignoring order.
        /// </summary>
        public Results SetIpv4Configurations(List<IPV4Configuration> settings)
        {
            Results finalResult = Results.Failure;

            bool bIsEqual = true;
            List<IPV4Configuration> ip4List2 = GetIpv4Configurations();
            if (ip4List2 != null 
                && settings != null 
                && ip4List2.Count() == settings.Count())
            {
                foreach (var i in settings)
                {
                    if (ip4List2.Contains(i) == false)
                    {
                        bIsEqual = false;
                        break;
                    }
                }
            }
            else if ((ip4List2 == null || ip4List2.Count() == 0) 
                     && (settings == null || settings.Count() == 0))
            {
                bIsEqual = true;
            }
            else
            {
                bIsEqual = false;
            }

            if (bIsEqual)
            {
                finalResult = Results.Success;
            }
            else
            {
                lock (_syncObj)
                {
                    finalResult = _mailbox.SetIpv4Configurations(settings);
                    if (finalResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }

            LogWrapper.Logger.Debug("MainMailBox Leave SetIpv4Configurations " +
                "ret:" + finalResult + ", isEqua:" + bIsEqual);
            return finalResult;
        }

        /// <summary>
        /// Returns the stored IPv4 list as given by the inner mailbox.
        /// </summary>
        public List<IPV4Configuration> GetIpv4Configurations()
        {
            List<IPV4Configuration> finalResult = null;
            lock (_syncObj)
            {
                finalResult = this._mailbox.GetIpv4Configurations();
            }
            return finalResult;
        }

        //DIAG-33227: Empty  function for interface.
        public ProxyConfiguration GetWiredProxy()
        {
            // The wired proxy is not kept by this class: the getter always returns null.
            return null;
        }


        //DIAG-33227: Empty  function for interface.
        public Results SetWiredProxy(ProxyConfiguration proxy)
        {
            // The setter always returns Failure and stores nothing.
            return Results.Failure;
        }

        /// <summary>
        /// Same change check as the other list setters. The first new profile missing from the
        /// stored list is logged by SSID, and the whole list is then replaced.
        /// </summary>
        public Results SetWifiNetworks(List<WifiNetwork> settings)
        {
            Results finalResult = Results.Failure;

            bool bIsEqual = true;
            List<WifiNetwork> mailLst = GetWifiNetworks();
            if (mailLst != null 
                && settings != null 
                && mailLst.Count == settings.Count)
            {
                foreach (var wifi in settings)
                {
                    if (mailLst.Contains(wifi) == false)
                    {
                        LogWrapper.Logger.Info("Current mailbox does not contain wireless network profile '" + (wifi.SSID ?? string.Empty) + "'.");
                        bIsEqual = false;
                        break;
                    }
                }
            }
            else if ((settings == null || settings.Count() == 0)
                     && (mailLst == null || mailLst.Count() == 0))
            {
                LogWrapper.Logger.Info("Both current wireless network profiles in mailbox and new profiles to add are empty or null.");
                bIsEqual = true;
            }
            else
            {
                bIsEqual = false;
            }

            if (bIsEqual)
            {
                finalResult = Results.Success;
            }
            else
            {
                lock (_syncObj)
                {
                    finalResult = _mailbox.SetWifiNetworks(settings);
                    if (finalResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }

            LogWrapper.Logger.Debug("MainMailBox Leave SetWifiNetworks " +
                "ret:" + finalResult + ", isEqua:" + bIsEqual);
            return finalResult;
        }

        /// <summary>
        /// Reads the current profiles and merges the new ones into them through the private
        /// overload. Any exception, including one from reading the current list, gives Failure.
        /// </summary>
        public Results AddWifiNetworkList(List<WifiNetwork> settings, bool overwriteAutoConnectSetting = true)
        {
            try
            {
                var curSettings = this.GetWifiNetworks();
                return AddWifiNetworkList(settings, curSettings, overwriteAutoConnectSetting);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("MainMialBox.AddWifiNetworkList" + ex.ToString());
                return Results.Failure;
            }

        }

        /// <summary>
        /// Builds the final profile list from valid new profiles plus, when room is left, stored
        /// profiles not named in the new set. The list is capped at MAX_PERMITTED_WIFI_PROFILES_NUM
        /// (12), and the auto-connect flag of matching SSIDs can be carried over from the stored
        /// profiles.
        /// </summary>
        private Results AddWifiNetworkList(List<WifiNetwork> settings, List<WifiNetwork> currentSettings, bool overwriteAutoConnectSetting)
        {
            Results finalResult = Results.Failure;
            // Drops null entries and entries with a blank SSID before any counting.
            var newSettingsFiltered = settings?.Where(s => s != null && !string.IsNullOrWhiteSpace(s.SSID))?.ToList();
            // With no valid new profiles, Success is returned in both branches without changing
            // the mailbox or the counter.
            if (newSettingsFiltered == null || newSettingsFiltered.Count <= 0)
            {
                if (currentSettings != null && currentSettings.Count() > 0)
                {
                    LogWrapper.Logger.Info("[Main Mailbox]There are no new wireless network profiles to add and current settings will be kept.");
                    finalResult = Results.Success;
                }
                else
                {
                    LogWrapper.Logger.Info("[Main Mailbox]There are no new wireless network profiles or existing profiles in mailbox.");
                    finalResult = Results.Success;
                }
                return finalResult;
            }

            // Wi-Fi selection logic: 
            //if not over MAX_PERMITTED_WIFI_PROFILES_NUM, all new profiles are added.
            //else new profiles replace whole old ones.
            int maxWifiNum = MAX_PERMITTED_WIFI_PROFILES_NUM;
            List<WifiNetwork> finalAPList = new List<WifiNetwork>();
            // At 12 or more new profiles, only the first 12 are kept and every stored profile is
            // dropped. Example: 15 new gives GetRange(0, 12). Stored profiles with the same SSID
            // only lend their auto-connect flag.
            if (newSettingsFiltered.Count >= maxWifiNum)
            {
                LogWrapper.Logger.Info($"[Main Mailbox]The count of new profiles '{newSettingsFiltered.Count}' is greater than or equal to maximum permitted number '{maxWifiNum}'. " +
                    $"As a result all the old wireless network profiles in mailbox will be replaced by new ones.");
                finalAPList = newSettingsFiltered.GetRange(0, maxWifiNum);
                if (currentSettings?.Count > 0)
                {
                    foreach (var wifiMail in currentSettings)
                    {
                        // SSID matching here is ordinal and case-sensitive, unlike
                        // bindToWifiNetwork, which ignores case.
                        var newSetting = finalAPList.FirstOrDefault(p => string.Equals(p.SSID, wifiMail?.SSID, StringComparison.Ordinal));
                        if (newSetting != null)
                        {
                            UpdateAutoConnectSetting(newSetting, wifiMail.AutoConnect, overwriteAutoConnectSetting);
                        }
                    }
                }
            }
            else
            {
                // Under 12, all new profiles come first, then stored profiles with other SSIDs in
                // stored order until the list holds 12. Example: 10 new and 5 stored, one sharing
                // an SSID: two non-matching stored profiles are added, and the loop breaks at the
                // next one.
                finalAPList.AddRange(newSettingsFiltered);
                LogWrapper.Logger.Info($"[Main Mailbox]The count of new profiles is less than '{maxWifiNum}', all the new profiles will be saved into mailbox.");
                if (currentSettings?.Count > 0)
                {
                    foreach (var wifiMail in currentSettings)
                    {
                        var newSetting = finalAPList.FirstOrDefault(p => string.Equals(p.SSID, wifiMail?.SSID, StringComparison.Ordinal));
                        if (newSetting == null)
                        {
                            if (finalAPList.Count >= maxWifiNum)
                            {
                                LogWrapper.Logger.Warn($"[Main Mailbox] WiFi profiles have reached the maximum permitted number {maxWifiNum}!!!!");
                                break;
                            }
                            finalAPList.Add(wifiMail);
                            LogWrapper.Logger.Debug($"[Main Mailbox]Existing wireless network profile in mailbox: {wifiMail?.SSID ?? string.Empty} is added to new list to get it reserved in mailbox.");
                        }
                        else
                        {
                            UpdateAutoConnectSetting(newSetting, wifiMail.AutoConnect, overwriteAutoConnectSetting);
                        }
                    }
                }
            }

            // The current list was read earlier in a separate lock section. This write replaces
            // the whole list and raises the counter on Success.
            lock (_syncObj)
            {
                finalResult = _mailbox.SetWifiNetworks(finalAPList);
                if (finalResult == Results.Success)
                {
                    OnMailboxDataUpdated();
                }
            }
            return finalResult;
        }
        /// <summary>
        /// With overwriting off, the stored auto-connect flag is copied onto the new profile. With
        /// it on, the new value is kept and only logged. A null profile is ignored.
        /// </summary>
        private void UpdateAutoConnectSetting(WifiNetwork newAP, bool autoConnectValueInMailbox, bool overwriteAutoConnectSetting)
        {
            if (newAP == null)
            {
                return;
            }

            if (!overwriteAutoConnectSetting)
            {
                LogWrapper.Logger.Debug($"[Main Mailbox]The previous value of auto connection flag in mailbox is kept for AP {Utils.ObfuscateMsg.ObfuscateAPname(newAP.SSID)} regardless of new value.");
                newAP.AutoConnect = autoConnectValueInMailbox;
            }
            else
            {
                if (newAP.AutoConnect != autoConnectValueInMailbox)
                {
                    LogWrapper.Logger.Debug($"[Main Mailbox]The value of auto connection have been changed to {newAP.AutoConnect} for AP {Utils.ObfuscateMsg.ObfuscateAPname(newAP.SSID)}");
                }
                else
                {
                    LogWrapper.Logger.Debug($"[Main Mailbox]There is no change on the value of auto connection for AP {Utils.ObfuscateMsg.ObfuscateAPname(newAP.SSID)}");
                }
            }
        }
        /// <summary>
        /// Returns the stored Wi-Fi list as given by the inner mailbox. shrinkMailboxData and
        /// AddWifiNetwork edit the list they get from the inner mailbox and then pass it back.
        /// </summary>
        public List<WifiNetwork> GetWifiNetworks()
        {
            List<WifiNetwork> finalResult = null;
            lock (_syncObj)
            {
                finalResult = this._mailbox.GetWifiNetworks();
            }
            return finalResult;
        }

        /// <summary>
        /// Both null counts as equal and exactly one null as different. Otherwise every element of
        /// each list must be contained in the other, ignoring order and counts: [P,P,Q] and [Q,P]
        /// are equal.
        /// </summary>
        private bool IsSameProxyServerList(List<ProxyConfiguration> lstA, List<ProxyConfiguration> lstB)
        {
            if ((lstA == null && lstB == null))
                return true;
            else if (lstA == null && lstB != null)
                return false;
            else if (lstA != null && lstB == null)
                return false;
            else if (lstA != null && lstB != null)
            {
                if (lstA.Any(e => !lstB.Contains(e)) || lstB.Any(e => !lstA.Contains(e)))
                {
                    return false;
                }
                else
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Equals is called on the argument, so a null settings value throws NullReferenceException
        /// before anything changes. Otherwise ChatSettings.Equals decides whether a write happens.
        /// </summary>
        public Results SetChatSettings(ChatSettings settings)
        {
            Results finalResult = Results.Failure;

            ChatSettings mailSetting = GetChatSettings();
            if (settings.Equals(mailSetting))
            {
                finalResult = Results.Success;
                LogWrapper.Logger.Debug("MainMailBox Leave SetChatSettings equal");
            }
            else
            {
                lock (_syncObj)
                {
                    finalResult = this._mailbox.SetChatSettings(settings);
                    LogWrapper.Logger.Debug("MainMailBox Leave SetChatSettings update ret:" + finalResult);
                    if (finalResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }
            return finalResult;
        }

        public ChatSettings GetChatSettings()
        {
            ChatSettings finalResult = null;
            lock (_syncObj)
            {
                finalResult = this._mailbox.GetChatSettings();
            }
            return finalResult;
        }

        /// <summary>
        /// A null version is refused with BadParameter. Otherwise WindowsVersionInfo.Equals against
        /// the stored value decides whether the write and counter increment happen.
        /// </summary>
        public Results SetWinVersion(WindowsVersionInfo winVer)
        {
            Results finalResult = Results.Failure;

            if (winVer == null)
            {
                LogWrapper.Logger.Fatal("SetWinVersion winVer shouldn't be null!");
                finalResult = Results.BadParameter;
            }
            else if (winVer.Equals(GetWinVersion()))
            {
                finalResult = Results.Success;
                LogWrapper.Logger.Debug("MainMailBox Leave SetWinVersion is equal " + winVer);
            }
            else
            {
                lock (_syncObj)
                {
                    finalResult = _mailbox.SetWinVersion(winVer);
                    LogWrapper.Logger.Debug("MainMailBox Leave SetWinVersion update ret:" + finalResult + ", WinVersion:" + winVer);
                    if (finalResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }
            return finalResult;
        }

        /// <summary>
        /// Reads the stored version under the lock. The result is passed to the log check and
        /// returned as it is.
        /// </summary>
        public WindowsVersionInfo GetWinVersion()
        {
            WindowsVersionInfo finalResult;
            lock (_syncObj)
            {
                finalResult = _mailbox.GetWinVersion();
            }
            LogWrapper.Logger.FatalIf(finalResult != null,"GetWinVersion winVer shouldn't be null!");
            return finalResult;
        }

        /// <summary>
        /// Follows the same pattern as SetWinVersion: null gives BadParameter, and an equal
        /// TimeZoneInfo gives Success without writing.
        /// </summary>
        public Results SetTimeZone(TimeZoneInfo timeZone)
        {
            Results finalResult = Results.Failure;

            if (timeZone == null)
            {
                LogWrapper.Logger.Fatal("SetTimeZone timeZone shouldn't be null!");
                finalResult = Results.BadParameter;
            }
            else if (timeZone.Equals(GetTimeZone()))
            {
                finalResult = Results.Success;
                LogWrapper.Logger.Debug("MainMailBox Leave SetTimeZone is equal " + timeZone);
            }
            else
            {
                lock (_syncObj)
                {
                    finalResult = _mailbox.SetTimeZone(timeZone);
                    LogWrapper.Logger.Debug("MainMailBox Leave SetTimeZone update ret:" + finalResult + ", WinVersion:" + timeZone);
                    if (finalResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }
            return finalResult;
        }

        public TimeZoneInfo GetTimeZone()
        {
            TimeZoneInfo finalResult;
            lock (_syncObj)
            {
                finalResult = _mailbox.GetTimeZone();
            }
            LogWrapper.Logger.FatalIf(finalResult != null, "GetTimeZone timeZone shouldn't be null!");
            return finalResult;
        }

        /// <summary>
        /// A null host name is stored as empty. The comparison uses the untrimmed value while the
        /// store receives the trimmed one, so " pc1" against a stored "pc1" still goes through the
        /// setter.
        /// </summary>
        public Results SetHostName(string hostName)
        {
            Results finalResult = Results.Failure;

            if(hostName == null)
            {
                hostName = string.Empty;
            }
            if (hostName.Equals(GetHostName()))
            {
                finalResult = Results.Success;
                LogWrapper.Logger.Debug("MainMailBox Leave SetHostName equal, hostname:" + hostName);
            }
            else
            {
                lock (_syncObj)
                {
                    finalResult = _mailbox.SetHostName(hostName.Trim());
                    LogWrapper.Logger.Debug("MainMailBox Leave SetHostName update ret:" + finalResult + ", hostname:" + hostName);
                    if (finalResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }
            return finalResult;
        }

        public string GetHostName()
        {
            string finalResult;
            lock (_syncObj)
            {
                finalResult = _mailbox.GetHostName();
            }
            return finalResult;
        }

        /// <summary>
        /// Locales are compared as ints, and only a different value reaches the inner setter.
        /// </summary>
        public Results SetLocale(int locale)
        {
            Results finalResult = Results.Failure;
            if (locale.Equals(GetLocale()))
            {
                finalResult = Results.Success;
                LogWrapper.Logger.Debug("MainMailBox Leave SetLocale equal, locale:" + locale);
            }
            else
            {
                lock (_syncObj)
                {
                    finalResult = _mailbox.SetLocale(locale);
                    LogWrapper.Logger.Debug("MainMailBox Leave SetLocale update ret:" + finalResult + ", locale:" + locale);
                    if (finalResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }
            return finalResult;
        }

        public int GetLocale()
        {
            int finalResult;
            lock (_syncObj)
            {
                finalResult = _mailbox.GetLocale();
            }
            return finalResult;
        }

        /// <summary>
        /// The flag is written only when it differs from the stored one.
        /// </summary>
        public Results SetWinREDisabledByRepair(bool bByRepair)
        {
            Results finalResult = Results.Failure;
            if (bByRepair.Equals(IsWinREDisabledByRepair()))
            {
                finalResult = Results.Success;
                LogWrapper.Logger.Debug("MainMailBox Leave Windows recovery disabled by repair equal, flag:" + bByRepair);
            }
            else
            {
                lock (_syncObj)
                {
                    finalResult = _mailbox.SetWinREDisabledByRepair(bByRepair);
                    LogWrapper.Logger.Debug("MainMailBox Leave Windows recovery disabled by repair update ret:" + finalResult + ", flag:" + bByRepair);
                    if (finalResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }
            return finalResult;
        }

        public bool IsWinREDisabledByRepair()
        {
            bool finalResult;
            lock (_syncObj)
            {
                finalResult = _mailbox.IsWinREDisabledByRepair();
            }
            return finalResult;
        }

        /// <summary>
        /// Equals is called on the argument, so a null token throws NullReferenceException before
        /// any change. A stored null compared with a non-null token counts as different.
        /// </summary>
        public Results SetMyAccountRefreshToken(string token)
        {
            Results finalResult = Results.Failure;
            if (token.Equals(GetMyAccountRefreshToken()))
            {
                finalResult = Results.Success;
                LogWrapper.Logger.Debug("MainMailBox Leave SetLocale equal");
            }
            else
            {
                lock (_syncObj)
                {
                    finalResult = _mailbox.SetMyAccountRefreshToken(token);
                    LogWrapper.Logger.Debug("MainMailBox Leave SetMyAccountRefreshToken update ret:" + finalResult);
                    if (finalResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }
            return finalResult;
        }

        public string GetMyAccountRefreshToken()
        {
            string finalResult = null;
            lock (_syncObj)
            {
                finalResult = _mailbox.GetMyAccountRefreshToken();
            }
            return finalResult;
        }


        /// <summary>
        /// SequenceEqual compares in order, so [1,2] against [2,1] is a change, unlike the list
        /// setters above. It throws ArgumentNullException if either the argument or the stored list
        /// is null.
        /// </summary>
        public Results SetDDVAlterCodes(IList<string> alerts)
        {
            Results finalResult = Results.Failure;
            List<string> prevAlters = GetDDVAlterCodes();
            if (alerts.SequenceEqual(prevAlters))
            {
                finalResult = Results.Success;
                LogWrapper.Logger.Debug("MainMailBox Leave SetDDVAlterCodes equal");
            }
            else
            {
                lock (_syncObj)
                {
                    finalResult = this._mailbox.SetDDVAlterCodes(alerts);
                    LogWrapper.Logger.Debug("MainMailBox Leave SetDDVAlterCodes update ret:" + finalResult);
                    if (finalResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }
            return finalResult;
        }

        public List<string> GetDDVAlterCodes()
        {
            List<string> finalResult = null;
            lock (_syncObj)
            {
                finalResult = this._mailbox.GetDDVAlterCodes();
            }
            return finalResult;
        }



        /// <summary>
        /// Same ordered comparison as SetDDVAlterCodes; a null argument or null stored list throws
        /// ArgumentNullException.
        /// </summary>
        public Results SetSOSReasonCodes(IList<uint> codes)
        {
            Results finalResult = Results.Failure;
            List<uint> prevAlters = GetSOSReasonCodes();
            if (codes.SequenceEqual(prevAlters))
            {
                finalResult = Results.Success;
                LogWrapper.Logger.Debug("MainMailBox Leave SetSOSReasonCodes equal");
            }
            else
            {
                lock (_syncObj)
                {
                    finalResult = this._mailbox.SetSOSReasonCodes(codes);
                    LogWrapper.Logger.Debug("MainMailBox Leave SetSOSReasonCodes update ret:" + finalResult);
                    if (finalResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }
            return finalResult;
        }

        public List<uint> GetSOSReasonCodes()
        {
            List<uint> finalResult = null;
            lock (_syncObj)
            {
                finalResult = this._mailbox.GetSOSReasonCodes();
            }
            return finalResult;
        }

        /// <summary>
        /// The current flag is read first in its own lock section, and the new one is written only
        /// on a difference.
        /// </summary>
        public Results SetRAIDEnabledFlag(bool flag)
        {
            Results finalResult = Results.Failure;
            bool curValue = IsRAIDEnabled();
            if (flag == curValue)
            {
                finalResult = Results.Success;
                LogWrapper.Logger.Debug("MainMailBox Leave SetRAIDEnabledFlag equal");
            }
            else
            {
                lock (_syncObj)
                {
                    finalResult = this._mailbox.SetRAIDEnabledFlag(flag);
                    LogWrapper.Logger.Debug("MainMailBox Leave SetRAIDEnabledFlag update ret:" + finalResult);
                    if (finalResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }
            return finalResult;
        }

        public bool IsRAIDEnabled()
        {
            bool finalResult = false;
            lock (_syncObj)
            {
                finalResult = this._mailbox.IsRAIDEnabled();
            }
            return finalResult;
        }


        /// <summary>
        /// Same compare-then-write pattern for the software-encryption flag.
        /// </summary>
        public Results SetSoftwareBasedEncryptionFlag(bool flag)
        {
            Results finalResult = Results.Failure;
            bool curValue = IsUsingSoftwareBasedEncryption();
            if (flag == curValue)
            {
                finalResult = Results.Success;
                LogWrapper.Logger.Debug($"MainMailBox Leave SetSoftwareBasedEncryptionFlag equal, flag:{flag.ToString()}");
            }
            else
            {
                lock (_syncObj)
                {
                    finalResult = this._mailbox.SetSoftwareBasedEncryptionFlag(flag);
                    LogWrapper.Logger.Debug($"MainMailBox Leave SetSoftwareBasedEncryptionFlag update ret:{finalResult}, flag:{flag.ToString()}");
                    if (finalResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }
            return finalResult;
        }

        public bool IsUsingSoftwareBasedEncryption()
        {
            bool finalResult = false;
            lock (_syncObj)
            {
                finalResult = this._mailbox.IsUsingSoftwareBasedEncryption();
            }
            return finalResult;
        }

        /// <summary>
        /// Status values are compared as uint. An equal value returns Success without touching the
        /// counter.
        /// </summary>
        public Results SetDBarLastStatus(uint state)
        {
            Results finalResult = Results.Failure;
            if (state.Equals(GetDBarLastStatus()))
            {
                finalResult = Results.Success;
                LogWrapper.Logger.Debug($"MainMailBox Leave SetDBarLastStatus equal, state:{state}");
            }
            else
            {
                lock (_syncObj)
                {
                    finalResult = this._mailbox.SetDBarLastStatus(state);
                    LogWrapper.Logger.Debug($"MainMailBox Leave SetDBarLastStatus update ret:{finalResult}, state:{state}");
                    if (finalResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }
            return finalResult;
        }

        public uint GetDBarLastStatus()
        {
            uint finalResult = 0;
            lock (_syncObj)
            {
                finalResult = this._mailbox.GetDBarLastStatus();
            }
            return finalResult;
        }

        /// <summary>
        /// path.Equals throws NullReferenceException for a null path. A stored null compared with a
        /// non-null path counts as a change.
        /// </summary>
        public Results SetUserActivityLogPath(string path)
        {
            Results finalResult = Results.Failure;
            if (path.Equals(GetUserActivityLogPath()))
            {
                finalResult = Results.Success;
                LogWrapper.Logger.Debug($"MainMailBox Leave SetUserActivityLogPath equal, path:{path}");
            }
            else
            {
                lock (_syncObj)
                {
                    finalResult = this._mailbox.SetUserActivityLogPath(path);
                    LogWrapper.Logger.Debug($"MainMailBox Leave SetUserActivityLogPath update ret:{finalResult}, path:{path}");
                    if (finalResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }
            return finalResult;
        }

        public string GetUserActivityLogPath()
        {
            string finalResult = null;
            lock (_syncObj)
            {
                finalResult = this._mailbox.GetUserActivityLogPath();
            }
            return finalResult;
        }

        /// <summary>
        /// Same as SetUserActivityLogPath: a null url throws at the Equals call.
        /// </summary>
        public Results SetWebPortalURL(string url)
        {
            Results finalResult = Results.Failure;
            string curUrl = GetWebPortalURL();
            if (url.Equals(curUrl))
            {
                finalResult = Results.Success;
                LogWrapper.Logger.Debug($"MainMailBox Leave SetWebPortalURL equal, url:{url}");
            }
            else
            {
                lock (_syncObj)
                {
                    finalResult = this._mailbox.SetWebPortalURL(url);
                    LogWrapper.Logger.Debug($"MainMailBox Leave SetWebPortalURL update ret:{finalResult}, url:{url}");
                    if (finalResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }
            return finalResult;
        }
        public string GetWebPortalURL()
        {
            string finalResult = null;
            lock (_syncObj)
            {
                finalResult = this._mailbox.GetWebPortalURL();
            }
            return finalResult;
        }

        /// <summary>
        /// The flag is written only when it differs from the stored acceptance state.
        /// </summary>
        public Results SetHasUserAcceptedEULAFlag(bool flag)
        {
            Results finalResult = Results.Failure;
            bool hasAccepted = this.HasUserAcceptedEULA();
            if (flag == hasAccepted)
            {
                finalResult = Results.Success;
                LogWrapper.Logger.Debug($"MainMailBox Leave SetHasUserAcceptedEULAFlag equal, flag:{flag.ToString()}");
            }
            else
            {
                lock (_syncObj)
                {
                    finalResult = this._mailbox.SetHasUserAcceptedEULAFlag(flag);
                    LogWrapper.Logger.Debug($"MainMailBox Leave SetHasUserAcceptedEULAFlag update ret:{finalResult}, flag:{flag.ToString()}");
                    if (finalResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }
            return finalResult;
        }

        /// <summary>
        /// Same pattern for the second acceptance flag, read through IsSAEulaAccepted.
        /// </summary>
        public Results SetIsSAEulaAcceptedFlag(bool flag)
        {
            Results finalResult = Results.Failure;
            bool hasAccepted = this.IsSAEulaAccepted();
            if (flag == hasAccepted)
            {
                finalResult = Results.Success;
                LogWrapper.Logger.Debug($"MainMailBox Leave IsSAEulaAccepted equal, flag:{flag.ToString()}");
            }
            else
            {
                lock (_syncObj)
                {
                    finalResult = this._mailbox.SetIsSAEulaAcceptedFlag(flag);
                    LogWrapper.Logger.Debug($"MainMailBox Leave SetIsSAEulaAcceptedFlag update ret:{finalResult}, flag:{flag.ToString()}");
                    if (finalResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }
            return finalResult;
        }


        public bool HasUserAcceptedEULA()
        {
            bool finalResult = false;
            lock (_syncObj)
            {
                finalResult = this._mailbox.HasUserAcceptedEULA();
            }
            return finalResult;
        }

        public bool IsSAEulaAccepted()
        {
            bool finalResult = false;
            lock (_syncObj)
            {
                finalResult = this._mailbox.IsSAEulaAccepted();
            }
            return finalResult;
        }

        public string GetHeartbeatMsgHash()
        {
            string finalResult;
            lock (_syncObj)
            {
                finalResult = this._mailbox.GetHeartbeatMsgHash();
            }
            return finalResult;
        }

        /// <summary>
        /// The string == operator treats two nulls as equal and does not throw on a null argument,
        /// unlike the Equals-based setters.
        /// </summary>
        public Results SetHeartbeatMsgHash(string heartbeatMsg)
        {
            //DIAG-35723 Heartbeat msg hash in mailbox
            Results finalResult = Results.Failure;
            string heartbeatMsgHash = GetHeartbeatMsgHash();
            if (heartbeatMsg == heartbeatMsgHash)
            {
                finalResult = Results.Success;
                LogWrapper.Logger.Debug($"MainMailBox Leave SetHeartbeatMsgHash equal, heartbeatMsg:{heartbeatMsg}");
            }
            else
            {
                lock (_syncObj)
                {
                    finalResult = this._mailbox.SetHeartbeatMsgHash(heartbeatMsg);
                    LogWrapper.Logger.Debug($"MainMailBox Leave SetHeartbeatMsgHash update ret:{finalResult}, heartbeatMsg:{heartbeatMsg}");
                    if (finalResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }

            return finalResult;
        }

        //RDM DIAG-35058 mailbox.exe - Port MCL to next gen client
        public string GetDiagsLogNumber()
        {
            string finalResult;
            lock (_syncObj)
            {
                finalResult = this._mailbox.GetDiagsLogNumber();
            }
            return finalResult;
        }

        //RDM DIAG-35058 mailbox.exe - Port MCL to next gen client
        public Results SetDiagsLogNumber(string nr)
        {
            Results finalResult = Results.Failure;
            string currentValue = GetDiagsLogNumber();
            if (nr == currentValue)
            {
                finalResult = Results.Success;
                LogWrapper.Logger.Debug($"MainMailBox Leave SetDiagsLogNumber equal, nr:{nr}");
            }
            else
            {
                lock (_syncObj)
                {
                    finalResult = this._mailbox.SetDiagsLogNumber(nr);
                    LogWrapper.Logger.Debug($"MainMailBox Leave SetDiagsLogNumber update ret:{finalResult}, nr:{nr}");
                    if (finalResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }

            return finalResult;
        }

        #endregion
        /// <summary>
        /// General API to Get the mailbox info
        /// </summary>
        /// <returns> The mailbox string</returns>
        public override string ToString()
        {
            // Returns null when no data object is installed. The volatile field is read without
            // the lock.
            string msgInMailbox = null;

            if (this._mailbox != null)
            {
                msgInMailbox = this._mailbox.ToString();
            }

            return msgInMailbox;
        }


        /// <summary>
        /// Marks the data dirty. Every call site shown holds _syncObj, which keeps the non-atomic
        /// increment of the volatile counter safe. When the debug switch asks for it, the data is
        /// also written at once, and the counter is not reset afterwards, so the periodic flush
        /// writes again.
        /// </summary>
        private void OnMailboxDataUpdated()
        {
            _updateCounter++;
            if (ExcalDebugSwitcher.FlushMailboxDataAtOnceIfChanged(false))
            {
                // Exceptions from this immediate FlushData are not caught here and reach the
                // setter's caller.
                bool ret = FlushData(_flushTargetStorage, _flushTargetFormatType);
                LogWrapper.Logger.Info($"FlushMailboxDataAtOnceIfChanged is true, FlushData at once. Successful:{ret}");
                LogWrapper.Logger.ErrorIf(ret,"Failed to FlushData in OnMailboxDataUpdated");
            }
            
        }

        /// <summary>
        /// Shrink the mailbox data by removing the last WIFI profile, or the last user if there is no WIFI profile.
        /// </summary>
        /// <param name="mailbox"> The mailbox to shrink. </param>
        /// <returns> true is shrinked. false if failure or no change </returns>
        private static bool shrinkMailboxData(IMailBox mailbox)
        {
            LogWrapper.Logger.Debug("shrinkMailboxData enter");
            bool isSuccessful = false;
            if (mailbox == null)
            {
                LogWrapper.Logger.Fatal("shrinkMailboxData mailbox is null!");
            }
            else
            {
                List<WifiNetwork> wifilist = mailbox.GetWifiNetworks();
                if (wifilist != null && 0 < wifilist.Count)
                {
                    LogWrapper.Logger.Warn($"WIFI will be removed to shrink size. current count:{wifilist.Count}, Removed WIFI:{wifilist[wifilist.Count - 1]}");
                    // RemoveAt edits the list from the inner mailbox, and SetWifiNetworks then
                    // stores that list.
                    wifilist.RemoveAt(wifilist.Count - 1);
                    Results setRet = mailbox.SetWifiNetworks(wifilist);
                    isSuccessful = (setRet == Results.Success);
                }
                else
                {
                    List<WindowsUserSettings> userList = mailbox.GetWindowsUsers();
                    if (userList != null && 0 < userList.Count)
                    {
                        LogWrapper.Logger.Warn($"User will be removed to shrink size. current count:{userList.Count}, Removed User:{userList[userList.Count - 1]}");
                        userList.RemoveAt(userList.Count - 1);
                        Results setRet = mailbox.SetWindowsUsers(userList);
                        isSuccessful = (setRet == Results.Success);
                    }
                    else
                    {
                        // With no profiles and no users there is nothing left to remove. The false
                        // result makes FlushData stop retrying and report the Overflow.
                        LogWrapper.Logger.Fatal("Both WIFI and User is empty, can't be shrinked.");
                        isSuccessful = false;
                    }
                }
            }

            LogWrapper.Logger.Debug("shrinkMailboxData exit isSuccessful:" + isSuccessful);
            return isSuccessful;
        }

        /// <summary>
        /// Get REPAIR Session ID from mailbox
        /// </summary>
        public uint GetSOSRepairSessionID()
        {
            // The error constant is only a starting value; the getter's result always replaces it.
            uint ret = Constants.SELF_HEAL_SESSION_ID_ERROR;
            lock (_syncObj)
            {
                ret = _mailbox.GetSOSRepairSessionID();
            }
            return ret;
        }
        /// <summary>
        /// Set REPAIR Session ID into mailbox
        /// </summary>
        /// <param name="sessionID"></param>
        public Results SetSOSRepairSessionID(uint sessionID)
        {
            // Here the comparison and the write share one lock section, unlike the earlier
            // setters, which read and write in separate sections.
            Results returnResult = Results.Failure;
            lock (_syncObj)
            {
                bool bValueNotChanged = false;
                if (_mailbox.GetSOSRepairSessionID() == sessionID)
                {
                    bValueNotChanged = true;
                }

                if (bValueNotChanged)
                {
                    returnResult = Results.Success;
                }
                else
                {
                    returnResult = _mailbox.SetSOSRepairSessionID(sessionID);
                    if (returnResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }
            return returnResult;
        }

        /// <summary>
        /// Get REPAIR TimeStamp from mailbox
        /// </summary>
        public long GetSOSRepairTimeStamp()
        {
            // The long result starts from the session-id error constant, which the getter's value
            // always replaces.
            long ret = Constants.SELF_HEAL_SESSION_ID_ERROR;
            lock (_syncObj)
            {
                ret = _mailbox.GetSOSRepairTimeStamp();
            }
            return ret;
        }
        /// <summary>
        /// Ticks are compared under the same lock as the write; an equal value returns Success with
        /// no counter change.
        /// </summary>
        public Results SetSOSRepairTimeStamp(long utcTimeTicks)
        {
            Results returnResult = Results.Failure;
            lock (_syncObj)
            {
                bool bValueNotChanged = false;
                if (_mailbox.GetSOSRepairTimeStamp() == utcTimeTicks)
                {
                    bValueNotChanged = true;
                }

                if (bValueNotChanged)
                {
                    returnResult = Results.Success;
                }
                else
                {
                    returnResult = _mailbox.SetSOSRepairTimeStamp(utcTimeTicks);
                    if (returnResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }
            return returnResult;
        }


        /// <summary>
        /// Get REPAIR Attempts from mailbox
        /// </summary>
        public uint GetSOSRepairAttempts()
        {
            uint ret = Constants.SELF_HEAL_SESSION_ID_ERROR;
            lock (_syncObj)
            {
                ret = _mailbox.GetSOSRepairAttempts();
            }
            return ret;
        }

        /// <summary>
        /// Set REPAIR Attempts from mailbox
        /// </summary>
        public Results SetSOSRepairAttempts(uint attempt)
        {
            // Compares and writes the attempt count in one lock section, and raises the counter
            // only when the inner setter succeeded.
            Results returnResult = Results.Failure;
            lock (_syncObj)
            {
                bool bValueNotChanged = false;
                if (_mailbox.GetSOSRepairAttempts() == attempt)
                {
                    bValueNotChanged = true;
                }

                if (bValueNotChanged)
                {
                    returnResult = Results.Success;
                }
                else
                {
                    returnResult = _mailbox.SetSOSRepairAttempts(attempt);
                    if (returnResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }
            return returnResult;
        }

        /// <summary>
        /// Get SOS repair status from mailbox
        /// </summary>
        public SosRepairStatus GetSOSRepairStatus()
        {
            SosRepairStatus ret = SosRepairStatus.SelfHealType_Unknown; ;
            lock (_syncObj)
            {
                ret = _mailbox.GetSOSRepairStatus();
            }
            return ret;
        }

        /// <summary>
        /// Set SOS repair status into mailbox
        /// </summary>
        public Results SetSOSRepairStatus(SosRepairStatus type)
        {
            // Compares the enum value and writes it under one lock, following the other SOS
            // setters.
            Results returnResult = Results.Failure;
            lock (_syncObj)
            {
                bool bValueNotChanged = false;
                if (_mailbox.GetSOSRepairStatus() == type)
                {
                    bValueNotChanged = true;
                }

                if (bValueNotChanged)
                {
                    returnResult = Results.Success;
                }
                else
                {
                    returnResult = _mailbox.SetSOSRepairStatus(type);
                    if (returnResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }
            return returnResult;
        }

        /// <summary>
        /// Get last Repair Session ID which was validated passed
        /// </summary>
        public uint GetLastPassedRepairSessionID()
        {
            uint ret = Constants.SELF_HEAL_SESSION_ID_ERROR;
            lock (_syncObj)
            {
                ret = _mailbox.GetLastPassedRepairSessionID();
            }
            return ret;
        }

        /// <summary>
        /// Set last Repair Session ID which was validated passed
        /// </summary>
        /// <param name="sessionID"></param>
        public Results SetLastPassedSOSRepairSessionID(uint sessionID)
        {
            // bResultUpdated is true when the stored id already equals the argument. In that case
            // Success is returned without a write, so repeated calls with the same id never raise
            // the counter.
            Results returnResult = Results.Failure;
            lock (_syncObj)
            {
                //DIAG-41027
                //[CSE] [Spin and Spell S2] [Optimization] Intermittent failing recovery
                //Check if the latest session id is same to current session id, then just return success.
                bool bResultUpdated = false;
                if (_mailbox.GetLastPassedRepairSessionID() == sessionID)
                {
                    bResultUpdated = true;
                }
                if (bResultUpdated)
                {
                    returnResult = Results.Success;
                }
                else
                {
                    returnResult = _mailbox.SetLastPassedSOSRepairSessionID(sessionID);
                    if (returnResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }

            return returnResult;
        }

        /// <summary>
        /// DIAG-6649. Add for intergrated time converting.
        /// </summary>
        /// <param name="endDateTime"></param>
        /// <returns></returns>
        public bool SetWarrantyEndDateTime(DateTime endDateTime)
        {
            // The instant is converted to UTC and stored as the number of milliseconds after
            // DateTime.MinValue.ToUniversalTime(), written as a string. Example: exactly one day
            // after that base gives "86400000". GetWarrantyEndDateTime uses the same base, so a
            // round trip returns the same instant.
            var toUtc = endDateTime.ToUniversalTime();
            double offsetMilliseconds = (toUtc - DateTime.MinValue.ToUniversalTime()).TotalMilliseconds;
            // double.ToString here and double.TryParse in the getter both use the current culture,
            // so the stored text follows that culture's number format.
            if (Results.Success != SetWarrantyEndDate(offsetMilliseconds.ToString()))
            {
                return false;
            }
            return true;
        }

        public DateTime GetWarrantyEndDateTime()
        {
            string dstEndDate = GetWarrantyEndDate();
            double milesecond;
            // An empty or unparseable stored value gives the base instant instead of an exception.
            if (double.TryParse(dstEndDate, out milesecond))
            {
                return DateTime.MinValue.ToUniversalTime().AddMilliseconds(milesecond);
            }
            //if parse failed, return DateTime.MinValue
            return DateTime.MinValue.ToUniversalTime();
        }

        /// <summary>
        /// Same conversion as SetWarrantyEndDateTime, stored through SetLastWarrantyCallDate.
        /// </summary>
        public bool SetLastWarrantyCallTime(DateTime lastWarrantyCall)
        {
            var toUtc = lastWarrantyCall.ToUniversalTime();
            double offsetMilliseconds = (toUtc - DateTime.MinValue.ToUniversalTime()).TotalMilliseconds;
            if (Results.Success != SetLastWarrantyCallDate(offsetMilliseconds.ToString()))
            {
                return false;
            }
            return true;
        }

        public DateTime GetLastWarrantyCallDateTime()
        {
            string dstLastCall = GetLastWarrantyCallDate();
            double milesecond;
            if (double.TryParse(dstLastCall, out milesecond))
            {
                return DateTime.MinValue.ToUniversalTime().AddMilliseconds(milesecond);
            }
            // Parse failure falls back to the base instant, as GetWarrantyEndDateTime does.
            return DateTime.MinValue.ToUniversalTime();
        }

        public Results SetWarrantyEndDate(string endDateTimeOffset)
        {
            Results finalResult = Results.Failure;
            // The comparison ignores case using invariant culture rules. An unchanged value
            // returns Success without raising the counter.
            if (string.Equals(endDateTimeOffset, GetWarrantyEndDate(), StringComparison.InvariantCultureIgnoreCase))
            {
                finalResult = Results.Success;
                LogWrapper.Logger.Debug("MainMailBox Leave SetWarrantyEndDate equal, endDateTimeOffset:" + endDateTimeOffset);
            }
            else
            {
                lock (_syncObj)
                {
                    finalResult = _mailbox.SetWarrantyEndDate(endDateTimeOffset);
                    LogWrapper.Logger.Debug("MainMailBox Leave SetWarrantyEndDate update ret:" + finalResult + ", endDateTimeOffset:" + endDateTimeOffset);
                    if (finalResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }
            return finalResult;
        }

        public Results SetLastWarrantyCallDate(string lastWarrantyCallDateTimeOffset)
        {
            Results finalResult = Results.Failure;
            // Same case-insensitive comparison as SetWarrantyEndDate.
            if (string.Equals(lastWarrantyCallDateTimeOffset, GetLastWarrantyCallDate(), StringComparison.InvariantCultureIgnoreCase))
            {
                finalResult = Results.Success;
                LogWrapper.Logger.Debug("MainMailBox Leave GetLastWarrantyCallDateTimeTicks equal , lastWarrantyCallTicks:" + lastWarrantyCallDateTimeOffset);
            }
            else
            {
                lock (_syncObj)
                {
                    finalResult = _mailbox.SetLastWarrantyCallDate(lastWarrantyCallDateTimeOffset);
                    LogWrapper.Logger.Debug("MainMailBox Leave SetLastWarrantyCallDatetimeTicks update ret:" + finalResult + ", lastWarrantyCallTicks:" + lastWarrantyCallDateTimeOffset);
                    if (finalResult == Results.Success)
                    {
                        OnMailboxDataUpdated();
                    }
                }
            }
            return finalResult;
        }

        public string GetWarrantyEndDate()
        {
            string finalResult = string.Empty;
            lock (_syncObj)
            {
                finalResult = _mailbox.GetWarrantyEndDate();
            }
            return finalResult;
        }

        public string GetLastWarrantyCallDate()
        {
            string finalResult = string.Empty;
            lock (_syncObj)
            {
                finalResult = _mailbox.GetLastWarrantyCallDate();
            }
            return finalResult;
        }
        /// <summary>
        /// Static helper that works only on the passed list. It removes any entry whose SSID
        /// matches ap's ignoring case, puts ap first and trims the list to 12 entries. A null list
        /// is replaced through ref, and a null ap leaves it untouched.
        /// </summary>
        public static void bindToWifiNetwork(WifiNetwork ap, ref List<WifiNetwork> wifiLst)
        {
            if (ap == null)
                return;

            if (wifiLst == null)
                wifiLst = new List<WifiNetwork>();

            int index = wifiLst.FindIndex(x => String.Compare(x.SSID, ap.SSID, /*ignoreCase*/true) == 0);
            if (index >= 0)
                wifiLst.RemoveAt(index);

            wifiLst.Insert(0, ap);

            //limit max count
            int count = wifiLst.Count();
            // Example: 12 entries and a new SSID give 13 after the insert, and RemoveRange(12, 1)
            // drops the last one.
            if (count > 12)
                wifiLst.RemoveRange(12, count - 12);
        }
        /// <summary>
        /// Adds a profile at the front or updates the stored profile with the same SSID, then
        /// writes the list and raises the counter on Success. A null profile or blank SSID is
        /// logged and ignored.
        /// </summary>
        public void AddWifiNetwork(WifiNetwork newWifiNetwork, bool overwriteAutoConnectSetting = true)
        {
            if (newWifiNetwork == null || string.IsNullOrWhiteSpace(newWifiNetwork.SSID))
            {
                LogWrapper.Logger.Error("[Main Mailbox]Cannot add a null reference of wireless network profile into mailbox!");
                return;
            }
            lock (_syncObj)
            {
                var lst = _mailbox.GetWifiNetworks();
                if (lst == null)
                {
                    LogWrapper.Logger.Debug("There is no existing wireless network profiles in mail box.");
                    lst = new List<WifiNetwork>();
                }
                // With overwriting off, a stored entry equal to the new profile, or equal apart
                // from the auto-connect flag, means nothing is written.
                if(overwriteAutoConnectSetting == false)
                {
                    //check if duplicated with the same AutoConnect in case the setting auto connect is keeped. prepare for overwriteAutoConnectSetting==false senario.
                    if(lst.Find( p => p.Equals(newWifiNetwork)) != null)
                    {
                        LogWrapper.Logger.Debug("MainMailBox Leave from AddWifiNetwork since the wireless network are same: " + newWifiNetwork.SSID);
                        return;
                    }
                    
                    //check if duplicated with different AutoConnect in case the setting auto connect is keeped. prepare for overwriteAutoConnectSetting senario.
                    var temp = newWifiNetwork;
                    // temp refers to the same object, so the flag is flipped on newWifiNetwork
                    // itself for the second search and restored right after it.
                    bool originalAutoConnect = newWifiNetwork.AutoConnect;
                    temp.AutoConnect = !newWifiNetwork.AutoConnect; //Invert auto-connector
                    bool foundInverted = lst.Find(p => p.Equals( temp)) != null;
                    newWifiNetwork.AutoConnect = originalAutoConnect;
                    if(foundInverted)
                    {
                        LogWrapper.Logger.Debug("MainMailBox Leave from AddWifiNetwork since the wireless network are same: " + newWifiNetwork.SSID);
                        return;
                    }
                }

                // Ordinal, case-sensitive SSID match decides between inserting and updating in
                // place.
                var wifilist = lst.Find(x => string.Equals(x?.SSID, newWifiNetwork.SSID, StringComparison.Ordinal));
                if (wifilist == null)
                {
                    LogWrapper.Logger.Debug("Will add the new wireless network profile '" + newWifiNetwork.SSID + "'");
                    // At 12 or more entries, the item at index 11 is removed before the insert at
                    // the front. Example: 12 entries become 11 and then 12 again, with the new
                    // profile first.
                    if (lst.Count >= MAX_PERMITTED_WIFI_PROFILES_NUM)
                    {
                        lst.RemoveAt(MAX_PERMITTED_WIFI_PROFILES_NUM - 1);
                    }
                    lst.Insert(0, newWifiNetwork);
                    LogWrapper.Logger.Debug("Will add the new wireless network profile '" + newWifiNetwork.SSID + "' at the first position.");
                }
                else
                {
                    LogWrapper.Logger.Debug("Will update the existing wireless network profile '" + newWifiNetwork.SSID + "'");
                    // The stored entry is edited in place. Auto-connect is copied only when
                    // overwriting is on, and the entry keeps its position in the list.
                    wifilist.Password = newWifiNetwork.Password;
                    wifilist.Security = newWifiNetwork.Security;
                    wifilist.User = newWifiNetwork.User;
                    if (overwriteAutoConnectSetting)
                    {
                        wifilist.AutoConnect = newWifiNetwork.AutoConnect;
                        LogWrapper.Logger.Info($"[Main Mailbox]The auto connect field of Wi-Fi profile {Utils.ObfuscateMsg.ObfuscateAPname(wifilist.SSID)} will be updated, but not kept.");
                    }
                    else
                    {
                        LogWrapper.Logger.Info($"[Main Mailbox]The auto connect field of Wi-Fi profile {Utils.ObfuscateMsg.ObfuscateAPname(wifilist.SSID)} will be kept, but not overwritten.");
                    }
                    wifilist.IsHidden = newWifiNetwork.IsHidden;
                    wifilist.WifiProxy = newWifiNetwork.WifiProxy;
                }

                // The whole list is written back. The counter rises only on Success; a failure is
                // just logged.
                if (Results.Success == _mailbox.SetWifiNetworks(lst))
                {
                    LogWrapper.Logger.Info("Wireless network '" + (newWifiNetwork.SSID ?? string.Empty) + "' will be saved at the first position.");
                    OnMailboxDataUpdated();
                }
                else
                {

                    LogWrapper.Logger.Error("Failed to add wireless network '" + (newWifiNetwork.SSID ?? string.Empty) + "'.");
                }
            }
        }
        /// <summary>
        /// Clears the per-session collection that AddWiredNetwork uses for its cap. The clear runs
        /// without taking _syncObj.
        /// </summary>
        public void CleanCachedWiredIPColloection()
        {
            _WiredIPCollection.Clear();
        }

        /// <summary>
        /// Records a wired IPv4 setting. At most MAX_PERMITTED_LAN_IP_NUM (2) distinct settings are
        /// accepted per session, and the stored list keeps at most 2 entries, dropping the oldest.
        /// </summary>
        public void AddWiredNetwork(IPV4Configuration argWiredNetwork)
        {
            lock (this._syncObj)
            {
                if (argWiredNetwork == null)
                    return;


                //DIAG-30586 01.42.00.00 CSE Tracker build\BIOS Update
                //only accure data between current operation
                if (_WiredIPCollection.Count >= MAX_PERMITTED_LAN_IP_NUM)
                {
                    // Once the session collection holds 2 entries, every later call returns here,
                    // even for a setting already seen, until CleanCachedWiredIPColloection runs.
                    LogWrapper.Logger.Debug("MainMailBox Leave from AddWiredNetwork since the IP count reach the Max count: " + argWiredNetwork.IP.ToString());
                    return;
                }
                if (_WiredIPCollection.Find(p => p.Equals(argWiredNetwork)) == null)
                {
                    _WiredIPCollection.Add(argWiredNetwork);
                }



                var ipList = this._mailbox.GetIpv4Configurations();
                if (ipList == null)
                {
                    ipList = new List<IPV4Configuration>();
                }

                ////DIAG-30586 01.42.00.00 CSE Tracker build\BIOS Update 
                IPV4Configuration tmp = ipList.Find(p => p.Equals(argWiredNetwork));
                // A setting already in the stored list is not added again, and the counter stays
                // unchanged.
                if (tmp != null)
                {
                    LogWrapper.Logger.Debug("MainMailBox Leave from AddWiredNetwork since the wired network are same: " + tmp.IP.ToString());
                    return;
                }
                ipList.Add(argWiredNetwork);
                // Example: stored [A,B] plus C gives [A,B,C], and removing the first entry leaves
                // [B,C].
                if (ipList.Count > MAX_PERMITTED_LAN_IP_NUM)
                    ipList.Remove(ipList.First());

                var rtn = this._mailbox.SetIpv4Configurations(ipList);
                if (rtn == Results.Success)
                {
                    OnMailboxDataUpdated();
                }
            }
        }


        //DIAG-24058
        /// <summary>
        /// Set REQUIRE_ENABLE_BL flag into mailbox
        /// </summary>
        public Results SetRequireEnableBL(bool required)
        {
            Results result = Results.Failure;
            // The stored flag is read in its own lock section; the write happens only when it
            // differs.
            if (GetRequireEnableBL() == required)
            {
                result = Results.Success;
            }
            else
            {
                lock (_syncObj)
                {
                    result = _mailbox.SetRequireEnableBL(required);
                    if (result == Results.Success)
                    {
                        this.OnMailboxDataUpdated();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Get REQUIRE_ENABLE_BL flag from mailbox
        /// </summary>
        public bool GetRequireEnableBL()
        {
            bool ret = false;
            lock (_syncObj)
            {
                ret = _mailbox.GetRequireEnableBL();
            }
            return ret;
        }


        //DIAG-24540
        public Results SetRemoteLogRequestID(string requestID)
        {
            Results result = Results.Failure;
            // String == makes null match null, so clearing an already empty id is a no-op.
            if (GetRemoteLogRequestID() == requestID)
            {
                result = Results.Success;
            }
            else
            {
                lock (_syncObj)
                {
                    result = _mailbox.SetRemoteLogRequestID(requestID);
                    if (result == Results.Success)
                    {
                        this.OnMailboxDataUpdated();
                    }
                }
            }
            return result;
        }

        public string GetRemoteLogRequestID()
        {
            string ret;
            lock (_syncObj)
            {
                ret = _mailbox.GetRemoteLogRequestID();
            }
            return ret;
        }

        #region private vars
        public enum InstanceCreateOption
        {
            Create,                     //create when not created.
            BlockUtilInit,              //create instance if not create and block until true.
            ReturnCurrent,              //CurrentInstance if create or null if not created.
        }
        public static readonly string Local_Flush_Mailbox_FileName = "mailbox.data";
        /// <summary>
        /// Built from the root of the drive that holds the system directory, so the file follows
        /// the system drive.
        /// </summary>
        public static readonly string Local_Flush_Mailbox_File_FullPath = Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), @"temp\Torritix\SARemediation\mailbox\" + Local_Flush_Mailbox_FileName);
        private const int instance_spinlock_timeout_ms = 100;
        /// <summary>
        /// Upper bound for Dispose's wait on exitEventWait.
        /// </summary>
        private const int wait_thread_timeout_ms = 1000;
        /// <summary>
        /// 1800000 ms is 30 minutes, the longest the flush thread sleeps between checks.
        /// </summary>
        private const int flush_interval_ms = 1800000;
        /// <summary>
        /// Used by AddWifiNetworkList and AddWifiNetwork; bindToWifiNetwork caps at the literal 12
        /// instead.
        /// </summary>
        private const int MAX_PERMITTED_WIFI_PROFILES_NUM = 12;
        /// <summary>
        /// Limits both the per-session wired collection and the stored IPv4 list.
        /// </summary>
        private const int MAX_PERMITTED_LAN_IP_NUM = 2;
        /// <summary>
        /// Volatile so the unlocked check in GetInstance reads the published reference.
        /// </summary>
        private static volatile MainMailBox _mainmailbox = null;
        /// <summary>
        /// The inner data that every item call forwards to. Load, LoadMailboxData and ResetData
        /// replace it under _syncObj.
        /// </summary>
        private volatile IMailBox _mailbox = null;

        /// <summary>
        /// Static, so its value survives Dispose and carries over to a new instance until that
        /// instance's LoadMailboxData sets it again.
        /// </summary>
        private static bool initialized=false;

        /// <summary>
        /// Static result of the last LoadMailboxData. FlushData uses it as one of its two write
        /// conditions.
        /// </summary>
        private static bool isLoadedSuccess = false;
        /// <summary>
        /// Static read-only switch set through InitReadonlyMailBox and used by extraction and
        /// FlushData.
        /// </summary>
        private static bool isReadonlyMailBox = false;

        //BIOS module.
        //DIAG-30586 01.42.00.00 CSE Tracker build\BIOS Update
        private List<IPV4Configuration> _WiredIPCollection = new List<IPV4Configuration>();

        /// <summary>
        /// Count of changes since the last successful write. Volatile for the unlocked pre-check in
        /// Save; it is changed only under _syncObj.
        /// </summary>
        private volatile int _updateCounter = 0;
        /// <summary>
        /// Static, so ValidateMailbox runs at most once per process, even across instances.
        /// </summary>
        private static bool _validated = false;

        //The sync object
        private static Object _syncRoot = new Object();
        /// <summary>
        /// Guards _mailbox, the counter, the flush target and the thread reference for this
        /// instance. Static flags such as initialized are also set under it.
        /// </summary>
        private Object _syncObj = new Object();

        /// <summary>
        /// Set by the first installing Load and cleared by the thread itself when it ends.
        /// </summary>
        private Thread _threadFlush;
        /// <summary>
        /// Set by Dispose and read by the flush loop; once true, the thread finishes with a final
        /// flush.
        /// </summary>
        private volatile bool _stopSaveProc = false;
        /// <summary>
        /// Set by LoadMailboxData. When false, the thread never flushes and changes are written
        /// only through Save, the exports or the debug switch.
        /// </summary>
        private bool _shouldFlushPeriod = false;
        private static string _lastError = "";

        /// <summary>
        /// Signalled by Dispose to cut short the 30-minute wait.
        /// </summary>
        private AutoResetEvent saveEventWait = new AutoResetEvent(false);
        /// <summary>
        /// Signalled by the exiting flush thread when it stopped because of the stop flag; Dispose
        /// waits on it.
        /// </summary>
        private AutoResetEvent exitEventWait = new AutoResetEvent(false);

        /// <summary>
        /// Null until LoadMailboxData chooses flash or a file; immediate saves and resets use it.
        /// </summary>
        private IStorageDestination _flushTargetStorage;
        private MailboxType _flushTargetFormatType = MailboxType.ProtoBuffer;
        /// <summary>
        /// Format detected by the last installing Load; GetLoadedFormat reports it.
        /// </summary>
        private MailboxType _loadedFormat = MailboxType.Unknown;
        #endregion

    }
}
