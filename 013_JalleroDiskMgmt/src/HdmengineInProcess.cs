/*
 * Wraps the native Hdmnative engine in-process behind IHdmengineApi, and most commands run under
 * one lock so that calls from different threads do not overlap on the native side. The constructor
 * creates a task id, a CallbacksManager around the caller's progress receiver and a
 * ProgressHdmengine built on it. It also moves the process working directory to this assembly's
 * folder and creates a timestamped log subfolder. Init creates a native progress object from
 * ProgressHdmengine's native callbacks and passes it, with the log paths, to the native Init, and
 * Close destroys it. Native disk lists are copied into managed arrays and then released, and Apply
 * keeps a pending-reboot flag that UpdatePendingReboot can refresh.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;

namespace Jallero.DiskMgmt
{
    public class HdmengineInProcess : IHdmengineApi
    {
        /// <summary>
        /// Supplies the nativeCallbacks structure that Init and CheckProgressCallbacs pass by
        /// reference to the native side, and holds the progress cache that Apply resets and
        /// GetCachedProgress reads.
        /// </summary>
        private ProgressHdmengine m_progressHdmengine;
        private CallbacksManager callbacksManager;
        /// <summary>
        /// Created once per instance in the constructor, shared with ProgressHdmengine and returned
        /// unchanged by GetId.
        /// </summary>
        private Guid m_taskId;
        /// <summary>
        /// Native progress object created by Init and destroyed by Close, which then sets it back
        /// to IntPtr.Zero; zero means this instance holds none.
        /// </summary>
        private IntPtr nativeProgressHandle = IntPtr.Zero;
 
        /// <summary>
        /// Serializes the native commands; BreakOperation, LogMessage, IsInited, the bluescreen
        /// calls, the formatting helpers and the reboot queries do not take it.
        /// </summary>
        private readonly object commandsLock = new object();

        /// <summary>
        /// Folder name built from the construction time down to ten-thousandths of a second, so
        /// instances created at different moments write their logs to separate subfolders of
        /// m_logsDirectory.
        /// </summary>
        private string m_LogsSubdir;
        private string m_logsDirectory;
        /// <summary>
        /// volatile because IsNeedReboot reads it without the lock, while Apply writes it under the
        /// lock and UpdatePendingReboot writes it without one.
        /// </summary>
        private volatile bool needReboot = false;
        /// <summary>
        /// Passed to the native bluescreen install and query calls; it stays null when the
        /// constructor receives no name.
        /// </summary>
        private string customBsName = null;

        /// <summary>
        /// ProgressHdmengine is built after the CallbacksManager so it reports through it, and the
        /// log subfolder is created here so that the paths Init hands to the native side already
        /// exist.
        /// </summary>
        public HdmengineInProcess(ICallbackReport progress, IHdmEngineLogger logger, string bsAppName = null)
        {
            m_taskId = Guid.NewGuid();
            callbacksManager = new CallbacksManager(progress);
            m_progressHdmengine = new ProgressHdmengine(callbacksManager, m_taskId, logger);

            // Changes the current directory of the whole process to the folder containing this
            // assembly, which also affects relative paths used elsewhere in the process
            // afterwards.
            SetWorkDirModule();
            m_logsDirectory = logger.LogPath;
            
            m_LogsSubdir = DateTime.Now.ToString("yyyy-MM-dd.HH-mm-ss-ffff");
            if (!Directory.Exists(m_logsDirectory + "\\" + m_LogsSubdir))
            {
                // Directory.CreateDirectory also creates any missing parent folders of the
                // logger's path.
                Directory.CreateDirectory(m_logsDirectory + "\\" + m_LogsSubdir);
            }

            customBsName = bsAppName;
        }
        
        public void SetCallbacks(ICallbackReport callbacks)
        {
            // Registers an extra receiver with the same CallbacksManager that ProgressHdmengine
            // reports through.
            callbacksManager.AddCallback(callbacks);
        }

        static private void SetWorkDirModule()
        {
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
        }

        // Test utils

        public WipeReportExtracted TestWipeReport()
        {
            // Each Test method asks the native side to fill a sample structure and converts it to
            // its managed extracted form; TestFixReport is the only one that returns the native
            // structure as it is.
            WipeReport rep;
            Hdmnative.TestWipeReport(out rep);
            return WipeReportExtracted.GetExtracted(rep);
        }

        public FixFsReport TestFixReport()
        {
            FixFsReport rep;
            Hdmnative.TestFixReport(out rep);
            return rep;
        }

        public DiskInfoExtracted TestDiskInfo()
        {
            DiskInfo disk;
            Hdmnative.TestDiskInfo(out disk);
            return DiskInfoExtracted.GetExtractedDisk(ref disk);
        }

        public PartitionInfoExtracted TestPartitionInfo()
        {
            PartitionInfo partinfo;
            Hdmnative.TestPartitionInfo(out partinfo);
            return PartitionInfoExtracted.GetExtractedPartition(ref partinfo);
        }

        public RestartOperationInfoExtracted TestRestartOperationInfo()
        {
            RestartOperationInfo restartOpInfo;
            Hdmnative.TestRestartOperationInfo(out restartOpInfo);
            return RestartOperationInfoExtracted.GetExtracted(ref restartOpInfo);
        }

        // Test utils end

        public void CheckProgressCallbacs()
        {
            // Creates a temporary native progress object that is separate from
            // nativeProgressHandle and destroys it right after the check; if creation fails or
            // yields a zero handle, nothing else is called and no error is returned.
            IntPtr nativeProgress = IntPtr.Zero;
            UInt32 Status = Hdmnative.CreateCallbacsProgress(ref nativeProgress, ref m_progressHdmengine.nativeCallbacks);
            if (nativeProgress != IntPtr.Zero && Status == 0)
            {
                Hdmnative.CheckProgressCallbacs(nativeProgress);
                Hdmnative.DestroyCallbacksProgress(nativeProgress);
            }
        }

        public void LogMessage(String str)
        {
            Hdmnative.LogMessage(str);
        }

        public UInt32 Init(HdmclientInitFlags initFlags, out string version)
        {
            // The native Init runs only if creating the progress object returned 0 with a non-zero
            // handle; otherwise version is null and the creation status is returned, which may be
            // 0 when only the handle is missing.
            lock (commandsLock)
            {
                // The handle is kept in the field because Close needs the same object to destroy
                // it.
                UInt32 Status = Hdmnative.CreateCallbacsProgress(ref nativeProgressHandle, ref m_progressHdmengine.nativeCallbacks);
                if (nativeProgressHandle != IntPtr.Zero && Status == 0)
                {
                    // The log file is named hdmclient_inproc.log inside the timestamped subfolder,
                    // that subfolder is passed as a separate directory argument, and the final
                    // argument is null.
                    Status = Hdmnative.Init(initFlags, nativeProgressHandle,
                         m_logsDirectory + "\\" + m_LogsSubdir + "\\hdmclient_inproc.log",
                         out version, 
                         m_logsDirectory + "\\" + m_LogsSubdir, null);
                }
                else
                {
                    version = null;
                }
                return Status;
            }
        } // Init

        public UInt32 Close(bool bReboot, bool bRebootForce)
        {
            // The native Close runs before the progress object that Init gave it is destroyed, and
            // the reboot flags go through unchanged.
            lock (commandsLock)
            {
                UInt32 Status = Hdmnative.Close(bReboot, bRebootForce);
                Hdmnative.DestroyCallbacksProgress(nativeProgressHandle);
                // Cleared so the field no longer points to the destroyed native object.
                nativeProgressHandle = IntPtr.Zero;
                return Status;
            }
        } // Close

        public bool IsInited() 
        { 
            // Runs without commandsLock.
            return Hdmnative.IsInited(); 
        }

        public UInt32 ChangeLayoutSettings(bool type2,
            String BluescreenLogDir = null, String copyright = null, 
            String vendor = null, String product = null,
            LayoutSettingsLogsWriteMode logsWriteMode = LayoutSettingsLogsWriteMode.Operation,
            LayoutSettingsLogsTraceLevel traceLevel = LayoutSettingsLogsTraceLevel.Brief,
            LayoutSettingsDataLossProtectionPolicy dataLossProtectionPolicy = LayoutSettingsDataLossProtectionPolicy.Fast,
            bool enableBdeResize = true,
            bool showStorageSpacePoolDisks = false)
        {
            // Forwards every option unchanged; an option the caller leaves out keeps its default,
            // such as the Brief trace level, the Fast data loss protection policy, BDE resize
            // enabled and storage space pool disks hidden.
            lock (commandsLock)
            {
                return Hdmnative.ChangeLayoutSettings(type2, BluescreenLogDir, copyright, vendor, product, 
                                logsWriteMode, traceLevel, dataLossProtectionPolicy, enableBdeResize, showStorageSpacePoolDisks);
            }
        } // ChangeLayoutSettings

        public UInt32 InstallBluescreen()
        {
            // Uses customBsName, so the name given to the constructor applies here, in
            // IsBluescreenInstalled and in the install that Apply can trigger.
            return Hdmnative.InstallBluescreen(customBsName);
        }

        public UInt32 IsBluescreenInstalled(out bool installed)
        {
            return Hdmnative.IsBluescreenInstalled(out installed, customBsName);
        }

        public UInt32 ClearBluescreenResult()
        {
            return Hdmnative.ClearBluescreenResult();
        }

        public UInt32 GetBluescreenError(out UInt32 pErr)
        {
            return Hdmnative.GetBluescreenError(out pErr);
        }

        public String GetErrorDescription(UInt32 err)
        {
            return Hdmnative.GetErrorDescription(err);
        }

        public UInt32 GetDisksInfo(out DiskInfoExtracted[] disks)
        {
            lock (commandsLock)
            {
                IntPtr DisksListPtr = IntPtr.Zero;
                // The native side returns a pointer to an EnumDisksInfo that it allocated and that
                // this method releases.
                UInt32 Status = Hdmnative.GetDisksInfo(out DisksListPtr);
                if (Status != 0)
                {
                    // When the status is nonzero, disks is null and no release is made.
                    disks = null;
                    return Status;
                }
                EnumDisksInfo disksList
                    = (EnumDisksInfo)Marshal.PtrToStructure(DisksListPtr, typeof(EnumDisksInfo));
                // The extraction runs before ReleaseDisksInfo, while the native memory behind
                // DisksListPtr is still valid.
                DiskInfoExtracted[] disksarr = DiskInfoExtracted.GetExtracted(ref disksList);
                Hdmnative.ReleaseDisksInfo(DisksListPtr);
                disks = disksarr;
                return Status;
            }
        } // GetDisksInfo

        public UInt32 Reload()
        {
            lock (commandsLock)
                return Hdmnative.Reload();
        } // Reload

        public UInt32 Apply(bool bRebootForce)
        {
            lock (commandsLock)
            {
                // SetApply is called on the callbacks manager before the native Apply starts.
                callbacksManager.SetApply();
                UInt32 Status = Hdmnative.Apply(bRebootForce);
                // Runs after the native Apply returns, whatever status it gave.
                m_progressHdmengine.ResetCache();
                // Only for status 0x1100B, the code requests a bluescreen install. If that returns
                // 0, needReboot is set and the status is put back to 0x1100B, so the caller sees
                // the same code either way. If the install fails, the install's own nonzero status
                // is returned instead.
                if (Status == 0x1100B)
                {
                    //mark api for installing
                    Status =  Hdmnative.InstallBluescreen(customBsName);
                    if (Status == 0) //marked for installing
                    {
                        needReboot = true;
                        Status = 0x1100B;
                    }
                }


                return Status;
            }
        }//Apply

        public UInt32 Discard()
        {
            lock (commandsLock)
                return Hdmnative.Discard();
        } // Discard

        public UInt32 DiscardAll()
        {
            lock (commandsLock)
                return Hdmnative.DiscardAll();
        } // DiscardAll

        public void BreakOperation(bool askConfirmation, bool waitOperation)
        {
            // Runs without commandsLock, so it does not wait for an Apply or any other locked
            // command that is running on another thread.
            Hdmnative.BreakOperation(askConfirmation, waitOperation);
        }
        
        public UInt32 QueuedOperationsRequireRestart(out IsRebootRequiredType rebootType)
        {
            // Runs without the lock; the reboot kind is an out value written by the native side.
            return Hdmnative.QueuedOperationsRequireRestart(out rebootType);
        } // QueuedOperationsRequireRestart

        public UInt32 SetConfigDirectory(String configDir = null)
        {
            // A null configDir, which is the default, is passed to the native side as is.
            return Hdmnative.SetConfigDirectory(configDir);
        } // SetConfigDirectory

        // util methods
        public String GetPartitionFsName(PartitionFsType fsType)
        {
            return Hdmnative.GetPartitionFsName(fsType);
        } // GetPartitionFsName

        public String SizeBytesToString(UInt64 SizeBytes, bool bBytes = false)
        {
            // bBytes is passed through unchanged, so the format choice is made on the native side.
            return Hdmnative.SizeBytesToString(SizeBytes, bBytes);
        } // SizeBytesToString
        
        // Partition Commands
        public UInt32 PartitionCopy(UInt32 diskNumber, UInt32 partNumber,
            UInt32 diskNumber1, UInt32 partNumber1,
            UInt64 partStartBytes = 0, UInt64 partSizeBytes = 0,
            bool bRawProcess = false, bool bSurfaceTest = false, String[] ExcludeList = null)
        {
            // The source is diskNumber and partNumber, and the target is diskNumber1 and
            // partNumber1; a start or size left at 0 is passed on unchanged.
            lock (commandsLock)
                return Hdmnative.PartitionCopy(diskNumber, partNumber, diskNumber1, partNumber1,
                    partStartBytes, partSizeBytes, bRawProcess, bSurfaceTest, ExcludeList);
        } // PartitionCopy

        public UInt32 PartitionWipe(UInt32 diskNumber, UInt32 partNumber,
            bool bWipeFree = false, byte wipeMask = 0, byte passCount = 1, 
            byte verifyPercent = 0, Guid reportID = new Guid(), String customAlgorithmName = null)
        {
            // wipeMask and passCount describe the wipe directly here, while PartitionWipeEx takes
            // a WipeExMethod instead.
            lock (commandsLock)
                return Hdmnative.PartitionWipe(diskNumber, partNumber, 
                    bWipeFree, wipeMask, passCount, verifyPercent, reportID, customAlgorithmName);
        } // PartitionWipe

        public UInt32 PartitionWipeEx(UInt32 diskNumber, UInt32 partNumber,
            bool bWipeFree = false, WipeExMethod wipeMethod = WipeExMethod.USDoD,
            byte verifyPercent = 0, Guid reportId = new Guid(), String customAlgorithmName = null)
        {
            // The wipe method defaults to WipeExMethod.USDoD with verifyPercent 0 when the caller
            // does not pick one.
            lock (commandsLock)
                return Hdmnative.PartitionWipeEx(diskNumber, partNumber,
                    bWipeFree, wipeMethod, verifyPercent, reportId, customAlgorithmName);
        } // PartitionWipeEx

        public UInt32 PartitionWipeTrimSsd(UInt32 diskNumber, UInt32 partNumber,
            bool bWipeFree = false, byte verifyPercent = 0, Guid reportId = new Guid(), 
            String customAlgorithmName = null)
        {
            // Unlike the other partition wipes, this one takes neither a mask nor a method.
            lock (commandsLock)
                return Hdmnative.PartitionWipeTrimSsd(diskNumber, partNumber, bWipeFree, verifyPercent, reportId, customAlgorithmName);
        } // PartitionWipeTrimSsd

        public UInt32 PartitionMoveResize(UInt32 diskNumber, UInt32 partNumber,
            UInt64 partStartBytes = 0, UInt64 partSizeBytes = 0, UInt64 partShrinkSizeToForceRestartBytes = 0, 
            bool bSurfaceTest = false)
        {
            // Both byte values and partShrinkSizeToForceRestartBytes are passed to the native side
            // unchanged, including their 0 defaults.
            lock (commandsLock)
                return Hdmnative.PartitionMoveResize(diskNumber, partNumber,
                    partStartBytes, partSizeBytes, partShrinkSizeToForceRestartBytes, bSurfaceTest);
        } // PartitionMoveResize
        
        public UInt32 PartitionCreate(UInt32 diskNumber, UInt32 partNumber,
            UInt64 partStartBytes = 0, UInt64 partSizeBytes = 0)
        {
            // Start and size are given in bytes, and a value of 0 is passed on unchanged.
            lock (commandsLock)
                return Hdmnative.PartitionCreate(diskNumber, partNumber, partStartBytes, partSizeBytes);
        } // PartitionCreate

        public UInt32 PartitionDelete(UInt32 diskNumber, UInt32 partNumber)
        {
            lock (commandsLock)
                return Hdmnative.PartitionDelete(diskNumber, partNumber);
        } // PartitionDelete

        public UInt32 PartitionFormat(UInt32 diskNumber, UInt32 partNumber, PartitionFsType fsType,
            String label = null, UInt32 clusterSizeSectors = 0,
            bool bBuildInFormat = true, bool bSurfaceTest = false)
        {
            // clusterSizeSectors is a count of sectors, not bytes; the defaults pass 0 and
            // bBuildInFormat set to true.
            lock (commandsLock)
                return Hdmnative.PartitionFormat(diskNumber, partNumber, fsType,
                    label, clusterSizeSectors, bBuildInFormat, bSurfaceTest);
        } // PartitionFormat

        public UInt32 PartitionConvertFs(UInt32 diskNumber, UInt32 partNumber, 
            PartitionFsType fsType, 
            UInt32 clusterSizeSectors = 0, String[] ExcludeList = null)
        {
            // clusterSizeSectors and ExcludeList go through unchanged, with 0 and null as
            // defaults.
            lock (commandsLock)
                return Hdmnative.PartitionConvertFs(diskNumber, partNumber, 
                    fsType, clusterSizeSectors, ExcludeList);
        }
        public UInt32 PartitionMergeFs(UInt32 diskNumber, UInt32 partNumber,
            String DirectoryName = null,
            String[] ExcludeList = null)
        {
            // DirectoryName and ExcludeList may be null, and they are passed on as null.
            lock (commandsLock)
                return Hdmnative.PartitionMergeFs(diskNumber, partNumber,
                    DirectoryName, ExcludeList);
        }
        public UInt32 PartitionSplitFs(UInt32 diskNumber, UInt32 partNumber, 
            UInt64 parentSizeBytes, Char childLetter = '\0', String ChildLabel = null,
            String[] ExcludeList = null, string[] SpFilesList = null)
        {
            // parentSizeBytes has no default, and childLetter defaults to '\0' while the string
            // arguments default to null.
            lock (commandsLock)
                return Hdmnative.PartitionSplitFs(diskNumber, partNumber, parentSizeBytes,
                    childLetter, ChildLabel, ExcludeList, SpFilesList);
        }
        public UInt32 PartitionFixFs(UInt32 diskNumber, UInt32 partNumber,
            bool bFixErrors = false, bool bCheckForBads = false)
        {
            // Both options default to false.
            lock (commandsLock)
                return Hdmnative.PartitionFixFs(diskNumber, partNumber, bFixErrors, bCheckForBads);
        } // PartitionFixFs

        public UInt32 PartitionSetFlags(UInt32 diskNumber, UInt32 partNumber,
            SetFlagType setActive = SetFlagType.Unchanged,
            SetFlagType setHidden = SetFlagType.Unchanged)
        {
            // Both flags default to SetFlagType.Unchanged, so a call that gives only setActive
            // passes Unchanged for hidden.
            lock (commandsLock)
                return Hdmnative.PartitionSetFlags(diskNumber, partNumber, setActive, setHidden);
        } // PartitionSetFlags

        // Disk Commands
        public UInt32 DiskCopyGetContext(UInt32 diskNumber, UInt32 diskNumber1,
            out IntPtr ppContext,
            UInt64 diskSizeBytes = 0, DiskCopyLayoutStyle diskLayoutStyle = DiskCopyLayoutStyle.Source, bool bResizeProportionally = false,
            bool bSkipFreeSpaces = false, bool bKeepLayout = false, bool bRawProcess = false, bool bSurfaceTest = false,
            bool bAddCopyToEfiMenu = false, String[] ExcludeList = null)
        {
            // The context returned in ppContext is the handle that DiskCopyGetLimits, DiskCopy and
            // DiskCopyDestroy take; this wrapper does not free it.
            lock (commandsLock)
                return Hdmnative.DiskCopyGetContext(
                    diskNumber, diskNumber1, out ppContext, diskSizeBytes, diskLayoutStyle, bResizeProportionally, 
                    bSkipFreeSpaces, bKeepLayout, bRawProcess, bSurfaceTest, bAddCopyToEfiMenu, ExcludeList);
        } // DiskCopyGetContext

        public UInt32 DiskCopy(IntPtr pContext, UInt64 diskSizeBytes = 0)
        {
            // pContext must come from DiskCopyGetContext, and diskSizeBytes is passed to the
            // native side with this call.
            lock (commandsLock)
                return Hdmnative.DiskCopy(pContext, diskSizeBytes);
        } // DiskCopy

        public UInt32 DiskCopyExGetContext(UInt32 diskNumber, UInt32 diskNumber1,
            out IntPtr ppContext,
            UInt64 diskStartBytes = 0, UInt64 diskSizeBytes = 0, bool bResizeProportionally = false,
            bool bKeepLayout = false, bool bRawProcess = false, bool bSurfaceTest = false,
            bool bAddCopyToEfiMenu = false, String[] ExcludeList = null)
        {
            // The context returned in ppContext is used by the DiskCopyEx methods: select
            // partitions, get limits, copy, and DiskCopyExDestroy to free it.
            lock (commandsLock)
                return Hdmnative.DiskCopyExGetContext(
                    diskNumber, diskNumber1, out ppContext, diskStartBytes, diskSizeBytes, bResizeProportionally,
                    bKeepLayout, bRawProcess, bSurfaceTest, bAddCopyToEfiMenu, ExcludeList);
        } // DiskCopyExGetContext

        public UInt32 DiskCopyEx(IntPtr pContext, UInt64 diskSizeBytes = 0)
        {
            lock (commandsLock)
                return Hdmnative.DiskCopyEx(pContext, diskSizeBytes);
        } // DiskCopyEx

        public UInt32 DiskWipe(UInt32 diskNumber, byte wipeMask = 0, byte passCount = 1,
            byte verifyPercent = 0, Guid reportId = new Guid(), String customAlgorithmName = null, bool bSetStamp = false)
        {
            // bSetStamp and the mask, pass and verify settings go through unchanged.
            lock (commandsLock)
                return Hdmnative.DiskWipe(diskNumber, wipeMask, passCount, verifyPercent, reportId, 
                    customAlgorithmName, bSetStamp);
        } // DiskWipe

        public UInt32 DiskWipeEx(UInt32 diskNumber, WipeExMethod wipeMethod = WipeExMethod.USDoD,
            byte verifyPercent = 0, Guid reportId = new Guid(), String customAlgorithmName = null, bool bSetStamp = false)
        {
            // This is the disk-level form of PartitionWipeEx, with bSetStamp added.
            lock (commandsLock)
                return Hdmnative.DiskWipeEx(diskNumber, wipeMethod, verifyPercent, reportId,
                    customAlgorithmName, bSetStamp);
        } // DiskWipeEx

        public UInt32 DiskWipeTrimSsd(UInt32 diskNumber, byte verifyPercent = 0, Guid reportId = new Guid(),
            String customAlgorithmName = null, bool bSetStamp = false)
        {
            lock (commandsLock)
                return Hdmnative.DiskWipeTrimSsd(diskNumber, verifyPercent, reportId,
                    customAlgorithmName, bSetStamp);
        } // DiskWipeTrimSsd

        public UInt32 DiskWipeSanitizeSsd(UInt32 diskNumber, byte verifyPercent = 0, bool bCryptoErase = false,
            Guid reportId = new Guid(), String customAlgorithmName = null, bool bSetStamp = false)
        {
            // bCryptoErase is passed on as given and defaults to false.
            lock (commandsLock)
                return Hdmnative.DiskWipeSanitizeSsd(diskNumber, verifyPercent, bCryptoErase, reportId, 
                    customAlgorithmName, bSetStamp);
        } // DiskWipeSanitizeSsd

        public UInt32 DiskConvertMbrToGpt(UInt32 diskNumber)
        {
            lock (commandsLock)
                return Hdmnative.DiskConvertMbrToGpt(diskNumber);
        } // DiskConvertMbrToGpt

        public UInt32 DiskConvertGptToMbr(UInt32 diskNumber, byte primariesNumber)
        {
            // primariesNumber is passed to the native conversion as a single byte.
            lock (commandsLock)
                return Hdmnative.DiskConvertGptToMbr(diskNumber, primariesNumber);
        } // DiskConvertGptToMbr

        public UInt32 DiskCleanLayout(UInt32 diskNumber)
        {
            lock (commandsLock)
                return Hdmnative.DiskCleanLayout(diskNumber);
        } // DiskCleanLayout

        public void DiskCopyDestroy(IntPtr pDiskCopy)
        {
            // Frees a context from DiskCopyGetContext; there is no status to return.
            lock (commandsLock)
                Hdmnative.DiskCopyDestroy(pDiskCopy);
        } // DiskCopyDestroy

        public UInt32 DiskCopyGetLimits(IntPtr pDiskCopy, out UInt64 pDiskMinSizeBytes, out UInt64 pDiskMaxSizeBytes)
        {
            // Both limits are written in bytes by the native side for the given context.
            lock (commandsLock)
                return Hdmnative.DiskCopyGetLimits(pDiskCopy, out pDiskMinSizeBytes, out pDiskMaxSizeBytes);
        } // DiskCopyGetLimits

        public void DiskCopyExDestroy(IntPtr pDiskCopyEx)
        {
            // Frees a context from DiskCopyExGetContext; a DiskCopy context must not be passed
            // here.
            lock (commandsLock)
                Hdmnative.DiskCopyExDestroy(pDiskCopyEx);
        } // DiskCopyExDestroy

        public UInt32 DiskCopyExSelectAllPartitions(IntPtr pDiskCopyEx)
        {
            // Acts on a context from DiskCopyExGetContext.
            lock (commandsLock)
                return Hdmnative.DiskCopyExSelectAllPartitions(pDiskCopyEx);
        } // DiskCopyExSelectAllPartitions

        public UInt32 DiskCopyExSelectPartition(IntPtr pDiskCopyEx, UInt32 partNumber,
            bool bExclude = false, SelectPartitionAddType addType = SelectPartitionAddType.SortByStart ,UInt64 partSizeBytes = 0,
            bool bNoresize = false, bool bRawProcess = false, bool bSurfaceTest = false, String[] ExcludeList = null)
        {
            // addType defaults to SelectPartitionAddType.SortByStart, and the size, raw, surface
            // and exclude options apply to the selected partition.
            lock (commandsLock)
                return Hdmnative.DiskCopyExSelectPartition(pDiskCopyEx, partNumber,
                    bExclude, addType, partSizeBytes, bNoresize, bRawProcess, bSurfaceTest, ExcludeList);
        } // DiskCopyExSelectPartition

        public UInt32 DiskCopyExGetLimits(IntPtr pDiskCopyEx, out UInt64 pDiskMinSizeBytes, out UInt64 pDiskMaxSizeBytes)
        {
            // These are the byte limits for the DiskCopyEx context, which is separate from
            // DiskCopyGetLimits.
            lock (commandsLock)
                return Hdmnative.DiskCopyExGetLimits(pDiskCopyEx, out pDiskMinSizeBytes, out pDiskMaxSizeBytes);
        } // DiskCopyExGetLimits


        public Char GetNextAvailableDriveLetter()
        {
            // The numeric value returned by the native side is cast directly to a char.
            lock (commandsLock)
                return (Char)Hdmnative.GetNextAvailableDriveLetter();
        } // GetNextAvailableDriveLetter

        public uint GetWindowsPartitions(out DiskInfoExtracted[] disks)
        {
            lock (commandsLock)
            {
                IntPtr DisksListPtr = IntPtr.Zero;
                // This follows the same pattern as GetDisksInfo, but a zero pointer also ends
                // early here.
                UInt32 Status = Hdmnative.GetWindowsPartitions(out DisksListPtr);
                // If the status is 0 but the pointer is zero, disks is null and 0 is returned, so
                // callers check disks for null as well as the status.
                if (Status != 0 || DisksListPtr == IntPtr.Zero)
                {
                    disks = null;
                    return Status;
                }
                EnumDisksInfo disksList
                    = (EnumDisksInfo)Marshal.PtrToStructure(DisksListPtr, typeof(EnumDisksInfo));
                DiskInfoExtracted[] disksarr = DiskInfoExtracted.GetExtracted(ref disksList);
                Hdmnative.ReleaseDisksInfo(DisksListPtr);
                disks = disksarr;
                return Status;
            }
        } // GetWindowsPartitions

        public uint PartitionGetDependOnPartitions(UInt32 diskNumber, UInt32 partNumber,
            out DiskInfoExtracted[] disks)
        {
            lock (commandsLock)
            {
                IntPtr DisksListPtr = IntPtr.Zero;
                // The depending partitions come back in the same EnumDisksInfo layout that
                // GetDisksInfo uses.
                UInt32 Status = Hdmnative.PartitionGetDependOnPartitions(diskNumber, partNumber, out DisksListPtr);
                // A status of 0 with a zero pointer returns 0 with disks set to null, the same as
                // in GetWindowsPartitions.
                if (Status != 0 || DisksListPtr == IntPtr.Zero)
                {
                    disks = null;
                    return Status;
                }
                EnumDisksInfo disksList
                    = (EnumDisksInfo)Marshal.PtrToStructure(DisksListPtr, typeof(EnumDisksInfo));
                DiskInfoExtracted[] disksarr = DiskInfoExtracted.GetExtracted(ref disksList);
                // The release happens after the extraction, for the same reason as in
                // GetDisksInfo.
                Hdmnative.ReleaseDisksInfo(DisksListPtr);
                disks = disksarr;
                return Status;
            }
        } // PartitionGetDependOnPartitions

        public UInt32 PartitionSetLabel(UInt32 diskNumber, UInt32 partNumber, String str)
        {
            // The label string is passed on unchanged.
            lock (commandsLock)
                return Hdmnative.PartitionSetLabel(diskNumber, partNumber, str);
        }

        public UInt32 PartitionSetMbrType(UInt32 diskNumber, UInt32 partNumber, byte mbrId)
        {
            // mbrId is passed on as a raw byte.
            lock (commandsLock)
                return Hdmnative.PartitionSetMbrType(diskNumber, partNumber, mbrId);
        }
        public UInt32 PartitionSetGptType(UInt32 diskNumber, UInt32 partNumber, Guid gptType)
        {
            // gptType is passed on as a Guid unchanged.
            lock (commandsLock)
                return Hdmnative.PartitionSetGptType(diskNumber, partNumber, gptType);
        }

        public UInt32 PartitionMountLetter(UInt32 diskNumber, UInt32 partNumber,
                Char Letter = '\0', bool bForce = false)
        {
            lock (commandsLock)
                return Hdmnative.PartitionMountLetter(diskNumber, partNumber, (byte)Letter, bForce);
        }

        public UInt32 PartitionMountPath(UInt32 diskNumber, UInt32 partNumber,
                String path = null, bool bUmount = true)
        {
            // bUmount defaults to true, and path defaults to null.
            lock (commandsLock)
                return Hdmnative.PartitionMountPath(diskNumber, partNumber, path, bUmount);
        }

        public UInt32 DiskCreateVd(String path, UInt64 sizeBytes,
            VdVendorType vdVendor = VdVendorType.Vhd, bool bFixed = false, bool bAttach = false)
        {
            // The defaults create a VHD with bFixed and bAttach both false.
            lock (commandsLock)
                return Hdmnative.DiskCreateVd(path, sizeBytes, vdVendor, bFixed, bAttach);
        }

        public UInt32 DiskConnectVd(String path, out UInt32 diskNumber, bool bReadOnly = false)
        {
            // The native side writes the number of the attached disk to diskNumber, and
            // DiskDisconnectVd takes that number back.
            lock (commandsLock)
                return Hdmnative.DiskConnectVd(path, out diskNumber, bReadOnly);
        }

        public UInt32 DiskDisconnectVd(UInt32 diskNumber)
        {
            lock (commandsLock)
                return Hdmnative.DiskDisconnectVd(diskNumber);
        }

        public UInt32 UpdatePendingReboot()
        {
            // Refreshes needReboot from the native bluescreen-installed state without taking
            // commandsLock. For example, after Apply has set it to true, a later 0 status
            // reporting not installed clears it.
            bool installed = false;
            UInt32 status = IsBluescreenInstalled(out installed);
            // On a nonzero status, needReboot keeps its previous value and that status is
            // returned.
            if (status == 0)
            {
                needReboot = installed;
            }
            return status;
        }

        public bool IsNeedReboot()
        {
            // Reads the volatile flag without the lock.
            return needReboot;
        }

        public Guid GetId()
        {
            return m_taskId;
        }

        public CachedProgress GetCachedProgress()
        {
            // Runs without commandsLock.
            return m_progressHdmengine.GetCachedProgress();
        }

        public UInt32 GetRestartOperationInfo(out RestartOperationInfoExtracted restartOperationInfo)
        {
            lock (commandsLock)
            {
                RestartOperationInfo info;
                // The extraction below runs whatever the status is, so restartOperationInfo is
                // built from whatever the native call wrote to info.
                UInt32 status = Hdmnative.GetRestartOperationInfo(out info);
                restartOperationInfo = RestartOperationInfoExtracted.GetExtracted(ref info);
                return status;
            }
        }
        public UInt32 ResumeRestartOperation()
        {
            lock (commandsLock)
            {
                // Resume and Discard of the restart operation are passed to the native side under
                // the lock.
                return Hdmnative.ResumeRestartOperation();
            }
        }
        public UInt32 DiscardRestartOperation()
        {
            lock (commandsLock)
            {
                return Hdmnative.DiscardRestartOperation();
            }
        }

        public UInt32 DiskSetReadonlyAttribute(UInt32 diskNumber, ChangeReadonlyType type)
        {
            lock (commandsLock)
            {
                // Only ChangeReadonlyType.ReadOnly maps to true, and any other value passes false.
                return Hdmnative.DiskSetReadonlyAttribute(diskNumber, type == ChangeReadonlyType.ReadOnly);
            }
        }

        public UInt32 PartSetReadonlyAttribute(UInt32 diskNumber, UInt32 partNumber, ChangeReadonlyType type)
        {
            lock (commandsLock)
            {
                // This uses the same mapping as DiskSetReadonlyAttribute, here for one partition.
                return Hdmnative.PartitionSetReadonlyAttribute(diskNumber, partNumber, type == ChangeReadonlyType.ReadOnly);
            }
        }
    } // HdmengineInProcess class
}
