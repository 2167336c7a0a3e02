/*
 * Wraps one disk-management engine behind a process-wide singleton and keeps a snapshot list of
 * disks that callers read through GetDisksList. Most methods that call the engine first claim it
 * through the shared JalleroSvcSync flag, call the engine, and release the flag in a finally
 * block. A failed claim returns SERR_ENGINE_BUSY at once instead of waiting. Init must run first,
 * because it sets the logger and creates the engine that the other methods use. After operations
 * that change disks, UpdateConfiguration rebuilds the snapshot, and FillWindowsPartitions then
 * tags partitions that hold an installed Windows system. Engine uint statuses become
 * DiskMgmtOperationStatus values through ErrorFromStatus.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jallero.DiskMgmt
{
    public class JalleroSvc
    {

        /// <summary>
        /// Guards only reads and writes of the disks list. It is never held across the engine call
        /// that enumerates disks.
        /// </summary>
        private readonly object sysinfoLock = new object();
        /// <summary>
        /// Set by Init. Only Close and AbortPendingChanges test it for null, so the other methods
        /// need Init to have run first.
        /// </summary>
        private volatile IHdmEngineLogger m_logger;
        /// <summary>
        /// Created by Init, and set back to null by Close or by a failed Init. GetCachedProgress,
        /// IsRebootRequired, QueuedOperationsRequireRestart and AbortPendingChanges test it for
        /// null. The methods that claim the engine use it directly.
        /// </summary>
        protected volatile IHdmengineApi hdmApi;
        /// <summary>
        /// Filled by InitLoadDisks, and only when that call is the one that initializes the engine.
        /// </summary>
        public volatile string engineVersion;

        /// <summary>
        /// Sticky flag. It is only ever ORed with the engine's reboot flag, in Close and
        /// IsRebootRequired, and nothing here clears it, so it stays true after Close.
        /// </summary>
        private bool rebootRequired;
        /// <summary>
        /// Snapshot of the machine's disks. UpdateConfiguration clears and refills it in place,
        /// always under sysinfoLock.
        /// </summary>
        private List<IDisk> disks;

        /// <summary>
        /// Busy flag shared with every disk object built in UpdateConfiguration. It also carries
        /// delegates back to this instance's UpdateConfiguration and ApplyChanges.
        /// </summary>
        private readonly JalleroSvcSync SvcSync;
        /// <summary>
        /// Stays null until Init creates the engine, so GetUtils returns null before that.
        /// </summary>
        private volatile JalleroUtils svcUtils;

        private JalleroSvc()
        {
            disks = new List<IDisk>();
            // The sync object receives references to the refresh and apply methods, so anything
            // holding it can trigger them on this instance.
            SvcSync = new JalleroSvcSync(UpdateConfiguration, ApplyChanges);
        }

        /// <summary>
        /// Built once during type initialization; the private constructor keeps it the only
        /// instance.
        /// </summary>
        private static readonly JalleroSvc instance = new JalleroSvc();

        public static JalleroSvc GetInstance()
        {
            return instance;
        }

        public JalleroUtils GetUtils() { return svcUtils; }

        public List<IDisk> GetDisksList()
        {
            lock (sysinfoLock)
            {
                // Returns a copy of the list so callers can enumerate it while a refresh clears
                // and refills the original. The disk objects themselves are shared, and a later
                // refresh marks them invalid.
                return new List<IDisk>(disks);
            }
        }
        /// <summary>
        /// To see what stage operation started with GetCachedProgress
        /// </summary>
        public CachedProgress GetCachedProgress()
        {
            // Does not claim the engine. When there is no engine yet, the caller gets an empty
            // CachedProgress.
            if (hdmApi == null)
            {
                m_logger.Warn("No cached progress for null Hdmengine");
                return new CachedProgress();
            }
            return hdmApi.GetCachedProgress();
        }

        /// <summary>
        /// When app start call
        /// </summary>
        public DiskMgmtOperationStatus InitLoadDisks()
        {
            try
            {
                // hdmApi must already exist from Init; this method never creates it.
                if (!SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                if (!hdmApi.IsInited()) //for multi start backend processes
                {
                    // On an init failure the method returns before the disk reload, and the
                    // finally block still releases the flag.
                    uint status = hdmApi.Init(HdmclientInitFlags.None, out string version);
                    if (status != 0)
                    {
                        m_logger.Error(String.Format("Hdmengine init failed | status = {0}", status));
                        return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                    }
                    else
                    {
                        engineVersion = version;
                        m_logger.Info(String.Format("Hdmengine initialized version: {0}", engineVersion));
                    }
                }
                else
                {
                    m_logger.Info("Hdmengine InitLoadDisks was already called before");
                }
            }
            finally
            {
                // The flag is released before ReloadAllDisks runs, because that method claims it
                // again. The flag is not reentrant, so the same thread would otherwise get
                // SERR_ENGINE_BUSY.
                SvcSync.ReleaseEngine();
            }

            // Enumerates disks without asking the engine to reload, and returns the enumeration
            // status.
            return ReloadAllDisks(false);
        }

        public DiskMgmtOperationStatus GetRestartOperationInfo(out RestartOperationInfoExtracted restartOperationInfo)
        {
            try
            {
                if (!SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    // The out parameter must be assigned on every path, including the busy one.
                    restartOperationInfo = new RestartOperationInfoExtracted();
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                uint status = hdmApi.GetRestartOperationInfo(out restartOperationInfo);
                if (status != 0)
                {
                    m_logger.Error(String.Format("Hdmengine GetRestartOperationInfo | status = {0}", status));
                }
                else
                {
                    m_logger.Info(String.Format("Hdmengine GetRestartOperationInfo success"));
                    m_logger.Info(String.Format(" Status:{0}\n", restartOperationInfo.operationStatus));
                    m_logger.Info(String.Format(" Broken code:{0}\n", restartOperationInfo.operationBrokenCode));
                }

                return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
            }
            finally
            {
                SvcSync.ReleaseEngine();
            }
        }

        public DiskMgmtOperationStatus ResumeRestartOperation()
        {
            uint status = 0;
            try
            {
                if (!SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                status = hdmApi.ResumeRestartOperation();
                if (status != 0)
                {
                    m_logger.Error(String.Format("Hdmengine ResumeRestartOperation | status = {0}", status));
                }
                else
                {
                    m_logger.Info(String.Format("Hdmengine ResumeRestartOperation success"));
                }
            }
            finally
            {
                SvcSync.ReleaseEngine();
            }

            // Runs after the release because ReloadAllDisks claims the engine itself. It forces an
            // engine reload even when the resume failed, and its result is discarded, so the
            // caller gets the resume status.
            ReloadAllDisks(true);

            return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
        }

        public DiskMgmtOperationStatus DiscardRestartOperation()
        {
            try
            {
                if (!SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                uint status = hdmApi.DiscardRestartOperation();
                if (status != 0)
                {
                    m_logger.Error(String.Format("Hdmengine DiscardRestartOperation | status = {0}", status));
                }
                else
                {
                    m_logger.Error(String.Format("Hdmengine DiscardRestartOperation success"));
                }

                return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
            }
            finally
            {
                SvcSync.ReleaseEngine();
            }
        }

        /// <summary>
        /// Init dll
        /// </summary>
        public DiskMgmtOperationStatus Init(IHdmEngineLogger logger,ICallbackReport defaultCallbackReport, string configDir = null,
            string copyright = null, string customBsName = null, string vendor = null, string product = null,
            LayoutSettingsLogsWriteMode logsWriteMode = LayoutSettingsLogsWriteMode.Operation,
            LayoutSettingsLogsTraceLevel traceLevel = LayoutSettingsLogsTraceLevel.Brief,
            LayoutSettingsDataLossProtectionPolicy dataLossProtectionPolicy = LayoutSettingsDataLossProtectionPolicy.Fast,
            bool enableBdeResize = true, bool showStorageSpacePoolDisks = false)
        {
            try
            {
                // The logger is stored before the claim so that the busy path can already log.
                // Each Init call replaces it.
                m_logger = logger;

                if (!SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                uint err = 0;

                // The engine is built only once. Later Init calls skip this block and only reapply
                // the layout settings below.
                if (hdmApi == null)
                {
                    m_logger.Debug("Hdmengine will init");
                    hdmApi = new HdmengineInProcess(defaultCallbackReport, m_logger, customBsName);

                    if (!string.IsNullOrEmpty(configDir))
                    {
                        err = hdmApi.SetConfigDirectory(configDir);
                        if (err != 0)
                        {
                            m_logger.Error(String.Format("Can'not change config directory | status = {0}", err));
                            // Clearing the engine means the next Init call builds a fresh one
                            // instead of reusing this one.
                            hdmApi = null;
                            return DiskMgmtOperationStatusExtention.ErrorFromStatus(err);
                        }
                    }

                    svcUtils = new JalleroUtils(hdmApi, m_logger);

                    // The result of the pending-reboot update is only logged and does not affect
                    // the returned status.
                    uint uped = hdmApi.UpdatePendingReboot();
                    m_logger.Debug(String.Format("Hdmengine update reboot err = {0}, need reboot = {1}", uped, hdmApi.IsNeedReboot()));
                }
                else
                {
                    m_logger.Warn("Hdmengine already initialized");
                }

                m_logger.Info("Will change layout type for changes");
                // Runs on every Init call, whether the engine is new or already existed.
                err = hdmApi.ChangeLayoutSettings(true, m_logger.BluescreenLogDir, copyright, vendor, product,
                    logsWriteMode, traceLevel, dataLossProtectionPolicy, enableBdeResize, showStorageSpacePoolDisks);
                if (err != 0)
                {
                    m_logger.Error(String.Format("Can'not change layout for changes | status = {0}", err));
                    // After a layout failure the engine is dropped. Close then treats the service
                    // as never initialized, and QueuedOperationsRequireRestart returns
                    // SERR_STUB_INIT.
                    hdmApi = null;
                }

                return DiskMgmtOperationStatusExtention.ErrorFromStatus(err);
            }
            finally
            {
                SvcSync.ReleaseEngine();
            }
        }

        /// <summary>
        /// Does not claim the engine, so callers must already hold the flag. When tryRecoverWinInfo
        /// is true, Windows details are copied from the previous snapshot instead of being queried
        /// again.
        /// </summary>
        private DiskMgmtOperationStatus UpdateConfiguration(bool tryRecoverWinInfo = true)
        {
            uint status = 0;

            m_logger.Info(String.Format("Will drop current disks and partitions"));
            List<IDisk> oldDisksList = new List<IDisk>();
            // Old disks are marked invalid and kept for matching, and the list is emptied. Until
            // the second lock refills it, GetDisksList returns an empty list.
            lock (sysinfoLock)
            {
                foreach (var item in disks)
                {
                    ((Disk)item).setInvalid();
                    oldDisksList.Add(item);
                }
                disks.Clear();
            }

            m_logger.Info(String.Format("Will get disks information"));

            DiskInfoExtracted[] disksInfo;
            status = hdmApi.GetDisksInfo(out disksInfo);
            // On failure the list stays empty and the old disk objects stay invalid.
            if (status != 0)
            {
                m_logger.Error(String.Format("Hdmengine can'not get machine disks info | status : {0}", status));
                return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
            }

            m_logger.Info(String.Format("Will fill disks snapshot"));

            lock (sysinfoLock)
            {
                foreach (var info in disksInfo)
                {
                    IDisk writeDisk = null;

                    // The virtual flag is tested before the SSD flag, so a disk flagged as both
                    // becomes a DiskVirtual. A disk with neither flag becomes a plain Disk.
                    if ((info.Flags & DiskFlags.VirtualDrive) != 0)
                    {
                        writeDisk = new DiskVirtual(info, SvcSync, hdmApi, m_logger);
                    }
                    else if ((info.Flags & DiskFlags.Ssd) != 0)
                    {
                        writeDisk = new DiskSsd(info, SvcSync, hdmApi, m_logger);
                    }
                    else
                    {
                        writeDisk = new Disk(info, SvcSync, hdmApi, m_logger);
                    }

                    //try recover windows info for this disk

                    if (tryRecoverWinInfo)
                    {
                        foreach (IDisk oldDisk in oldDisksList)
                        {
                            // An old disk counts as the same disk only when number, ID, size,
                            // serial number and layout type are all equal.
                            if ((writeDisk.DiskNumber == oldDisk.DiskNumber) 
                                && (writeDisk.DiskID.Equals(oldDisk.DiskID))
                                && (writeDisk.DiskSizeBytes == oldDisk.DiskSizeBytes)
                                && (writeDisk.SerialNumber == oldDisk.SerialNumber) 
                                && (writeDisk.GetLayoutType() == oldDisk.GetLayoutType())
                                )
                            {
                                List<Partition> oldPartitions = oldDisk.GetPartitions();
                                List<Partition> newPartitions = writeDisk.GetPartitions();

                                foreach (Partition oldPart in oldPartitions)
                                {
                                    // Only partitions already tagged as holding an OS pass their
                                    // details on. The new partition must match on file system,
                                    // serial, GPT id, MBR type, number, start offset and size, so
                                    // a moved or resized partition loses the information.
                                    if (oldPart.HasInstalledOS)
                                    {
                                        foreach (Partition newPart in newPartitions)
                                        {
                                            if ((newPart.FsType == oldPart.FsType)
                                                && (newPart.SerialNumber == oldPart.SerialNumber)
                                                && (newPart.GptInfoPartId == oldPart.GptInfoPartId)
                                                && (newPart.MbrTypeEx == oldPart.MbrTypeEx)
                                                && (newPart.SerialNumber == oldPart.SerialNumber)
                                                && (newPart.PartitionNumber == oldPart.PartitionNumber)
                                                && (newPart.StartOffset == oldPart.StartOffset)
                                                && (newPart.SizeBytes == oldPart.SizeBytes)
                                                )
                                            {
                                                newPart.WindowsInfoB64Bit = oldPart.WindowsInfoB64Bit;
                                                newPart.WindowsInfoBServer = oldPart.WindowsInfoBServer;
                                                newPart.WindowsInfoBuildNumber = oldPart.WindowsInfoBuildNumber;
                                                newPart.WindowsInfoDescription = oldPart.WindowsInfoDescription;
                                                newPart.WindowsInfoType = oldPart.WindowsInfoType;
                                                newPart.WindowsInfoVersion = oldPart.WindowsInfoVersion;
                                                newPart.WindowsInfoVersionServer = oldPart.WindowsInfoVersionServer;
                                                newPart.HasInstalledOS = oldPart.HasInstalledOS;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    disks.Add(writeDisk);
                }
            }

            // status is still 0 at this point, so the method returns the mapped success value.
            return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
        }

        /// <summary>
        /// Enumerates machine disks and filling disks list, may call any time
        /// </summary>
        public DiskMgmtOperationStatus ReloadAllDisks(bool engineReload)
        {
            // Callable at any time, but it returns SERR_ENGINE_BUSY while another call holds the
            // engine.
            try
            {
                if (!SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                uint status = 0;

                // When engineReload is true, the engine reloads before enumeration. A reload
                // failure returns before the disk list is touched.
                if (engineReload)
                {
                    m_logger.Debug("Hdmengine will reload");
                    status = hdmApi.Reload();
                    if (status != 0)
                    {
                        m_logger.Error(String.Format("Hdmengine reload failed: {0}", status));
                        return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                    }
                }

                // Passes false because Windows details come fresh from FillWindowsPartitions,
                // which runs only if enumeration succeeded.
                DiskMgmtOperationStatus updateStatus = UpdateConfiguration(false);
                if (updateStatus == DiskMgmtOperationStatus.SERR_SUCCESS)
                {
                    updateStatus = FillWindowsPartitions();
                }
                return updateStatus;
            }
            finally
            {
                SvcSync.ReleaseEngine();
            }
        }

        /// <summary>
        /// Call last at app
        /// </summary>
        public DiskMgmtOperationStatus Close()
        {
            try
            {
                if (!SvcSync.TryAqquireEngine())
                {
                    // Close tests the logger for null because it may run before Init has set one.
                    if (m_logger != null) m_logger.Debug("Hdmengine is busy" );
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                if (m_logger != null) m_logger.Debug("Hdmengine will close");

                if (hdmApi == null)
                {
                    if (m_logger != null) m_logger.Warn("Hdmengine not initialized");
                    return DiskMgmtOperationStatus.SERR_SUCCESS;
                }

                // The engine's reboot flag is read before closing, since the engine reference is
                // dropped afterwards.
                rebootRequired |= hdmApi.IsNeedReboot();

                uint status = hdmApi.Close(false, false);

                // For example, if Close returns 0 and a reboot is pending, the caller gets
                // SERR_NEEDRESTART. A nonzero close status passes through unchanged.
                if (status == (uint)DiskMgmtOperationStatus.SERR_SUCCESS 
                    && rebootRequired)
                {
                    status = (uint)DiskMgmtOperationStatus.SERR_NEEDRESTART;
                }

                if (m_logger != null) m_logger.Info(String.Format("Hdmengine closed | status: {0}",status));

                // The engine is dropped whatever Close returned, so the next Init builds a new
                // one.
                hdmApi = null;

                return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
            }
            finally
            {
                SvcSync.ReleaseEngine();
            }
        }

        /// <summary>
        /// Put true if some apply of changes return restart is require
        /// </summary>
        public bool IsRebootRequired()
        {
            // Does not claim the engine. Once the flag has become true it stays true.
            if (hdmApi != null) rebootRequired |= hdmApi.IsNeedReboot();
            return rebootRequired;
        }

        /// <summary>
        /// Should be called before it applies changes to get type of reboot (based on plans current operations in the queue)
        /// </summary>
        public DiskMgmtOperationStatus QueuedOperationsRequireRestart(out IsRebootRequiredType rebootType)
        {
            // Preset so the out value is defined when there is no engine. In that case the method
            // returns SERR_STUB_INIT.
            rebootType = IsRebootRequiredType.RebootNotRequired;

            if (hdmApi != null) 
                return DiskMgmtOperationStatusExtention.ErrorFromStatus(hdmApi.QueuedOperationsRequireRestart(out rebootType));

            return DiskMgmtOperationStatus.SERR_STUB_INIT;
        }

        /// <summary>
        /// Apply queue changes to machine disks (return possible restart result)
        /// </summary>
        public DiskMgmtOperationStatus ApplyChanges(bool bRebootForce = false)
        {
            try
            {
                if (!SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                uint status = 0;

                m_logger.Info(String.Format("Will apply queue operations"));

                status = hdmApi.Apply(bRebootForce);
                        
                // Both SERR_SUCCESS and SERR_NEEDRESTART count as a successful apply.
                switch ((DiskMgmtOperationStatus)status)
                {
                    case DiskMgmtOperationStatus.SERR_SUCCESS:
                    case DiskMgmtOperationStatus.SERR_NEEDRESTART:
                        m_logger.Info(String.Format("Hdmengine apply success"));
                        break;
                    default:
                        m_logger.Error("Hdmengine apply failed 0x{0:X}", status);
                        break;
                }
            
                if (status == (uint)DiskMgmtOperationStatus.SERR_NEEDRESTART)
                {
                    m_logger.Info(String.Format("Need restart"));
                }

                // The bluescreen result is cleared whatever Apply returned, and the clear status
                // is only logged.
                uint clearc = hdmApi.ClearBluescreenResult();
                m_logger.Debug(String.Format("Clear bluescreen error before restart, status = {0}", clearc));

                // The snapshot is rebuilt whatever Apply returned. Windows details are filled only
                // if enumeration succeeded.
                DiskMgmtOperationStatus updateStatus = UpdateConfiguration(false);
                if (updateStatus == DiskMgmtOperationStatus.SERR_SUCCESS)
                {
                    updateStatus = FillWindowsPartitions();
                }

                // When Apply succeeds, the refresh status is returned. Otherwise the Apply status
                // wins. For example, Apply returning SERR_NEEDRESTART with a successful refresh
                // still gives the caller SERR_NEEDRESTART.
                if (status == (uint)DiskMgmtOperationStatus.SERR_SUCCESS)
                {
                    return updateStatus;
                }

                return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
            }
            finally
            {
                SvcSync.ReleaseEngine();
            }
        }

        /// <summary>
        /// Discard last queue operation
        /// </summary>
        public DiskMgmtOperationStatus DiscardLastTask()
        {
            try
            {
                if (!SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                uint status = 0;

                m_logger.Info(String.Format("Will discard last queue operation"));

                status = hdmApi.Discard();
                if (status != (uint)DiskMgmtOperationStatus.SERR_SUCCESS)
                {
                    m_logger.Error(String.Format("Hdmengine discard last failed {0}", status));
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                }


                m_logger.Info(String.Format("Hdmengine discard last success"));

                // The refresh result is ignored. Windows details are carried over from the old
                // snapshot rather than queried again.
                UpdateConfiguration();

                return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
            }
            finally
            {
                SvcSync.ReleaseEngine();
            }
        }

        /// <summary>
        /// Discard all queue operations
        /// </summary>
        public DiskMgmtOperationStatus DiscardAllTasks()
        {
            try
            {
                if (!SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                uint status = 0;

                m_logger.Info(String.Format("Will discard all queue operations"));

                status = hdmApi.DiscardAll();
                if (status != (uint)DiskMgmtOperationStatus.SERR_SUCCESS)
                {
                    m_logger.Error(String.Format("Hdmengine discard all failed {0}", status));
                    return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
                }

                m_logger.Info(String.Format("Hdmengine discard all success"));

                // As in DiscardLastTask, the refresh result is ignored and Windows details are
                // carried over from the old snapshot.
                UpdateConfiguration();

                return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
            }
            finally
            {
                SvcSync.ReleaseEngine();
            }
        }

        /// <summary>
        /// Create virtual disk container 
        /// </summary>
        public DiskMgmtOperationStatus CreateVirtualDisk(ICallbackReport callbackReport, string path, ulong sizeBytes
            , VdVendorType vdVendor = VdVendorType.Vhd, bool bFixed = false, bool bAttach = false)
        {
            try
            {
                if (!SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    return DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                }

                // The caller's report object is registered with the engine before the create call.
                hdmApi.SetCallbacks(callbackReport);

                m_logger.Info(String.Format("Will create virtual disc {0}", path));

                // This method does not refresh the disk snapshot.
                uint status = hdmApi.DiskCreateVd(path, sizeBytes, vdVendor, bFixed, bAttach);
                if (status != (uint)DiskMgmtOperationStatus.SERR_SUCCESS)
                {
                    m_logger.Error(String.Format("Can'not queue create virtual drive {0}", status));
                }
                else
                {
                    m_logger.Info(String.Format("Disk container {0} created", path));
                }

                return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
            }
            finally
            {
                SvcSync.ReleaseEngine();
            }
        }

        /// <summary>
        /// Attach virtual drive for further operations (diskNumber is new number of attached to system physical drive)
        /// use callback
        /// </summary>
        public IDisk ConnectVirtualDisk(ICallbackReport callbackReport, string path, out uint diskNumber, out DiskMgmtOperationStatus connectStatus, bool bReadOnly = false)
        {
            try
            {
                if (!SvcSync.TryAqquireEngine())
                {
                    m_logger.Debug("Hdmengine is busy");
                    connectStatus = DiskMgmtOperationStatus.SERR_ENGINE_BUSY;
                    diskNumber = 0;
                    return null;
                }

                hdmApi.SetCallbacks(callbackReport);

                m_logger.Info(string.Format("Will connect virtual disc {0}", path));

                // diskNumber is filled through the engine's out parameter.
                uint status = hdmApi.DiskConnectVd(path, out diskNumber, bReadOnly);
                if (status != (uint)DiskMgmtOperationStatus.SERR_SUCCESS)
                {
                    m_logger.Error(string.Format("Can'not queue connect virtual drive {0}", status));
                }
                else
                {
                    m_logger.Info(string.Format("Disk container {0} connected to {1}", path, diskNumber));
                    // On success, status is replaced by the refresh result, so a failed
                    // enumeration is reported even though the connect worked.
                    status = (uint)UpdateConfiguration();
                }

                connectStatus = DiskMgmtOperationStatusExtention.ErrorFromStatus(status);

                // The search runs whether or not the connect succeeded. It returns the first disk
                // whose number matches diskNumber, or null if none does.
                lock (sysinfoLock)
                {
                    foreach (Disk disk in disks)
                    {
                        if (disk.DiskNumber == diskNumber) return disk;
                    }
                }

                return null;
            }
            finally
            {
                SvcSync.ReleaseEngine();
            }
        }

        /// <summary>
        /// Terminate current operation
        /// </summary>
        public void AbortPendingChanges(bool askConfirmation, bool waitOperation)
        {
            // Does not claim the engine flag, so another thread holding the flag does not block
            // it.
            if (m_logger != null) m_logger.Info(String.Format("Will break operation ask confirm: {0}, wait last: {1}", askConfirmation, waitOperation));
            if (hdmApi != null) hdmApi.BreakOperation(askConfirmation, waitOperation);
            if (m_logger != null) m_logger.Info(String.Format("Hdmengine break, last operation will abort"));
        }

        #region "Windows"

        /// <summary>
        /// Does not claim the engine, so callers must already hold the flag.
        /// </summary>
        private DiskMgmtOperationStatus FillWindowsPartitions()
        {
            m_logger.Info(String.Format("Will clear Windows info from disks"));

            // All Windows fields are reset first, so a partition the engine no longer reports
            // keeps no stale data. If the query below fails, they stay reset.
            lock (sysinfoLock)
            {
                foreach (IDisk item in disks)
                {
                    foreach (Partition part in ((Disk)item).GetPartitions())
                    {
                        part.WindowsInfoB64Bit = false;
                        part.WindowsInfoBServer = false;
                        part.WindowsInfoBuildNumber = 0;
                        part.WindowsInfoDescription = null;
                        part.WindowsInfoType = WindowsType.Unknown;
                        part.WindowsInfoVersion = WindowsVersion.Unknown;
                        part.WindowsInfoVersionServer = WindowsVersionServer.Unknown;
                        part.HasInstalledOS = false;
                    }
                }
            }

            m_logger.Info(String.Format("Will get Windows partitions information"));

            DiskInfoExtracted[] machinesInfo;
            uint status = hdmApi.GetWindowsPartitions(out machinesInfo);
            if (status != 0)
            {
                m_logger.Error(String.Format("Hdmengine can'not get windows partitions info | status : {0}", status));
                return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
            }
            
            // A null or empty result counts as success, and every partition is left without an
            // installed OS.
            if (machinesInfo == null || machinesInfo.Length == 0)
            {
                m_logger.Info(String.Format("No windows partitions"));
                return DiskMgmtOperationStatus.SERR_SUCCESS;
            }

            m_logger.Info(String.Format("Will fill Windows info to disks"));

            lock (sysinfoLock)
            {
                foreach (var info in machinesInfo)
                {
                    // Each reported partition is matched by disk number and partition number. The
                    // first match stops the disk loop through found, and entries with no match are
                    // ignored. For example, a report for disk 1, partition 2 tags only that
                    // partition.
                    foreach (var pinfo in info.partitions)
                    {
                        PartitionInfoExtracted partinfo = pinfo;
                        bool found = false;
                        foreach (IDisk item in disks)
                        {
                            foreach (Partition part in ((Disk)item).GetPartitions())
                            {
                                if (part.DiskNumber == partinfo.DiskNumber &&
                                    part.PartitionNumber == partinfo.PartitionNumber)
                                {
                                    part.WindowsInfoB64Bit = partinfo.WindowsInfo.b64Bit;
                                    part.WindowsInfoBServer = partinfo.WindowsInfo.bServer;
                                    part.WindowsInfoBuildNumber = partinfo.WindowsInfo.BuildNumber;
                                    part.WindowsInfoDescription = partinfo.WindowsInfo.description;
                                    part.WindowsInfoType = partinfo.WindowsInfo.Type;
                                    part.WindowsInfoVersion = partinfo.WindowsInfo.Version;
                                    part.WindowsInfoVersionServer = partinfo.WindowsInfo.VersionServer;
                                    part.HasInstalledOS = true;

                                    found = true;
                                    break;
                                }
                            }

                            if (found)
                                break;
                        }
                    }
                }
            }

            return DiskMgmtOperationStatusExtention.ErrorFromStatus(status);
        }

        /// <summary>
        /// Refreshes Windows details on the existing snapshot without enumerating disks again. The
        /// out list is null when the engine is busy or the refresh fails.
        /// </summary>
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

                m_logger.Info(String.Format("Will get disks information"));

                DiskMgmtOperationStatus status = FillWindowsPartitions();
                if (status != DiskMgmtOperationStatus.SERR_SUCCESS)
                {
                    winPartitions = null;
                    return status;
                }

                winPartitions = new List<IDiskBlock>();

                // Collects every partition that is now tagged. For example, two disks with one OS
                // partition between them yield a one-item list.
                lock (sysinfoLock)
                {
                    foreach (IDisk item in disks)
                    {
                        foreach (Partition part in ((Disk)item).GetPartitions())
                        {
                            if (part.HasInstalledOS)
                            {
                                winPartitions.Add(part);
                            }
                        }
                    }
                }

                return status;
            }
            finally
            {
                SvcSync.ReleaseEngine();
            }
        }

        #endregion
    }
}
