/*
 * Declares the engine client contract and four small enums used in its signatures. Nearly every
 * operation returns a uint code and hands data back through out parameters; GetErrorDescription
 * takes a uint and returns a string. Disks are addressed by a uint diskNumber and partitions by a
 * (diskNumber, partNumber) pair, and copy methods take a second pair suffixed 1. Disk copies go
 * through an opaque pointer: a GetContext method fills it, and the limits, copy, selection and
 * destroy methods take that same pointer type back.
 */
using System;
using System.Runtime.InteropServices;
using nint = System.IntPtr;

namespace Jallero.DiskMgmt
{
    /// <summary>
    /// Members take the implicit values 0, 1 and 2 in declaration order; inserting or reordering
    /// members changes the number stored in any value of this type.
    /// </summary>
    public enum LayoutSettingsLogsWriteMode
    {
        Operation,
        Always,
        Off
    };

    /// <summary>
    /// Implicit values run from Brief = 0 to Debug3 = 4; ChangeLayoutSettings defaults to Brief.
    /// </summary>
    public enum LayoutSettingsLogsTraceLevel
    {
        Brief,
        Trace,
        Debug,
        Debug2,
        Debug3
    }

    /// <summary>
    /// Off = 0, Fast = 1, Safe = 2; ChangeLayoutSettings defaults to Fast, not to the zero value
    /// Off.
    /// </summary>
    public enum LayoutSettingsDataLossProtectionPolicy
    {
        Off,
        Fast,
        Safe
    }

    /// <summary>
    /// A three-valued result, numbered 0 to 2, that QueuedOperationsRequireRestart returns through
    /// its out parameter; a bool could not carry the third member.
    /// </summary>
    public enum IsRebootRequiredType
    {
        RebootNotRequired,
        RebootRequired,
        RebootRequiredButNotPossible
    }

    public interface IHdmengineApi
    {
        void SetCallbacks(ICallbackReport callbacks);

        WipeReportExtracted TestWipeReport();

        FixFsReport TestFixReport();

        DiskInfoExtracted TestDiskInfo();

        PartitionInfoExtracted TestPartitionInfo();

        RestartOperationInfoExtracted TestRestartOperationInfo();

        void CheckProgressCallbacs();

        void LogMessage(string str);

        uint Init(HdmclientInitFlags initFlags, out string version);

        uint Close(bool bReboot, bool bRebootForce);

        bool IsInited();

        /// <summary>
        /// Only type2 is required. Default values are compiled into each call site, so a changed
        /// default reaches callers only when they are rebuilt, and a call made through a variable
        /// typed as the implementing class uses that class's defaults, not these.
        /// </summary>
        uint ChangeLayoutSettings(bool type2, string bluescreenLogDir = null, string copyright = null, string vendor = null, string product = null,
            LayoutSettingsLogsWriteMode logsWriteMode = LayoutSettingsLogsWriteMode.Operation,
            LayoutSettingsLogsTraceLevel traceLevel = LayoutSettingsLogsTraceLevel.Brief,
            LayoutSettingsDataLossProtectionPolicy dataLossProtectionPolicy = LayoutSettingsDataLossProtectionPolicy.Fast,
            bool enableBdeResize = true, bool showStorageSpacePoolDisks = false);

        uint InstallBluescreen();

        uint IsBluescreenInstalled(out bool installed);

        uint ClearBluescreenResult();

        uint GetBluescreenError(out uint pErr);

        string GetErrorDescription(uint err);

        uint GetDisksInfo(out DiskInfoExtracted[] disks);

        uint Reload();

        uint Apply(bool bRebootForce);

        uint Discard();

        uint DiscardAll();

        void BreakOperation(bool askConfirmation, bool waitOperation);

        uint QueuedOperationsRequireRestart(out IsRebootRequiredType rebootEstimate);

        uint SetConfigDirectory(string configDir = null);

        string GetPartitionFsName(PartitionFsType fsType);

        string SizeBytesToString(ulong SizeBytes, bool bBytes = false);

        /// <summary>
        /// The first pair (diskNumber, partNumber) and the second pair (diskNumber1, partNumber1)
        /// name two partitions; start and size default to 0, and ExcludeList may stay null.
        /// </summary>
        uint PartitionCopy(uint diskNumber, uint partNumber, uint diskNumber1, uint partNumber1, ulong partStartBytes = 0, ulong partSizeBytes = 0,
            bool bRawProcess = false, bool bSurfaceTest = false, string[] ExcludeList = null);

