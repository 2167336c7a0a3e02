/*
 * Exposes a native disk-management client library to managed code. Most externs forward to an
 * exported function of one DLL and return its UInt32 status, while helper methods convert between
 * .NET strings and arrays and the native zero-terminated UTF-8 buffers and pointer tables.
 * Outgoing text goes through ByteUtf8FromString or GetByteArrayFromStringsArray in public wrappers
 * that call private externs, and returned text pointers are decoded with StringFromUtf8Ptr.
 * Enumerations returned as raw pointers are copied into managed arrays by the FromEnum helpers and
 * GetWipeReportBadBlocksSet. Disk copies use a context handle: a GetContext call yields an IntPtr,
 * and the copy, limits, selection and destroy calls take it as their first argument.
 */
#pragma warning disable 436

using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;

namespace Jallero.DiskMgmt
{
    //--------------------------------------------------------------
    // Class
    //--------------------------------------------------------------
    public class Hdmnative
    {
        /// <summary>
        /// Every import in the class binds to this one DLL with StdCall and CharSet.Ansi. The DLL
        /// is loaded when the first extern is called, so a missing file raises DllNotFoundException
        /// at that call, not when the class is used.
        /// </summary>
        private const string importLib = "hdmclient_hdmclientlib.dll";

        //--------------------------------------------------------------
        // Library functions
        //--------------------------------------------------------------
        [DllImport(importLib, EntryPoint = "Hdmclient_c_test_add_no_namespace", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 TestAddNoNamespace(ref Int32 rop, Int32 op1, Int32 op2);

        // Utilities
        [DllImport(importLib, EntryPoint = "Hdmclient_c_TestWipeReport", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 TestWipeReport(out WipeReport wipeReport);

        /// <summary>
        /// Like TestWipeReport above, these Test imports have the native side write a whole
        /// structure through an out parameter, which the marshaler copies into the managed struct
        /// once the call returns.
        /// </summary>
        [DllImport(importLib, EntryPoint = "Hdmclient_c_TestFixReport", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 TestFixReport(out FixFsReport fixFsReport);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_TestDiskInfo", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 TestDiskInfo(out DiskInfo diskInfo);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_TestPartitionInfo", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 TestPartitionInfo(out PartitionInfo partitionInfo);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_TestRestartOperationInfo", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 TestRestartOperationInfo(out RestartOperationInfo restartOperationInfo);

        /// <summary>
        /// Takes a raw pointer rather than the NativeCallbacs structure used by
        /// CreateCallbacsProgress below, so the caller has to supply native memory holding the
        /// callbacks.
        /// </summary>
        [DllImport(importLib, EntryPoint = "Hdmclient_c_CheckProgressCallbacs", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 CheckProgressCallbacs(IntPtr nativeCallbacks);

        /// <summary>
        /// The native side writes a handle into progressPtr, passed by ref, and reads the callbacks
        /// from the struct passed by ref. DestroyCallbacksProgress takes an IntPtr of the same
        /// kind.
        /// </summary>
        [DllImport(importLib, EntryPoint = "Hdmclient_c_CreateCbProgress", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 CreateCallbacsProgress(ref IntPtr progressPtr, ref NativeCallbacs callbacs);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_DestroyCbProgress", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern void DestroyCallbacksProgress(IntPtr progressPtr);

        /// <summary>
        /// Private because it expects a zero-terminated UTF-8 buffer; LogMessage builds one with
        /// ByteUtf8FromString.
        /// </summary>
        [DllImport(importLib, EntryPoint = "Hdmclient_c_LogMessage", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern void LogMessageInt(byte[] str);

        /// <summary>
        /// No EntryPoint is given, so the export looked up is the method name itself. The three
        /// paths are UTF-8 buffers, and version comes back as a pointer to native UTF-8 text that
        /// Init decodes only on a zero status.
        /// </summary>
        [DllImport(importLib, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern UInt32 Hdmclient_Init(HdmclientInitFlags initFlags, IntPtr progressPtr, byte[] logPath, byte[] hdmLogsDir, byte[] hdmLogsNamePostfix, out IntPtr version);

        /// <summary>
        /// Boolean parameters and returns in these imports use the default Win32 BOOL marshaling:
        /// four bytes, where zero is false and any nonzero value reads as true.
        /// </summary>
        [DllImport(importLib, EntryPoint = "Hdmclient_Close", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 Close(Boolean bReboot, Boolean bRebootForce);

        [DllImport(importLib, EntryPoint = "Hdmclient_IsInited", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern Boolean IsInited();

        /// <summary>
        /// Private; ChangeLayoutSettings passes the four text arguments as zero-terminated UTF-8
        /// buffers, and a null string reaches the native side as a null pointer.
        /// </summary>
        [DllImport(importLib, EntryPoint = "Hdmclient_c_ChangeLayoutSettings", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern UInt32 ChangeLayoutSettings_Int(
                                                        Boolean type2,
                                                        byte[] bluescreenLogDir,
                                                        byte[] copyright,
                                                        byte[] vendor,
                                                        byte[] product,
                                                        LayoutSettingsLogsWriteMode logsWriteMode,
                                                        LayoutSettingsLogsTraceLevel traceLevel,
                                                        LayoutSettingsDataLossProtectionPolicy dataLossProtectionPolicy,
                                                        Boolean enableBdeResize,
                                                        Boolean showStorageSpacePoolDisks
                                                     );

        [DllImport(importLib, EntryPoint = "Hdmclient_SetConfigDirectory", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern UInt32 SetConfigDirectory_Int(byte[] configDir);

        /// <summary>
        /// Reports through an Int32 rather than a Boolean; IsBluescreenInstalled turns any nonzero
        /// value into true.
        /// </summary>
        [DllImport(importLib, EntryPoint = "Hdmclient_IsBluescreenInstalled", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern UInt32 IsBluescreenInstalled_Int(out Int32 installed, byte[] bsAppCustomName);

        [DllImport(importLib, EntryPoint = "Hdmclient_InstallBluescreen", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern UInt32 InstallBluescreen_Int(byte[] bsAppCustomName);

        [DllImport(importLib, EntryPoint = "Hdmclient_ClearBluescreenResult", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 ClearBluescreenResult();

        /// <summary>
        /// The managed name differs from the export: this binds to Hdmclient_GetBluescreenResult,
        /// which writes a code into pErr in addition to returning its own status.
        /// </summary>
        [DllImport(importLib, EntryPoint = "Hdmclient_GetBluescreenResult", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 GetBluescreenError(out UInt32 pErr);

        /// <summary>
        /// Returned as IntPtr and decoded by StringFromUtf8Ptr. A string return type would be
        /// decoded as ANSI, and the marshaler would try to free the native buffer with
        /// CoTaskMemFree.
        /// </summary>
        [DllImport(importLib, EntryPoint = "Hdmclient_GetErrorDescription", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr GetErrorDescriptionInt(UInt32 pErr);

        /// <summary>
        /// Hands back a raw pointer; it must be read into an EnumDisksInfo before
        /// GetDisksInfoFromEnum can copy the disks out, and ReleaseDisksInfo takes the same
        /// pointer.
        /// </summary>
        [DllImport(importLib, EntryPoint = "Hdmclient_c_GetDisksInfo", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 GetDisksInfo(out IntPtr pEnumDisksInfo);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_ReleaseDisksInfo", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern void ReleaseDisksInfo(IntPtr pEnumDisksInfo);

        // Operations
        [DllImport(importLib, EntryPoint = "Hdmclient_c_Reload", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 Reload();

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Apply", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 Apply(Boolean bRebootForce);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Discard", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 Discard();

        [DllImport(importLib, EntryPoint = "Hdmclient_c_DiscardAll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 DiscardAll();

        [DllImport(importLib, EntryPoint = "Hdmclient_c_GetRestartOperationInfo", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 GetRestartOperationInfo(out RestartOperationInfo pRestartOperationInfo);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_ResumeRestartOperation", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 ResumeRestartOperation();

        [DllImport(importLib, EntryPoint = "Hdmclient_c_DiscardRestartOperation", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 DiscardRestartOperation();

        [DllImport(importLib, EntryPoint = "Hdmclient_c_BreakOperation", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern void BreakOperation(Boolean askConfirmation, Boolean waitOperation);

        /// <summary>
        /// The managed name differs from the export Hdmclient_c_IsRebootRequired. The answer
        /// arrives through the out enum; the return value is only the status.
        /// </summary>
        [DllImport(importLib, EntryPoint = "Hdmclient_c_IsRebootRequired", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 QueuedOperationsRequireRestart(out IsRebootRequiredType required);

        /// <summary>
        /// Returns a pointer to native text; GetPartitionFsName decodes it as UTF-8 and does not
        /// free it.
        /// </summary>
        [DllImport(importLib, EntryPoint = "Hdmclient_c_GetPartitionFsName", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr GetPartitionFsNameInt(PartitionFsType fsType);

        // Size and guids converting
        [DllImport(importLib, EntryPoint = "Hdmclient_c_SizeBytesToString", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern void SizeBytesToStringInt(UInt64 SizeBytes, IntPtr pStr, IntPtr strSize, Boolean bBytes);

        /// <summary>
        /// Unlike most text parameters here, pGuidStr is a plain String, so the marshaler converts
        /// it with the ANSI code page per CharSet.Ansi. The parsed value arrives through pGuid and
        /// the Boolean result reports success.
        /// </summary>
        [DllImport(importLib, EntryPoint = "Hdmclient_c_StringToGuid", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern Boolean StringToGuid(out Guid pGuid, String pGuidStr);

        /// <summary>
        /// pStr and strSize describe a caller-owned buffer, with strSize passed as a pointer-sized
        /// integer; GuidToString supplies a pinned 256-byte array.
        /// </summary>
        [DllImport(importLib, EntryPoint = "Hdmclient_c_GuidToString", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern void GuidToStringInt(ref Guid pGuid, IntPtr pStr, IntPtr strSize, Boolean bUpCase);

        // Partition functions
        [DllImport(importLib, EntryPoint = "Hdmclient_c_Partition_Copy", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern UInt32 PartitionCopyInt(UInt32 diskNumber, UInt32 partNumber, UInt32 diskNumber1, UInt32 partNumber1, UInt64 partStartBytes, UInt64 partSizeBytes, Boolean bRawProcess, Boolean bSurfaceTest, byte[] pExcludeList);

        /// <summary>
        /// pCustomAlgorithmName is a plain String marshaled with the ANSI code page, not a UTF-8
        /// buffer; the other wipe imports below do the same. The optional values are filled in by
        /// the calling C# code, not by the native function.
        /// </summary>
        [DllImport(importLib, EntryPoint = "Hdmclient_c_Partition_Wipe", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 PartitionWipe(UInt32 diskNumber, UInt32 partNumber, Boolean bWipeFree = false, Byte wipeMask = 0x0, Byte passCount = 1, Byte verifyPercent = 0, Guid pReportID = default(Guid), String pCustomAlgorithmName = null);

        /// <summary>
        /// Takes a WipeExMethod in place of the wipeMask and passCount pair used by PartitionWipe.
        /// </summary>
        [DllImport(importLib, EntryPoint = "Hdmclient_c_Partition_WipeEx", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 PartitionWipeEx(UInt32 diskNumber, UInt32 partNumber, Boolean bWipeFree = false, WipeExMethod wipeMethod = WipeExMethod.USDoD, Byte verifyPercent = 0, Guid pReportId = default(Guid), String pCustomAlgorithmName = null);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Partition_WipeTrimSsd", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 PartitionWipeTrimSsd(UInt32 diskNumber, UInt32 partNumber, Boolean bWipeFree = false, Byte verifyPercent = 0, Guid ReportId = default(Guid), String pCustomAlgorithmName = null);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Partition_MoveResize", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 PartitionMoveResize(UInt32 diskNumber, UInt32 partNumber, UInt64 partStartBytes = 0, UInt64 partSizeBytes = 0, UInt64 partShrinkSizeToForceRebootBytes = 0, Boolean bSurfaceTest = false);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Partition_Create", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 PartitionCreate(UInt32 diskNumber, UInt32 partNumber, UInt64 partStartBytes = 0, UInt64 partSizeBytes = 0);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Partition_Delete", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 PartitionDelete(UInt32 diskNumber, UInt32 partNumber);

        /// <summary>
        /// Private, and its own defaults never apply through PartitionFormat, since that wrapper
        /// always passes all seven arguments.
        /// </summary>
        [DllImport(importLib, EntryPoint = "Hdmclient_c_Partition_Format", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern UInt32 PartitionFormatInt(UInt32 diskNumber, UInt32 partNumber, PartitionFsType fsType, byte[] pLabel = null, UInt32 clusterSizeSectors = 0, Boolean bBuildInFormat = true, Boolean bSurfaceTest = false);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Partition_ConvertFs", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern UInt32 PartitionConvertFsInt(UInt32 diskNumber, UInt32 partNumber, PartitionFsType fsType, UInt32 clusterSizeSectors = 0, byte[] pExcludeList = null);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Partition_MergeFs", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern UInt32 PartitionMergeFsInt(UInt32 diskNumber, UInt32 partNumber, byte[] pDirectoryName = null, byte[] pExcludeList = null);

        /// <summary>
        /// childLetter is a single byte, which PartitionSplitFs narrows from a char. pChildLabel is
        /// one zero-terminated UTF-8 string, while the two lists are packed by
        /// GetByteArrayFromStringsArray.
        /// </summary>
        [DllImport(importLib, EntryPoint = "Hdmclient_c_Partition_SplitFs", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern UInt32 PartitionSplitFsInt(UInt32 diskNumber, UInt32 partNumber,
                                                 UInt64 parentSizeBytes, byte childLetter = 0, byte[] pChildLabel = null,
                                                 byte[] pExcludeList = null, byte[] pSpFilesList = null);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Partition_FixFs", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 PartitionFixFs(UInt32 diskNumber, UInt32 partNumber, Boolean bFixErrors = false, Boolean bCheckForBads = false);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Partition_SetFlags", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 PartitionSetFlags(UInt32 diskNumber, UInt32 partNumber, SetFlagType setActive = SetFlagType.Unchanged,
                                                      SetFlagType setHidden = SetFlagType.Unchanged);

        // Disk functions
        [DllImport(importLib, EntryPoint = "Hdmclient_c_Disk_Copy_GetContext", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern UInt32 DiskCopyGetContextInt(UInt32 diskNumber, UInt32 diskNumber1, out IntPtr ppContext,
                                                   UInt64 diskSizeBytes = 0, DiskCopyLayoutStyle diskLayoutStyle = DiskCopyLayoutStyle.Source,
                                                   Boolean bResizeProportionally = false, Boolean bSkipFreeSpaces = false,
                                                   Boolean bKeepLayout = false, Boolean bRawProcess = false, Boolean bSurfaceTest = false,
                                                   Boolean bAddCopyToEfiMenu = false, byte[] pExcludeList = null);

        /// <summary>
        /// Takes the handle produced by DiskCopyGetContext; DiskCopyGetLimits reports the size
        /// range for the same kind of handle, and DiskCopyDestroy also accepts it.
        /// </summary>
        [DllImport(importLib, EntryPoint = "Hdmclient_c_Disk_Copy", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 DiskCopy(IntPtr pContext, UInt64 diskSizeBytes = 0);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Disk_CopyEx_GetContext", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern UInt32 DiskCopyExGetContextInt(UInt32 diskNumber, UInt32 diskNumber1, out IntPtr ppContext,
                                                     UInt64 diskStartBytes = 0, UInt64 diskSizeBytes = 0,
                                                     Boolean bResizeProportionally = false, Boolean bKeepLayout = false,
                                                     Boolean bRawProcess = false, Boolean bSurfaceTest = false,
                                                     Boolean bAddCopyToEfiMenu = false, byte[] pExcludeList = null);

        /// <summary>
        /// Same handle pattern for the CopyEx variant: DiskCopyExGetContext produces the IntPtr,
        /// and DiskCopyExGetLimits, the selection calls and DiskCopyExDestroy take it.
        /// </summary>
        [DllImport(importLib, EntryPoint = "Hdmclient_c_Disk_CopyEx", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 DiskCopyEx(IntPtr pContext, UInt64 diskSizeBytes = 0);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Disk_Wipe", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 DiskWipe(UInt32 diskNumber, Byte wipeMask = 0x0, Byte passCount = 1, Byte verifyPercent = 0,
                                             Guid ReportId = default(Guid), String pCustomAlgorithmName = null, Boolean bSetStamp = false);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Disk_WipeEx", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 DiskWipeEx(UInt32 diskNumber, WipeExMethod wipeMethod = WipeExMethod.USDoD, Byte verifyPercent = 0,
                                               Guid ReportId = default(Guid), String pCustomAlgorithmName = null, Boolean bSetStamp = false);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Disk_WipeTrimSsd", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 DiskWipeTrimSsd(UInt32 diskNumber, Byte verifyPercent = 0, Guid ReportId = default(Guid),
                                                    String pCustomAlgorithmName = null, Boolean bSetStamp = false);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Disk_WipeSanitizeSsd", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 DiskWipeSanitizeSsd(UInt32 diskNumber, Byte verifyPercent = 0, Boolean bCryptoErase = false,
                                                        Guid ReportId = default(Guid), String pCustomAlgorithmName = null, Boolean bSetStamp = false);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Disk_ConvertMbrToGpt", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 DiskConvertMbrToGpt(UInt32 diskNumber);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Disk_ConvertGptToMbr", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 DiskConvertGptToMbr(UInt32 diskNumber, Byte primariesNumber);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Disk_CleanLayout", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 DiskCleanLayout(UInt32 diskNumber);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Disk_SetReadonlyAttribute", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 DiskSetReadonlyAttribute(UInt32 diskNumber, Boolean bSet);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Disk_Copy_Destroy", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern void DiskCopyDestroy(IntPtr pDiskCopy);

        /// <summary>
        /// Both bounds arrive through out parameters in bytes; the return value is only the status.
        /// </summary>
        [DllImport(importLib, EntryPoint = "Hdmclient_c_Disk_Copy_GetLimits", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 DiskCopyGetLimits(IntPtr pDiskCopy, out UInt64 pDiskMinSizeBytes, out UInt64 pDiskMaxSizeBytes);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Disk_CopyEx_Destroy", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern void DiskCopyExDestroy(IntPtr pDiskCopyEx);

        /// <summary>
        /// Works on a CopyEx context, not on a disk number. Single partitions are selected through
        /// DiskCopyExSelectPartition, which also packs the exclude list as UTF-8.
        /// </summary>
        [DllImport(importLib, EntryPoint = "Hdmclient_c_Disk_CopyEx_Select_AllPartitions", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 DiskCopyExSelectAllPartitions(IntPtr pDiskCopyEx);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Disk_CopyEx_Select_Partition", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern UInt32 DiskCopyExSelectPartitionInt(IntPtr pDiskCopyEx, UInt32 partNumber, Boolean bExclude = false,
                                                          SelectPartitionAddType addType = SelectPartitionAddType.SortByStart,
                                                          UInt64 partSizeBytes = 0, Boolean bNoresize = false, Boolean bRawProcess = false,
                                                          Boolean bSurfaceTest = false, byte[] pExcludeList = null);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Disk_CopyEx_GetLimits", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 DiskCopyExGetLimits(IntPtr pDiskCopyEx, out UInt64 pDiskMinSizeBytes, out UInt64 pDiskMaxSizeBytes);

        /// <summary>
        /// Returns the letter as one byte, not a char.
        /// </summary>
        [DllImport(importLib, EntryPoint = "Hdmclient_c_GetNextAvailableDriveLetter", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern Byte GetNextAvailableDriveLetter();

        /// <summary>
        /// Like GetDisksInfo, returns its result as a raw pointer through an out parameter rather
        /// than as a managed array.
        /// </summary>
        [DllImport(importLib, EntryPoint = "Hdmclient_c_GetWindowsPartitions", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 GetWindowsPartitions(out IntPtr ppEnumDisksInfo);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Partition_GetDependOnPartitions", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 PartitionGetDependOnPartitions(UInt32 diskNumber, UInt32 partNumber, out IntPtr ppEnumDisksInfo);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Partition_SetLabel", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern UInt32 PartitionSetLabelInt(UInt32 diskNumber, UInt32 partNumber, byte[] pLabel);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Partition_SetMbrType", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 PartitionSetMbrType(UInt32 diskNumber, UInt32 partNumber, Byte mbrId);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Partition_SetGptType", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 PartitionSetGptType(UInt32 diskNumber, UInt32 partNumber, Guid gptType);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Partition_MountLetter", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 PartitionMountLetter(UInt32 diskNumber, UInt32 partNumber, Byte Letter = 0, Boolean bForce = false);

        /// <summary>
        /// Private; PartitionMountPath converts the path to zero-terminated UTF-8, so a null path
        /// reaches the native side as a null pointer.
        /// </summary>
        [DllImport(importLib, EntryPoint = "Hdmclient_c_Partition_MountPath", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern UInt32 PartitionMountPathInt(UInt32 diskNumber, UInt32 partNumber, byte[] pPath = null, Boolean bUmount = true);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Partition_SetReadonlyAttribute", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 PartitionSetReadonlyAttribute(UInt32 diskNumber, UInt32 partNumber, Boolean bSet);

        // Disk virtual disk management
        [DllImport(importLib, EntryPoint = "Hdmclient_c_Disk_CreateVd", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern UInt32 DiskCreateVdInt(byte[] pPath, UInt64 sizeBytes, VdVendorType vdVendor = VdVendorType.Vhd, Boolean bFixed = false, Boolean bAttach = false);

        /// <summary>
        /// bReadOnly comes before the out disk number here; DiskConnectVd reorders them so that the
        /// optional bReadOnly can come last.
        /// </summary>
        [DllImport(importLib, EntryPoint = "Hdmclient_c_Disk_ConnectVd", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern UInt32 DiskConnectVdInt(byte[] pPath, Boolean bReadOnly, out UInt32 pDiskNumber);

        [DllImport(importLib, EntryPoint = "Hdmclient_c_Disk_DisconnectVd", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 DiskDisconnectVd(UInt32 diskNumber);

        //
        // Converting functions
        //

        public static WipeReportBadBlocksSet[] GetWipeReportBadBlocksSet(IntPtr obj, UInt32 count)
        {
            // A null pointer or a zero count yields null rather than an empty array, so callers
            // must null-check before iterating.
            if (obj == IntPtr.Zero || count == 0)
                return null;

            WipeReportBadBlocksSet[] arBadBlocks = new WipeReportBadBlocksSet[count];

            for (int i = 0; i < count; i++)
            {
                // The bad-block entries sit back to back in one native block, so entry i lies at
                // obj plus i times the marshaled struct size; if that size were 24 bytes, entry 2
                // would start at obj+48. The Enum helpers below read a table of pointers instead.
                IntPtr cur = obj + (i * Marshal.SizeOf(typeof(WipeReportBadBlocksSet)));
                // PtrToStructure copies each entry's fields into a managed value.
                arBadBlocks[i] = (WipeReportBadBlocksSet)Marshal.PtrToStructure(cur, typeof(WipeReportBadBlocksSet));
            }

            return arBadBlocks;
        }

        public static byte[] GetByteArrFromPtr(IntPtr ptr, Int32 count)
        {
            // Returns null for a null pointer or a zero count.
            if (ptr == IntPtr.Zero || count == 0)
                return null;

            byte[] newArray = new byte[count];

            // Copies exactly count bytes, so the native block must hold at least that many.
            Marshal.Copy(ptr, newArray, 0, count);

            return newArray;
        }

        public static PartitionInfo[] GetPartitionsInfoFromEnum(ref EnumPartitionsInfo enumInfo)
        {
            // Both fields are checked. partitionsCount is pointer-sized, and a zero count returns
            // null, not an empty array.
            if (enumInfo.partitionsCount == IntPtr.Zero || enumInfo.ppPartitionsInfo == IntPtr.Zero)
                return null;

            // Narrows the pointer-sized count to int for array sizing and indexing.
            int count = (int)enumInfo.partitionsCount;
            PartitionInfo[] arDisksInfo = new PartitionInfo[count];

            for (int i = 0; i < count; i++)
            {
                // ppPartitionsInfo is a table of pointers with a stride of one IntPtr: in a 64-bit
                // process entry 3 is read at offset 24, and the pointer found there leads to the
                // PartitionInfo itself.
                IntPtr cur = Marshal.ReadIntPtr(enumInfo.ppPartitionsInfo + (i * Marshal.SizeOf(typeof(IntPtr))));

                arDisksInfo[i] = (PartitionInfo)Marshal.PtrToStructure(cur, typeof(PartitionInfo));
            }

            return arDisksInfo;
        }

        public static DiskInfo[] GetDisksInfoFromEnum(ref EnumDisksInfo enumInfo)
        {
            // Same two-level layout as GetPartitionsInfoFromEnum; a zero count or null table
            // returns null.
            if (enumInfo.disksCount == IntPtr.Zero || enumInfo.ppDisksInfo == IntPtr.Zero)
                return null;

            int count = (int)enumInfo.disksCount;
            DiskInfo[] arDisksInfo = new DiskInfo[count];

            for (int i = 0; i < count; i++)
            {
                // Reads the i-th pointer from the table, then copies the DiskInfo it points to.
                IntPtr cur = Marshal.ReadIntPtr(enumInfo.ppDisksInfo + (i * Marshal.SizeOf(typeof(IntPtr))));

                arDisksInfo[i] = (DiskInfo)Marshal.PtrToStructure(cur, typeof(DiskInfo));
            }

            return arDisksInfo;
        }

        public static byte[] ByteUtf8FromString(String str)
        {
            // A null string maps to null, so the extern receives a null pointer; the wrappers rely
            // on this for omitted optional text.
            if (str == null)
                return null;

            // One byte more than the UTF-8 length leaves room for the terminating zero: "ab" needs
            // 3 bytes, and "é", two bytes in UTF-8, also needs 3.
            byte[] byteStr = new byte[Encoding.UTF8.GetByteCount(str) + 1];

            Array.Clear(byteStr, 0, byteStr.Length);
            // Encodes into the front of the buffer, leaving the last byte zero as the terminator.
            Encoding.UTF8.GetBytes(str, 0, str.Length, byteStr, 0);

            return byteStr;
        }

        public static byte[] ByteUtf8FromStringNoZeroEnd(String str)
        {
            if (str == null)
                return null;

            // Exactly the UTF-8 length with no terminator, so "ab" gives 2 bytes and an empty
            // string gives an empty array, not null.
            byte[] byteStr = new byte[Encoding.UTF8.GetByteCount(str)];

            Array.Clear(byteStr, 0, byteStr.Length);
            Encoding.UTF8.GetBytes(str, 0, str.Length, byteStr, 0);

            return byteStr;
        }

        public static String StringFromUtf8Byte(byte[] byteUtf8)
        {
            // A null or empty buffer, or one whose first byte is zero, gives null rather than an
            // empty string.
            if (byteUtf8 == null || byteUtf8.Length == 0 || byteUtf8[0] == 0)
                return null;

            // Decodes the whole buffer, then strips trailing NUL characters, so a zero-padded
            // fixed-size buffer decodes to just its text; zeros in the middle are kept.
            return Encoding.UTF8.GetString(byteUtf8).TrimEnd((Char)0);
        }

        public static String StringFromUtf8Ptr(IntPtr ptrUtf8)
        {
            // A null pointer gives null.
            if (ptrUtf8 == IntPtr.Zero)
                return null;

            int size = 0;

            // Counts bytes up to the first zero, so the native text must be zero-terminated for
            // the scan to stop.
            while (Marshal.ReadByte(ptrUtf8, size) != 0)
                size++;

            byte[] buff = new byte[size];
            Marshal.Copy(ptrUtf8, buff, 0, buff.Length);

            // An empty native string gives "", unlike a null pointer, which gives null.
            return Encoding.UTF8.GetString(buff);
        }

        public static byte[] GetByteArrayFromStringsArray(string[] strings)
        {
            // A null or empty array yields null, so the extern receives a null pointer instead of
            // a list.
            if (strings == null || strings.Length == 0)
                return null;

            // Sized for every input string; slots left over by skipped blank strings are never
            // filled and stay null at the end.
            byte[][] arStrings = new byte[strings.Length][];

            int sumLength = 0;
            int cur = 0;

            foreach (String s in strings)
            {
                // Null, empty and whitespace-only strings are dropped, since an empty entry would
                // put two zeros in a row and end the list early.
                if (!String.IsNullOrWhiteSpace(s))
                {
                    arStrings[cur] = ByteUtf8FromString(s);
                    sumLength += arStrings[cur].Length;
                    cur++;
                }
            }

            // One extra byte for the zero that closes the list after the last entry's own
            // terminator: for {"a", "bc"} the entries take 2 and 3 bytes, sumLength becomes 6, and
            // the result is a,0,b,c,0,0.
            sumLength++;

            byte[] final = new byte[sumLength];
            int sum = 0;

            // Copies the entries in input order, skipping the null slots.
            for (int i = 0; i < arStrings.Length; i++)
            {
                if (arStrings[i] != null && arStrings[i].Length != 0)
                {
                    arStrings[i].CopyTo(final, sum);
                    sum += arStrings[i].Length;
                }
            }

            // Writes the list-closing zero. If every input was blank, sum is 0 and the result is a
            // single zero byte, an empty list that is not null.
            final[sum] = 0;

            return final;
        }

        //---------------
        //---------------
        // Hasn't in C_ API
        //---------------
        //---------------
        public static Boolean TestAddManaged(ref Int32 rop, Int32 op1, Int32 op2)
        {
            // Managed counterpart of TestAddNoNamespace that never calls the DLL; the sum wraps on
            // overflow in the default unchecked context, and the method always returns true.
            rop = op1 + op2;
            return true;
        }

        public static void LogMessage(String str)
        {
            // A null message reaches the native side as a null pointer.
            LogMessageInt(ByteUtf8FromString(str));
        }

        public static UInt32 Init(HdmclientInitFlags initFlags, IntPtr progressPtr, String logPath, out String version,
                                  String logsDir = null, String logsPostfix = null)
        {
            // Receives the native version pointer; it is decoded only after a successful call.
            IntPtr ptrUtf8;

            // Each path is converted to zero-terminated UTF-8; the optional logsDir and
            // logsPostfix default to null and so pass null pointers.
            UInt32 err = Hdmclient_Init(initFlags, progressPtr, ByteUtf8FromString(logPath), ByteUtf8FromString(logsDir),
                                        ByteUtf8FromString(logsPostfix), out ptrUtf8);

            // Only a zero status counts as success; the returned pointer is then decoded into
            // version and not freed here.
            if (err == 0)
            {
                version = StringFromUtf8Ptr(ptrUtf8);

                return err;
            }

            // On any nonzero status the pointer is ignored and version is null, so callers can
            // test version without inspecting the code.
            version = null;
            return err;
        }

        public static UInt32 ChangeLayoutSettings(Boolean type2,
                                                    String bluescreenLogDir = null,
                                                    String copyright = null,
                                                    String vendor = null,
                                                    String product = null,
                                                    LayoutSettingsLogsWriteMode logsWriteMode = LayoutSettingsLogsWriteMode.Operation,
                                                    LayoutSettingsLogsTraceLevel traceLevel = LayoutSettingsLogsTraceLevel.Brief,
                                                    LayoutSettingsDataLossProtectionPolicy dataLossProtectionPolicy = LayoutSettingsDataLossProtectionPolicy.Fast,
                                                    Boolean enableBdeResize = true,
                                                    Boolean showStorageSpacePoolDisks = false)
        {
            // The managed defaults for the optional settings live in this wrapper's signature, not
            // in the import: omitted text becomes a null pointer, and the enums and flags take the
            // values shown.
            return ChangeLayoutSettings_Int(
                                             type2,
                                             ByteUtf8FromString(bluescreenLogDir),
                                             ByteUtf8FromString(copyright),
                                             ByteUtf8FromString(vendor),
                                             ByteUtf8FromString(product),
                                             logsWriteMode,
                                             traceLevel,
                                             dataLossProtectionPolicy,
                                             enableBdeResize,
                                             showStorageSpacePoolDisks
                                           );
        }

        public static UInt32 SetConfigDirectory(String configDir = null)
        {
            // Omitting configDir passes a null pointer.
            return SetConfigDirectory_Int(ByteUtf8FromString(configDir));
        }

        public static UInt32 IsBluescreenInstalled(out Boolean installed, String bsAppCustomName = null)
        {
            Int32 installedInt;

            // The custom name is optional; null passes a null pointer.
            UInt32 err = IsBluescreenInstalled_Int(out installedInt, ByteUtf8FromString(bsAppCustomName));

            // Any nonzero value counts as installed. The flag is derived whatever err is, so check
            // err before relying on it.
            installed = installedInt != 0;

            return err;
        }

        public static UInt32 InstallBluescreen(String bsAppCustomName = null)
        {
            return InstallBluescreen_Int(ByteUtf8FromString(bsAppCustomName));
        }

        public static String GetErrorDescription(UInt32 err)
        {
            // Decodes the returned text as UTF-8 and leaves the native pointer unfreed; a null
            // pointer gives null.
            return StringFromUtf8Ptr(GetErrorDescriptionInt(err));
        }

        public static String GetPartitionFsName(PartitionFsType fsType)
        {
            // Same decoding as GetErrorDescription, applied to the file system name for fsType.
            return StringFromUtf8Ptr(GetPartitionFsNameInt(fsType));
        }

        public static String SizeBytesToString(UInt64 SizeBytes, Boolean bBytes = false)
        {
            // The buffer length handed to the native formatter; the text written into it, up to
            // the first zero byte, becomes the result.
            const int strSize = 256;
            String str = "";
            byte[] byteStr = new byte[strSize];

            // Zeroing first means that if nothing is written, the result is an empty string.
            Array.Clear(byteStr, 0, strSize);

            // Pinned so the garbage collector cannot move the array while native code writes
            // through ptrStr.
            GCHandle h = GCHandle.Alloc(byteStr, GCHandleType.Pinned);
            IntPtr ptrStr = h.AddrOfPinnedObject();

            // strSize goes as a pointer-sized integer to match the IntPtr parameter of the import.
            SizeBytesToStringInt(SizeBytes, ptrStr, (IntPtr)strSize, bBytes);

            // Decoded as UTF-8 up to the first zero byte.
            str = StringFromUtf8Ptr(ptrStr);

            // Unpinned only after the bytes have been copied into a managed string.
            h.Free();

            return str;
        }

        public static String GuidToString(Guid guid, Boolean bUpCase)
        {
            const int strSize = 256;
            String str = "";
            byte[] byteStr = new byte[strSize];

            Array.Clear(byteStr, 0, strSize);

            // Pinned for the same reason as in SizeBytesToString: native code writes into the
            // array through its address.
            GCHandle h = GCHandle.Alloc(byteStr, GCHandleType.Pinned);
            IntPtr ptrStr = h.AddrOfPinnedObject();

            GuidToStringInt(ref guid, ptrStr, (IntPtr)strSize, bUpCase);
            // Unlike SizeBytesToString, the result is read with PtrToStringAnsi, which decodes
            // with the system ANSI code page up to the first zero byte.
            str = Marshal.PtrToStringAnsi(ptrStr);

            h.Free();

            return str;
        }

        public static UInt32 PartitionCopy(UInt32 diskNumber, UInt32 partNumber, UInt32 diskNumber1, UInt32 partNumber1,
                                           UInt64 partStartBytes = 0, UInt64 partSizeBytes = 0, Boolean bRawProcess = false,
                                           Boolean bSurfaceTest = false, String[] ExcludeList = null)
        {
            // The exclude list is packed into one UTF-8 buffer ending in two zero bytes; a null or
            // empty list, or one whose entries are all blank, passes a null pointer or a lone zero
            // byte.
            return PartitionCopyInt(diskNumber, partNumber, diskNumber1, partNumber1, partStartBytes, partSizeBytes,
                                    bRawProcess, bSurfaceTest, GetByteArrayFromStringsArray(ExcludeList));
        }

        public static UInt32 PartitionFormat(UInt32 diskNumber, UInt32 partNumber, PartitionFsType fsType,
                                             String pLabel = null, UInt32 clusterSizeSectors = 0, Boolean bBuildInFormat = true,
                                             Boolean bSurfaceTest = false)
        {
            // A null label passes a null pointer; the other arguments, defaults included, are
            // always passed explicitly.
            return PartitionFormatInt(diskNumber, partNumber, fsType, ByteUtf8FromString(pLabel), clusterSizeSectors, bBuildInFormat, bSurfaceTest);
        }

        public static UInt32 PartitionConvertFs(UInt32 diskNumber, UInt32 partNumber, PartitionFsType fsType,
                                                UInt32 clusterSizeSectors = 0, String[] ExcludeList = null)
        {
            // Only the exclude list is converted; the other arguments pass through unchanged.
            return PartitionConvertFsInt(diskNumber, partNumber, fsType, clusterSizeSectors, GetByteArrayFromStringsArray(ExcludeList));
        }

        public static UInt32 PartitionMergeFs(UInt32 diskNumber, UInt32 partNumber, String DirectoryName = null,
                                              String[] ExcludeList = null)
        {
            // A null directory name passes a null pointer, and the exclude list is packed as in
            // PartitionCopy.
            return PartitionMergeFsInt(diskNumber, partNumber, ByteUtf8FromString(DirectoryName), GetByteArrayFromStringsArray(ExcludeList));
        }

        public static UInt32 PartitionSplitFs(UInt32 diskNumber, UInt32 partNumber,
                                              UInt64 parentSizeBytes, char childLetter = '\0', String ChildLabel = null,
                                              String[] ExcludeList = null, String[] SpFilesList = null)
        {
            // The cast keeps only the char's low byte: 'E' becomes 0x45, '\0' stays 0, and
            // characters beyond one byte lose their high byte.
            byte childLettervar = (byte)childLetter;
            return PartitionSplitFsInt(diskNumber, partNumber, parentSizeBytes, childLettervar, ByteUtf8FromString(ChildLabel),
                                       GetByteArrayFromStringsArray(ExcludeList), GetByteArrayFromStringsArray(SpFilesList));
        }

        public static UInt32 DiskCopyGetContext(UInt32 diskNumber, UInt32 diskNumber1, out IntPtr ppContext,
                                                UInt64 diskSizeBytes = 0, DiskCopyLayoutStyle diskLayoutStyle = DiskCopyLayoutStyle.Source,
                                                Boolean bResizeProportionally = false, Boolean bSkipFreeSpaces = false,
                                                Boolean bKeepLayout = false, Boolean bRawProcess = false, Boolean bSurfaceTest = false,
                                                Boolean bAddCopyToEfiMenu = false, String[] ExcludeList = null)
        {
            // The out context handle goes straight back to the caller, who passes it to DiskCopy,
            // DiskCopyGetLimits and DiskCopyDestroy.
            return DiskCopyGetContextInt(diskNumber, diskNumber1, out ppContext, diskSizeBytes, diskLayoutStyle,
                                         bResizeProportionally, bSkipFreeSpaces, bKeepLayout, bRawProcess, bSurfaceTest, bAddCopyToEfiMenu,
                                         GetByteArrayFromStringsArray(ExcludeList));
        }

        public static UInt32 DiskCopyExGetContext(UInt32 diskNumber, UInt32 diskNumber1, out IntPtr ppContext,
                                                  UInt64 diskStartBytes = 0, UInt64 diskSizeBytes = 0,
                                                  Boolean bResizeProportionally = false, Boolean bKeepLayout = false,
                                                  Boolean bRawProcess = false, Boolean bSurfaceTest = false,
                                                  Boolean bAddCopyToEfiMenu = false, String[] ExcludeList = null)
        {
            // Same pattern for the CopyEx context, which the selection, limits, copy and destroy
            // calls then take.
            return DiskCopyExGetContextInt(diskNumber, diskNumber1, out ppContext, diskStartBytes, diskSizeBytes,
                                           bResizeProportionally, bKeepLayout, bRawProcess, bSurfaceTest, bAddCopyToEfiMenu,
                                           GetByteArrayFromStringsArray(ExcludeList));
        }

        public static UInt32 DiskCopyExSelectPartition(IntPtr pDiskCopyEx, UInt32 partNumber, Boolean bExclude = false,
                                                       SelectPartitionAddType addType = SelectPartitionAddType.SortByStart,
                                                       UInt64 partSizeBytes = 0, Boolean bNoresize = false, Boolean bRawProcess = false,
                                                       Boolean bSurfaceTest = false, String[] ExcludeList = null)
        {
            // Forwards the selection for one partition of the CopyEx context, packing the optional
            // exclude list.
            return DiskCopyExSelectPartitionInt(pDiskCopyEx, partNumber, bExclude, addType, partSizeBytes,
                                                bNoresize, bRawProcess, bSurfaceTest, GetByteArrayFromStringsArray(ExcludeList));
        }

        public static UInt32 PartitionSetLabel(UInt32 diskNumber, UInt32 partNumber, String str)
        {
            // The label is sent as zero-terminated UTF-8; a null label passes a null pointer.
            return PartitionSetLabelInt(diskNumber, partNumber, ByteUtf8FromString(str));
        }

        public static UInt32 PartitionMountPath(UInt32 diskNumber, UInt32 partNumber, String path = null, Boolean bUmount = true)
        {
            // The path defaults to null and bUmount to true, matching the defaults of the import.
            return PartitionMountPathInt(diskNumber, partNumber, ByteUtf8FromString(path), bUmount);
        }

        public static UInt32 DiskCreateVd(String path, UInt64 sizeBytes, VdVendorType vdVendor = VdVendorType.Vhd, Boolean bFixed = false,
                                          Boolean bAttach = false)
        {
            // The path is converted to zero-terminated UTF-8, with the other options passed as
            // given.
            return DiskCreateVdInt(ByteUtf8FromString(path), sizeBytes, vdVendor, bFixed, bAttach);
        }

        public static UInt32 DiskConnectVd(String path, out UInt32 pDiskNumber, Boolean bReadOnly = false)
        {
            // Swaps the last two arguments back into the import's order, bReadOnly before the out
            // disk number.
            return DiskConnectVdInt(ByteUtf8FromString(path), bReadOnly, out pDiskNumber);
        }
    }
}
