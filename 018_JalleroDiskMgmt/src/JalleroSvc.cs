/*
 * Acts as a single shared front end over an in-process disk engine and keeps a snapshot of its
 * disks. Init creates the engine and applies layout settings. InitLoadDisks or ReloadAllDisks then
 * builds the disk list, and the queue methods (create, connect, discard, apply) change engine
 * state and rebuild that list. Most public methods that reach the engine first take the
 * JalleroSvcSync busy flag, return SERR_ENGINE_BUSY if another thread holds it, and release it in
 * a finally block. The disk list is guarded by sysinfoLock, and every rebuild runs
 * UpdateConfiguration before FillWindowsPartitions, which overlays Windows installation details on
 * matching partitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jallero.DiskMgmt
{
    public class JalleroSvc
    {
        /// <summary>
        /// Hands the private UpdateConfiguration and ApplyChanges to JalleroSvcSync, which exposes
        /// them through its own methods. The same SvcSync instance is later passed to every disk
        /// object built in UpdateConfiguration.
        /// </summary>
        private JalleroSvc()
        {
            SvcSync = new JalleroSvcSync(UpdateConfiguration, ApplyChanges);
        }

        /// <summary>
        /// Returns the one instance created when the type is initialized, so every caller shares
        /// the engine, the busy flag and the disk snapshot.
        /// </summary>
        public static JalleroSvc GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// To make thread safe singleton (not lazy initialization)
        /// </summary>
        private static readonly JalleroSvc instance = new JalleroSvc();

        /// <summary>
        /// Assigned only by Init. Most methods call it without a null check, so Init must run
        /// before them; Close and AbortPendingChanges check for null because they may run first.
        /// </summary>
        private volatile IHdmEngineLogger m_logger;

        /// <summary>
        /// Stays null until Init creates the engine. It is reset to null when Init fails to apply
        /// the config directory or layout settings, and after Close, so the next Init builds a
        /// fresh engine.
        /// </summary>
        protected volatile IHdmengineApi hdmApi = null;
        /// <summary>
        /// Written by InitLoadDisks after a successful engine Init; it stays null if InitLoadDisks
        /// has not initialized the engine.
        /// </summary>
        public volatile string engineVersion;

        /// <summary>
        /// Sticky flag: Close and IsRebootRequired OR the engine's reboot state into it, and
        /// nothing in this class clears it, so once true it stays true even after Close.
        /// </summary>
        private bool rebootRequired = false;

        /// <summary>
        /// Current disk snapshot. UpdateConfiguration replaces its contents wholesale, and every
        /// read or change happens under sysinfoLock.
        /// </summary>
        private List<IDisk> disks = new List<IDisk>();
        private readonly object sysinfoLock = new object();

        /// <summary>
        /// Busy flag shared with every disk object, so engine calls made here and through the disks
        /// are serialized.
        /// </summary>
        private readonly JalleroSvcSync SvcSync;

        /// <summary>
        /// Created by Init together with the engine and bound to it; null before the first Init.
        /// </summary>
        private volatile JalleroUtils svcUtils;

        public JalleroUtils GetUtils()
        {
            return svcUtils;
        }

        public List<IDisk> GetDisksList()
        {
            lock (sysinfoLock)
            {
                // Hands out a new list so callers can iterate without holding the lock. The IDisk
                // objects themselves are shared, and a later rebuild marks them invalid rather
                // than updating them.
                return new List<IDisk>(disks);
            }
        }

        public CachedProgress GetCachedProgress()
        {
            // Does not take the busy flag. Without an engine it logs a warning and returns an
            // empty progress object, which needs m_logger, so Init must have run.
            if (hdmApi == null)
            {
                m_logger.Warn("No cached progress for null Hdmengine");
                return new CachedProgress();
            }
            return hdmApi.GetCachedProgress();
        }

        /// <summary>
        /// Load disks only, init engine required before
        /// </summary>
        /// <returns>True if Disks are loaded</returns>
        public DiskMgmtOperationStatus InitLoadDisks()
        {
            try
            {
                // If acquisition fails, the finally block still calls ReleaseEngine; the owner
                // check there keeps this from clearing a flag held by another thread.
                if (!SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }
                // Expects hdmApi to exist, so Init must have run. The engine Init is done only
                // once per engine object, and later calls skip straight to the reload.
                if (!hdmApi.IsInited())
                {
                    // The local engineVersion shadows the field; it is copied to the field only
                    // after a successful engine Init.
                    uint status = hdmApi.Init(HdmclientInitFlags.None, out string engineVersion);
                    if (status != Err.HDME_ERR_Success)
                    {
                        m_logger.Error($"Hdmengine init failed | status = {status}");
                        return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                    }
                    this.engineVersion = engineVersion;
                    m_logger.Info("Hdmengine initialized version: " + this.engineVersion);
                }
                else
                {
                    m_logger.Info("Hdmengine InitLoadDisks was already called before");
                }
            }
            finally { SvcSync.ReleaseEngine(); }

            // Runs after the finally block has released the flag, because ReloadAllDisks acquires
            // it itself and would otherwise report busy. It passes false because the engine was
            // just initialized and needs no Reload.
            return ReloadAllDisks(false);
        }

        /// <summary>
        /// Get various info about the current operation in the engine - its status
        /// and the reason in case the engine broke during operation execution.
        /// If the engine was busy it returns false
        /// </summary>
        /// <returns>True if was able to access the engine, false otherwise</returns>
        public DiskMgmtOperationStatus GetRestartOperationInfo(out RestartOperationInfoExtracted restartOperationInfo)
        {
            try
            {
                if (!SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    // The out value must be assigned on the busy path, so it is set to its default
                    // and the busy status is returned.
                    restartOperationInfo = default(RestartOperationInfoExtracted);
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                // Only reads the restart info and does not refresh the disk snapshot; the status
                // is mapped through ErrorFromStatus whether it succeeded or not.
                uint status = hdmApi.GetRestartOperationInfo(out restartOperationInfo);

                if (status != Err.HDME_ERR_Success)
                {
                    m_logger.Error($"Hdmengine GetRestartOperationInfo | status = {status}");
                }
                else
                {
                    m_logger.Info("Hdmengine GetRestartOperationInfo success");
                    m_logger.Info(" Status:" + restartOperationInfo.operationStatus + "\n");
                    m_logger.Info(" Broken code:" + restartOperationInfo.operationBrokenCode + "\n");
                }
                return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
            }
            finally { SvcSync.ReleaseEngine(); }
        }

        /// <summary>
        /// Emit the event to resume the last engine operation.
        /// </summary>
        /// <returns></returns>
        public DiskMgmtOperationStatus ResumeRestartOperation()
        {
            // Preset to success so the mapped value at the end is defined even though the engine
            // call is inside the try.
            uint status = Err.HDME_ERR_Success;
            try
            {
                if (!SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                // The busy path returns from inside the try, so in that case the reload below is
                // skipped.
                status = hdmApi.ResumeRestartOperation();

                if (status != Err.HDME_ERR_Success)
                {
                    m_logger.Error($"Hdmengine ResumeRestartOperation | status = {status}");
                }
                else
                {
                    m_logger.Info("Hdmengine ResumeRestartOperation success");
                }


            }
            finally { SvcSync.ReleaseEngine(); }

            // Runs after the flag is released, because ReloadAllDisks takes the flag itself. It
            // reloads the engine and rebuilds the snapshot even when the resume failed; its result
            // is not used, and the caller gets only the resume status.
            ReloadAllDisks(true);
            return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
        }

        /// <summary>
        /// Emit the event to discard restart operation.
        /// </summary>
        /// <returns></returns>
        public DiskMgmtOperationStatus DiscardRestartOperation()
        {
            try
            {
                if (!SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                // Unlike ResumeRestartOperation, this leaves the disk snapshot untouched.
                uint status = hdmApi.DiscardRestartOperation();
                if (status != Err.HDME_ERR_Success)
                {
                    m_logger.Error($"Hdmengine DiscardRestartOperation | status = {status}");
                }
                else
                {
                    m_logger.Error("Hdmengine DiscardRestartOperation success");
                }


                return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
            }
            finally { SvcSync.ReleaseEngine(); }
        }

        /// <summary>
        /// Init engine, it will be impossible to change ConfigDirPath
        /// </summary>
        /// <param name="configDir">If configDir is null or empty the engine will use default</param>
        /// <returns>True if engine inited, false otherwise (may be already inited)</returns>
        public DiskMgmtOperationStatus Init(IHdmEngineLogger logger,
            ICallbackReport defaultCallbackReport,
            string configDir = null,
            string copyright = null,
            string customBsName = null,
            string vendor = null,
            string product = null,
            LayoutSettingsLogsWriteMode logsWriteMode = LayoutSettingsLogsWriteMode.Operation,
            LayoutSettingsLogsTraceLevel traceLevel = LayoutSettingsLogsTraceLevel.Brief,
            LayoutSettingsDataLossProtectionPolicy dataLossProtectionPolicy = LayoutSettingsDataLossProtectionPolicy.Fast,
            bool enableBdeResize = true,
            bool showStorageSpacePoolDisks = false)
        {
            try
            {
                // The logger is stored before the busy check so that the busy path can log.
                m_logger = logger;

                if (!SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }
                uint status = Err.HDME_ERR_Success;
                // The engine is created only on the first successful Init. Later calls skip
                // creation, so their configDir and customBsName are not used, but the layout
                // settings below are applied again.
                if (hdmApi == null)
                {

                    m_logger.Debug("Hdmengine will init");
                    hdmApi = new HdmengineInProcess(defaultCallbackReport, m_logger, customBsName);
                    // A null or empty configDir leaves the engine's default. If the directory is
                    // rejected, hdmApi is reset so that the next Init starts over.
                    if (!string.IsNullOrEmpty(configDir))
                    {
                        status = hdmApi.SetConfigDirectory(configDir);
                        if (status != Err.HDME_ERR_Success)
                        {
                            m_logger.Error($"Can'not change config directory | status = {status}");

                            hdmApi = null;
                            return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                        }
                    }
                    // Built after the config directory is set, so the utilities share this exact
                    // engine object.
                    svcUtils = new JalleroUtils(hdmApi, m_logger);

                    // The status of the pending-reboot update is only logged and does not affect
                    // the result.
                    uint updateStatus = hdmApi.UpdatePendingReboot();
                    m_logger.Debug($"Hdmengine update reboot err = {updateStatus}, need reboot = {hdmApi.IsNeedReboot()}");
                }
                else
                {
                    m_logger.Warn("Hdmengine already initialized");
                }

                m_logger.Info("Will change layout type for changes");
                // Runs on every Init call that gets the flag, whether or not the engine was just
                // created. The logger supplies the bluescreen log directory.
                status = hdmApi.ChangeLayoutSettings(
                    true,
                    m_logger.BluescreenLogDir,
                    copyright,
                    vendor,
                    product,
                    logsWriteMode,
                    traceLevel,
                    dataLossProtectionPolicy,
                    enableBdeResize,
                    showStorageSpacePoolDisks
                );
                if (status != Err.HDME_ERR_Success)
                {
                    m_logger.Error($"Can'not change layout for changes | status = {status}");
                    // A layout failure discards the engine, so the caller must call Init again
                    // before other methods can use it.
                    hdmApi = null;
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                }
                return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
            }
            finally { SvcSync.ReleaseEngine(); }
        }

        //SYNC: required
        private DiskMgmtOperationStatus UpdateConfiguration(bool tryRecoverWinInfo = true)
        {
            // Callers must hold the busy flag. The rebuild works in two locked phases: old disks
            // are marked invalid and removed, the engine is queried outside the lock, and then new
            // disk objects are built under the lock.
            uint status = Err.HDME_ERR_Success;
            {
                m_logger.Info("Will drop current disks and partitions");
                // The old disks are kept only so that their Windows info can be carried over to
                // matching new partitions when tryRecoverWinInfo is set.
                List<IDisk> myDisksCopy = new List<IDisk>();
                lock (sysinfoLock)
                {
                    foreach (Disk d in disks)
                    {
                        d.setInvalid();
                        myDisksCopy.Add(d);
                    }
                    // The list is emptied before the engine query, so if GetDisksInfo fails the
                    // snapshot is left empty rather than stale.
                    disks.Clear();
                }
                m_logger.Info("Will get disks information");
                status = hdmApi.GetDisksInfo(out DiskInfoExtracted[] infos);
                if (status != Err.HDME_ERR_Success)
                {
                    m_logger.Error($"Hdmengine can'not get machine disks info | status : {status}");
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                }

                m_logger.Info("Will fill disks snapshot");
                lock (sysinfoLock)
                {
                    foreach (DiskInfoExtracted diskInfo in infos)
                    {
                        IDisk disk = null;

                        // The VirtualDrive flag is checked before Ssd, so a disk flagged as both
                        // becomes DiskVirtual; a disk with neither flag becomes a plain Disk.
                        if ((diskInfo.Flags & DiskFlags.VirtualDrive) != 0)
                        {
                            disk = new DiskVirtual(diskInfo, this.SvcSync, hdmApi, m_logger);
                        }
                        else if ((diskInfo.Flags & DiskFlags.Ssd) != 0)
                        {
                            disk = new DiskSsd(diskInfo, this.SvcSync, hdmApi, m_logger);
                        }
                        else
                        {
                            disk = new Disk(diskInfo, this.SvcSync, hdmApi, m_logger);
                        }

                        // DiscardLastTask, DiscardAllTasks, ConnectVirtualDisk and
                        // SvcSync.UpdateConfiguration pass true. ReloadAllDisks and ApplyChanges
                        // pass false and call FillWindowsPartitions afterwards instead.
                        if (tryRecoverWinInfo)
                        {
                            foreach (IDisk dcopy in myDisksCopy)
                            {
                                // An old disk counts as the same disk only when its number, ID,
                                // size, serial number and layout type all match. For example, a
                                // disk whose size changed after a resize keeps no recovered
                                // Windows info.
                                if (disk.DiskNumber != dcopy.DiskNumber || !disk.DiskID.Equals(dcopy.DiskID) || disk.DiskSizeBytes != dcopy.DiskSizeBytes || disk.SerialNumber != dcopy.SerialNumber || disk.GetLayoutType() != dcopy.GetLayoutType())
                                {
                                    continue;
                                }

                                List<Partition> partitionsCopy = dcopy.GetPartitions();
                                // Despite its name, previousPartitions holds the partitions of the
                                // newly built disk, which receive the copied values.
                                List<Partition> previousPartitions = disk.GetPartitions();

                                foreach (Partition pcopy in partitionsCopy)
                                {
                                    // Only old partitions marked as holding an installed OS have
                                    // Windows info to carry over.
                                    if (!pcopy.HasInstalledOS)
                                    {
                                        continue;
                                    }

                                    foreach (Partition pcurrent in previousPartitions)
                                    {
                                        // A new partition takes the old one's Windows fields only
                                        // when file system type, serial number, GPT partition ID,
                                        // MBR type, partition number, start offset and size all
                                        // match.
                                        if (pcurrent.FsType == pcopy.FsType && 
                                            pcurrent.SerialNumber == pcopy.SerialNumber && 
                                            pcurrent.GptInfoPartId == pcopy.GptInfoPartId && 
                                            pcurrent.MbrTypeEx == pcopy.MbrTypeEx && pcurrent.SerialNumber == pcopy.SerialNumber && 
                                            pcurrent.PartitionNumber == pcopy.PartitionNumber && 
                                            pcurrent.StartOffset == pcopy.StartOffset && pcurrent.SizeBytes == pcopy.SizeBytes
                                            )
                                        {
                                            pcurrent.WindowsInfoB64Bit = pcopy.WindowsInfoB64Bit;
                                            pcurrent.WindowsInfoBServer = pcopy.WindowsInfoBServer;
                                            pcurrent.WindowsInfoBuildNumber = pcopy.WindowsInfoBuildNumber;
                                            pcurrent.WindowsInfoDescription = pcopy.WindowsInfoDescription;
                                            pcurrent.WindowsInfoType = pcopy.WindowsInfoType;
                                            pcurrent.WindowsInfoVersion = pcopy.WindowsInfoVersion;
                                            pcurrent.WindowsInfoVersionServer = pcopy.WindowsInfoVersionServer;
                                            pcurrent.HasInstalledOS = pcopy.HasInstalledOS;
                                        }
                                    }
                                }
                            }
                        }
                        // Each disk reported by the engine is added, whether or not any Windows
                        // info was recovered for it.
                        disks.Add(disk);
                    }
                }
            }
            return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
        }

        /// <summary>
        /// Begin to use API (reload disks)
        /// Hdmengine init and reload on first call, check disk only on next calls
        /// </summary>
        /// <returns>True if operation done, call GetPendingStatus to get the result</returns>
        public DiskMgmtOperationStatus ReloadAllDisks(bool engineReload)
        {
            try
            {
                if (!SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                // Only a reload requested by the caller calls the engine's Reload; InitLoadDisks
                // passes false and ResumeRestartOperation passes true.
                uint status = Err.HDME_ERR_Success;
                //Only first LoadDisks call engine.reload
                //because on init incomplete operation info will be reloaded
                if (engineReload)
                {
                    m_logger.Debug("Hdmengine will reload");
                    status = hdmApi.Reload();
                    if (status != Err.HDME_ERR_Success)
                    {
                        m_logger.Error($"Hdmengine reload failed: {status}");
                        return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                    }
                }
                // Both steps run while this method holds the flag. Windows info is filled only if
                // the disk list was rebuilt successfully; otherwise the rebuild's error is
                // returned.
                DiskMgmtOperationStatus diskMgmtOperationStatus = UpdateConfiguration(false);
                if (diskMgmtOperationStatus == DiskMgmtOperationStatus.SERR_SUCCESS)
                {
                    diskMgmtOperationStatus = FillWindowsPartitions();
                }
                return diskMgmtOperationStatus;
            }
            finally { SvcSync.ReleaseEngine(); }
        }

        /// <summary>
        /// Call this function after LoadDisks
        /// </summary>
        /// <returns>True if changes was succesfully applied, restart required if</returns>
        public DiskMgmtOperationStatus Close()
        {
            try
            {
                if (!SvcSync.TryAqquireEngine())
                {
                    // Close may be called before Init, so each log call is guarded against a null
                    // logger.
                    if (m_logger != null)
                    {
                        m_logger.Debug("Hdmengine is busy");
                    }
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }
                if (m_logger != null)
                {
                    m_logger.Debug("Hdmengine will close");
                }
                // With no engine there is nothing to close, and the call counts as success.
                if (hdmApi == null)
                {
                    if (m_logger != null)
                    {
                        m_logger.Warn("Hdmengine not initialized");
                    }

                    return DiskMgmtOperationStatus.SERR_SUCCESS;
                }

                // The engine's reboot need is read before Close, while hdmApi is still valid, and
                // folded into the sticky flag.
                rebootRequired |= hdmApi.IsNeedReboot();
                uint status = hdmApi.Close(false, false);
                // A clean close is turned into HDME_ERR_ApplyNeedRestart when a reboot is pending,
                // so that status is what reaches the caller after mapping. A failed close keeps
                // its own status.
                if (status == Err.HDME_ERR_Success && rebootRequired)
                {
                    status = Err.HDME_ERR_ApplyNeedRestart;
                }
                if (m_logger != null)
                {
                    m_logger.Info($"Hdmengine closed | status: {status}");
                }

                // Dropping the engine means the next Init creates a new one, and every engine
                // method needs Init again.
                hdmApi = null;
                return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);

            }
            finally { SvcSync.ReleaseEngine(); }
        }

        /// <summary>
        /// Does not take the busy flag. Without an engine it returns the stored value, which stays
        /// true once any check has set it.
        /// </summary>
        public bool IsRebootRequired()
        {
            if (hdmApi != null)
            {
                rebootRequired |= hdmApi.IsNeedReboot();
            }

            return rebootRequired;
        }

        public DiskMgmtOperationStatus QueuedOperationsRequireRestart(out IsRebootRequiredType rebootType)
        {
            // The out value is preset so it is defined on the no-engine path, which returns
            // SERR_STUB_INIT.
            rebootType = IsRebootRequiredType.RebootNotRequired;
            if (hdmApi != null)
            {
                return DiskMgmtOperationStatusExtention.ErrorFromStatus(hdmApi.QueuedOperationsRequireRestart(out rebootType));
            }

            return DiskMgmtOperationStatus.SERR_STUB_INIT;
        }

        /// <summary>
        /// Apply all pending tasks to disks
        /// </summary>
        /// <returns>True if changes was succesfully applies, restart required if is also true</returns>
        public DiskMgmtOperationStatus ApplyChanges(bool bRebootForce = false)
        {
            try
            {
                if (!SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                uint status = Err.HDME_ERR_Success;
                m_logger.Info("Will apply queue operations");
                // bRebootForce is passed straight to the engine's Apply.
                status = hdmApi.Apply(bRebootForce);

                // HDME_ERR_ApplyNeedRestart is logged as success, since it means the changes went
                // through but need a restart.
                if (status != Err.HDME_ERR_Success && status != Err.HDME_ERR_ApplyNeedRestart)
                {
                    m_logger.Error("Hdmengine apply failed 0x{0:X}", status);
                }
                else
                {
                    m_logger.Info("Hdmengine apply success");
                }

                //VERY IMPORTANT:
                //Engine may break on HDME_ERR_ApplyNeedRestart (corrupted templateDisk)
                //Requires restart and do not report that disk corrupted
                if (status == Err.HDME_ERR_ApplyNeedRestart)
                {
                    m_logger.Info("Need restart");
                }

                // The clear status is only logged and does not change the result.
                uint clearStatus = hdmApi.ClearBluescreenResult();
                m_logger.Debug($"Clear bluescreen error before restart, status = {clearStatus}");

                // The snapshot is rebuilt whether the apply succeeded or not, so the disk list
                // reflects what the engine holds now.
                DiskMgmtOperationStatus configurationStatus = UpdateConfiguration(false);
                if (configurationStatus == DiskMgmtOperationStatus.SERR_SUCCESS)
                {
                    configurationStatus = FillWindowsPartitions();
                }

                // A clean apply returns the refresh status. Any other apply status is returned
                // instead; for example, HDME_ERR_ApplyNeedRestart is reported even when the
                // refresh succeeded.
                return (status == Err.HDME_ERR_Success) ? configurationStatus : DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
            }
            finally { SvcSync.ReleaseEngine(); }
        }

        /// <summary>
        /// Discard just added task
        /// </summary>
        /// <returns>True if single change was discarded</returns>
        public DiskMgmtOperationStatus DiscardLastTask()
        {
            try
            {
                if (!SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }
                uint status = Err.HDME_ERR_Success;
                m_logger.Info("Will discard last queue operation");
                status = hdmApi.Discard();
                if (status != Err.HDME_ERR_Success)
                {
                    m_logger.Error($"Hdmengine discard last failed {status}");
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                }

                m_logger.Info("Hdmengine discard last success");

                // The refresh result is not used, and Windows info is copied from the old snapshot
                // instead of being queried from the engine again.
                UpdateConfiguration(true);
                return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
            }
            finally { SvcSync.ReleaseEngine(); }
        }

        /// <summary>
        /// Discard all pending changes to disks
        /// </summary>
        /// <returns>True if all pending changes was removed from queue</returns>
        public DiskMgmtOperationStatus DiscardAllTasks()
        {
            try
            {
                if (!SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                uint status = Err.HDME_ERR_Success;
                m_logger.Info("Will discard all queue operations");
                status = hdmApi.DiscardAll();
                if (status != Err.HDME_ERR_Success)
                {
                    m_logger.Error($"Hdmengine discard all failed {status}");
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                }

                m_logger.Info("Hdmengine discard all success");
                // As in DiscardLastTask, the refresh result is not used and Windows info is
                // carried over from the previous snapshot.
                UpdateConfiguration(true);
                return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
            }
            finally { SvcSync.ReleaseEngine(); }
        }

        /// <summary>
        /// Create virtual disk
        /// </summary>
        /// <param name="path">Path can not be null or empty to file with explicit vendor extension ".vhd" in case VdVendorType.VHD type and ".vdi" in case VdVendorType.VDI
        /// Or it can be .vhdx
        /// </param>
        /// <param name="sizeBytes">Remain size bytes</param>
        /// <param name="bFixed">Whether to create disk as fixed type</param>
        /// <returns>True if queued, call GetPendingStatus to determine operation result</returns>
        public DiskMgmtOperationStatus CreateVirtualDisk(ICallbackReport callbackReport, string path, ulong sizeBytes, VdVendorType vdVendor = VdVendorType.Vhd, bool bFixed = false, bool bAttach = false)
        {
            try
            {
                if (!SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }
                // The caller's callbacks are installed on the engine before the create call; they
                // stay set after this method returns.
                hdmApi.SetCallbacks(callbackReport);
                m_logger.Info("Will create virtual disc " + path);
                // Only the engine call is made here; the disk snapshot is not refreshed.
                uint status = hdmApi.DiskCreateVd(path, sizeBytes, vdVendor, bFixed, bAttach);

                if (status != Err.HDME_ERR_Success)
                {
                    m_logger.Error($"Can'not queue create virtual drive {status}");
                }
                else
                {
                    m_logger.Info("Disk container " + path + " created");
                }

                return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
            }
            finally { SvcSync.ReleaseEngine(); }
        }

        /// <summary>
        /// After a successful connect and refresh, it returns the snapshot disk whose number equals
        /// the number reported by the engine, or null if none matches. connectStatus carries the
        /// status.
        /// </summary>
        public IDisk ConnectVirtualDisk(ICallbackReport callbackReport, string path, out uint diskNumber, out DiskMgmtOperationStatus connectStatus, bool bReadOnly = false)
        {
            try
            {
                if (!SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    connectStatus = DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                    // Both out values must be assigned on the busy path, so diskNumber is set to
                    // zero and null is returned.
                    diskNumber = 0;
                    return null;
                }
                hdmApi.SetCallbacks(callbackReport);
                m_logger.Info("Will connect virtual disc " + path);
                uint status = hdmApi.DiskConnectVd(path, out diskNumber, bReadOnly);
                if (status != Err.HDME_ERR_Success)
                {
                    m_logger.Error($"Can'not queue connect virtual drive {status}");
                }
                else
                {
                    m_logger.Info($"Disk container {path} connected to {diskNumber}");
                    // The refresh recovers Windows info from the previous snapshot so that the new
                    // disk list can be searched for the connected drive.
                    status = (uint)UpdateConfiguration(true);
                }
                connectStatus = DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                lock (sysinfoLock)
                {
                    // Linear search of the rebuilt list, returning the first disk whose number
                    // matches.
                    foreach (Disk d in disks)
                    {
                        if (d.DiskNumber == diskNumber)
                        {
                            return d;
                        }
                    }
                }
                return null;
            }
            finally { SvcSync.ReleaseEngine(); }
        }

        /// <summary>
        /// Wait until pending operation will finished
        /// </summary>
        public void AbortPendingChanges(bool askConfirmation, bool waitOperation)
        {
            // This method does not take the busy flag, so it can run while another thread holds it
            // during an engine operation.
            if (m_logger != null)
            {
                m_logger.Info($"Will break operation ask confirm: {askConfirmation}, wait last: {waitOperation}");
            }
            if (hdmApi != null)
            {
                hdmApi.BreakOperation(askConfirmation, waitOperation);
            }
            if (m_logger != null)
            {
                m_logger.Info("Hdmengine break, last operation will abort");
            }
        }

        private DiskMgmtOperationStatus FillWindowsPartitions()
        {
            // Windows fields on every partition are reset first, so a partition the engine no
            // longer reports loses its old OS info.
            lock (sysinfoLock)
            {
                m_logger.Info("Will clear Windows info from disks");
                foreach (Disk d in disks)
                {
                    foreach (Partition p in d.GetPartitions())
                    {
                        p.WindowsInfoB64Bit = false;
                        p.WindowsInfoBServer = false;
                        p.WindowsInfoBuildNumber = 0;
                        p.WindowsInfoDescription = null;
                        p.WindowsInfoType = WindowsType.Unknown;
                        p.WindowsInfoVersion = WindowsVersion.Unknown;
                        p.WindowsInfoVersionServer = WindowsVersionServer.Unknown;
                        p.HasInstalledOS = false;
                    }
                }
            }
            m_logger.Info("Will get Windows partitions information");
            // The engine is queried outside the lock. If the query fails, the partitions stay
            // cleared and the error is returned.
            uint status = hdmApi.GetWindowsPartitions(out DiskInfoExtracted[] infos);

            if (status != Err.HDME_ERR_Success)
            {
                m_logger.Error($"Hdmengine can'not get windows partitions info | status : {status}");
                return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
            }
            // If the engine reports no Windows partitions, the result is success with every
            // partition left cleared.
            if (infos == null || infos.Length == 0)
            {
                m_logger.Info("No windows partitions");
                return DiskMgmtOperationStatus.SERR_SUCCESS;
            }
            m_logger.Info("Will fill Windows info to disks");
            lock (sysinfoLock)
            {
                foreach (var info in infos)
                {
                    // Each reported partition is matched by disk number and partition number. The
                    // first match gets the Windows fields and ends both inner loops, and a
                    // reported partition with no match is skipped.
                    foreach (PartitionInfoExtracted part in info.partitions)
                    {
                        PartitionInfoExtracted prtinfo = part;
                        bool found = false;
                        foreach (IDisk d in disks)
                        {
                            foreach (Partition p in d.GetPartitions())
                            {
                                if (p.DiskNumber == prtinfo.DiskNumber && p.PartitionNumber == prtinfo.PartitionNumber)
                                {
                                    p.WindowsInfoB64Bit = prtinfo.WindowsInfo.b64Bit;
                                    p.WindowsInfoBServer = prtinfo.WindowsInfo.bServer;
                                    p.WindowsInfoBuildNumber = prtinfo.WindowsInfo.BuildNumber;
                                    p.WindowsInfoDescription = prtinfo.WindowsInfo.description;
                                    p.WindowsInfoType = prtinfo.WindowsInfo.Type;
                                    p.WindowsInfoVersion = prtinfo.WindowsInfo.Version;
                                    p.WindowsInfoVersionServer = prtinfo.WindowsInfo.VersionServer;
                                    p.HasInstalledOS = true;
                                    found = true;
                                    break;
                                }
                            }
                            if (found)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
        }

        public DiskMgmtOperationStatus ForceUpdateWindowsPartitions(out List<IDiskBlock> winPartitions)
        {
            try
            {
                if (!SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    winPartitions = null;
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }
                m_logger.Info("Will get disks information");
                // Refreshes only the Windows info on the existing disk list and does not rebuild
                // the disks; on failure the out list is null.
                DiskMgmtOperationStatus fillStatus = FillWindowsPartitions();
                if (fillStatus != DiskMgmtOperationStatus.SERR_SUCCESS)
                {
                    winPartitions = null;
                    return fillStatus;
                }

                // The result lists every snapshot partition that FillWindowsPartitions just marked
                // as holding an installed OS.
                winPartitions = new List<IDiskBlock>();

                lock (sysinfoLock)
                {
                    foreach (IDisk d in disks)
                    {
                        foreach (Partition p in d.GetPartitions())
                        {
                            if (p.HasInstalledOS)
                            {
                                winPartitions.Add(p);
                            }
                        }
                    }
                }
                return fillStatus;
            }
            finally { SvcSync.ReleaseEngine(); }
        }
    }
}