        /// <summary>
        /// new Guid() is allowed as a default because an optional value-type parameter may only
        /// default to a constant or new T(); no other Guid value could be written here.
        /// </summary>
        uint PartitionWipe(uint diskNumber, uint partNumber, bool bWipeFree = false, byte wipeMask = 0, byte passCount = 1, byte verifyPercent = 0,
            Guid reportID = new Guid(), string customAlgorithmName = null);

        /// <summary>
        /// Same shape as PartitionWipe, but it takes a WipeExMethod instead of a mask and pass
        /// count; the default USDoD is that enum's zero value.
        /// </summary>
        uint PartitionWipeEx(uint diskNumber, uint partNumber, bool bWipeFree = false, WipeExMethod wipeMethod = WipeExMethod.USDoD,
            byte verifyPercent = 0, Guid reportId = new Guid(), string customAlgorithmName = null);

        uint PartitionWipeTrimSsd(uint diskNumber, uint partNumber, bool bWipeFree = false, byte verifyPercent = 0, Guid reportId = new Guid(),
            string customAlgorithmName = null);

        uint PartitionMoveResize(uint diskNumber, uint partNumber, ulong partStartBytes = 0, ulong partSizeBytes = 0,
            ulong partShrinkSizeToForceRestartBytes = 0, bool bSurfaceTest = false);

        uint PartitionCreate(uint diskNumber, uint partNumber, ulong partStartBytes = 0, ulong partSizeBytes = 0);

        uint PartitionDelete(uint diskNumber, uint partNumber);

        uint PartitionFormat(uint diskNumber, uint partNumber, PartitionFsType fsType, string label = null, uint clusterSizeSectors = 0, bool bBuildInFormat = true, bool bSurfaceTest = false);

        uint PartitionConvertFs(uint diskNumber, uint partNumber, PartitionFsType fsType, uint clusterSizeSectors = 0, string[] ExcludeList = null);

        uint PartitionMergeFs(uint diskNumber, uint partNumber, string DirectoryName = null, string[] ExcludeList = null);

        /// <summary>
        /// childLetter defaults to (char)0, the NUL character, because a char optional parameter
        /// needs a constant; SpFilesList and ExcludeList may stay null.
        /// </summary>
        uint PartitionSplitFs(uint diskNumber, uint partNumber, ulong parentSizeBytes, char childLetter = (char)0, string ChildLabel = null, string[] ExcludeList = null, string[] SpFilesList = null);

        uint PartitionFixFs(uint diskNumber, uint partNumber, bool bFixErrors = false, bool bCheckForBads = false);

        /// <summary>
        /// Both flags default to SetFlagType.Unchanged (-1), so a call that passes only setHidden
        /// leaves setActive as Unchanged.
        /// </summary>
        uint PartitionSetFlags(uint diskNumber, uint partNumber, SetFlagType setActive = SetFlagType.Unchanged, SetFlagType setHidden = SetFlagType.Unchanged);

        /// <summary>
        /// Fills ppContext with an opaque pointer; DiskCopyGetLimits, DiskCopy and DiskCopyDestroy
        /// each take a pointer of this same type, which is what ties those calls to one context.
        /// </summary>
        uint DiskCopyGetContext(uint diskNumber, uint diskNumber1, out IntPtr ppContext, ulong diskSizeBytes = 0, DiskCopyLayoutStyle diskLayoutStyle = DiskCopyLayoutStyle.Source,
            bool bResizeProportionally = false, bool bSkipFreeSpaces = false, bool bKeepLayout = false, bool bRawProcess = false, bool bSurfaceTest = false, bool bAddCopyToEfiMenu = false,
            string[] ExcludeList = null);

        uint DiskCopy(nint pContext, ulong diskSizeBytes = 0);

        /// <summary>
        /// The Ex variant has its own chain: this context is the pointer type taken by
        /// DiskCopyExSelectAllPartitions, DiskCopyExSelectPartition, DiskCopyExGetLimits,
        /// DiskCopyEx and DiskCopyExDestroy.
        /// </summary>
        uint DiskCopyExGetContext(uint diskNumber, uint diskNumber1, out nint ppContext, ulong diskStartBytes = 0, ulong diskSizeBytes = 0, bool bResizeProportionally = false,
            bool bKeepLayout = false, bool bRawProcess = false, bool bSurfaceTest = false, bool bAddCopyToEfiMenu = false, string[] ExcludeList = null);

        uint DiskCopyEx(nint pContext, ulong diskSizeBytes = 0);

        uint DiskWipe(uint diskNumber, byte wipeMask = 0, byte passCount = 1, byte verifyPercent = 0, Guid reportId = new Guid(), string customAlgorithmName = null, bool bSetStamp = false);

        uint DiskWipeEx(uint diskNumber, WipeExMethod wipeMethod = WipeExMethod.USDoD, byte verifyPercent = 0, Guid reportId = new Guid(),
            string customAlgorithmName = null, bool bSetStamp = false);

        uint DiskWipeTrimSsd(uint diskNumber, byte verifyPercent = 0, Guid reportId = new Guid(), string customAlgorithmName = null, bool bSetStamp = false);

        uint DiskWipeSanitizeSsd(uint diskNumber, byte verifyPercent = 0, bool bCryptoErase = false, Guid reportId = new Guid(), string customAlgorithmName = null, bool bSetStamp = false);

        uint DiskConvertMbrToGpt(uint diskNumber);

        /// <summary>
        /// primariesNumber is a byte here, while IDisk.ConvertGptToMbr takes an int.
        /// </summary>
        uint DiskConvertGptToMbr(uint diskNumber, byte primariesNumber);

        uint DiskCleanLayout(uint diskNumber);

        void DiskCopyDestroy(nint pDiskCopy);

        /// <summary>
        /// Both limits come back through out ulong parameters, separate from the uint code that is
        /// returned.
        /// </summary>
        uint DiskCopyGetLimits(nint pDiskCopy, out ulong pDiskMinSizeBytes, out ulong pDiskMaxSizeBytes);

        void DiskCopyExDestroy(nint pDiskCopyEx);

        uint DiskCopyExSelectAllPartitions(nint pDiskCopyEx);

        /// <summary>
        /// addType defaults to SortByStart (0) and bExclude to false; the remaining switches have
        /// the same names and defaults as those of PartitionCopy.
        /// </summary>
        uint DiskCopyExSelectPartition(nint pDiskCopyEx, uint partNumber, bool bExclude = false,
                SelectPartitionAddType addType = SelectPartitionAddType.SortByStart, ulong partSizeBytes = 0, bool bNoresize = false,
                bool bRawProcess = false, bool bSurfaceTest = false, string[] ExcludeList = null);

        uint DiskCopyExGetLimits(nint pDiskCopyEx, out ulong pDiskMinSizeBytes, out ulong pDiskMaxSizeBytes);

        char GetNextAvailableDriveLetter();

        /// <summary>
        /// Shares the out DiskInfoExtracted[] shape of GetDisksInfo and
        /// PartitionGetDependOnPartitions, so one piece of reading code can serve all three.
        /// </summary>
        uint GetWindowsPartitions(out DiskInfoExtracted[] disks);

        uint PartitionGetDependOnPartitions(uint diskNumber, uint partNumber, out DiskInfoExtracted[] disks);

        uint PartitionSetLabel(uint diskNumber, uint partNumber, string str);

        uint PartitionSetMbrType(uint diskNumber, uint partNumber, byte mbrId);

        uint PartitionSetGptType(uint diskNumber, uint partNumber, Guid gptType);

        uint PartitionMountLetter(uint diskNumber, uint partNumber, char Letter = (char)0, bool bForce = false);

        uint PartitionMountPath(uint diskNumber, uint partNumber, string path = null, bool bUmount = true);

        uint DiskCreateVd(string path, ulong sizeBytes, VdVendorType vdVendor = VdVendorType.Vhd, bool bFixed = false, bool bAttach = false);

        /// <summary>
        /// The out diskNumber is a uint of the same kind that DiskDisconnectVd and the other disk
        /// methods take.
        /// </summary>
        uint DiskConnectVd(string path, out uint diskNumber, bool bReadOnly = false);

        uint DiskDisconnectVd(uint diskNumber);

        bool IsNeedReboot();

        uint UpdatePendingReboot();

        Guid GetId();

        CachedProgress GetCachedProgress();

        /// <summary>
        /// ResumeRestartOperation and DiscardRestartOperation take no identifier, so no parameter
        /// selects which operation they act on.
        /// </summary>
        uint GetRestartOperationInfo(out RestartOperationInfoExtracted restartOperationInfo);

        uint ResumeRestartOperation();

        uint DiscardRestartOperation();

        uint DiskSetReadonlyAttribute(uint diskNumber, ChangeReadonlyType type);

        uint PartSetReadonlyAttribute(uint diskNumber, uint partNumber, ChangeReadonlyType type);
    }
}
