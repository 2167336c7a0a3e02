using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Torritix.ServiceOS
{
    public interface ISDKLogger
    {
        void Debug(string text2Log);
        void Info(string text2Log);
        void Warn(string text2Log);
        void Error(string text2Log);
        void Fatal(string text2Log);

        void Debug(bool condition, string text2Log);
        void Info(bool condition, string text2Log);
        void Warn(bool condition, string text2Log);
        void Error(bool condition, string text2Log);
        void Fatal(bool condition, string text2Log);
    }

    public interface IServiceOSSvc
    {
        void Setup(ISDKLogger logger);
        string GetSDKVersion();

        void GetServiceVersion(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<string> GetServiceVersionAsync();
        string GetServiceVersion();

        void IsInstantRestoreEnabled(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<bool> IsInstantRestoreEnabledAsync();
        bool IsInstantRestoreEnabled();
        
        void EnableInstantRestore(bool enable, object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<bool> EnableInstantRestoreAsync(bool enable);
        bool EnableInstantRestore(bool enable);

        void SnapshotCreationFeatureStatus(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<SnapshotCreationStatusResult> SnapshotCreationFeatureStatusAsync();
        SnapshotCreationStatusResult SnapshotCreationFeatureStatus();

        void ResetInstantRestore(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<bool> ResetInstantRestoreAsync();
        bool ResetInstantRestore();

        void SetSnapshotsSpaceQuota(int quota, object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<string> SetSnapshotsSpaceQuotaAsync(int quota);
        string SetSnapshotsSpaceQuota(int quota);

        void GetSnapshotsSpaceQuota(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<int> GetSnapshotsSpaceQuotaAsync();
        int GetSnapshotsSpaceQuota();

        void GetMinimumSnapshotsSpaceQuota(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<int> GetMinimumSnapshotsSpaceQuotaAsync();
        int GetMinimumSnapshotsSpaceQuota();

        void GetRecommendedSnapshotsSpaceQuota(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<int> GetRecommendedSnapshotsSpaceQuotaAsync();
        int GetRecommendedSnapshotsSpaceQuota();

        void GetMaximumSnapshotsSpaceQuota(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<int> GetMaximumSnapshotsSpaceQuotaAsync();
        int GetMaximumSnapshotsSpaceQuota();

        void GetSnapshotsUsedSpace(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<int> GetSnapshotsUsedSpaceAsync();
        int GetSnapshotsUsedSpace();

        void GetSnapshotsCount(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<int> GetSnapshotsCountAsync();
        int GetSnapshotsCount();

        void ListSnapshots(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<List<Snapshot>> ListSnapshotsAsync();
        List<Snapshot> ListSnapshots();

        void DeleteLatestSnapshot(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<String> DeleteLatestSnapshotAsync();
		String DeleteLatestSnapshot();

        void CreateSnapshot(string description, bool force, bool ifNeededOnly, object context, ServiceOSProgressCallback progressCallback, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<string> CreateSnapshotAsync(string description, bool force, bool ifNeededOnly, ServiceOSProgressCallback progressCallback);
        string CreateSnapshot(string description, bool force, bool ifNeededOnly, ServiceOSProgressCallback progressCallback);

        void CreateSnapshotInBackground(string description, bool ifNeededOnly, object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<string> CreateSnapshotInBackgroundAsync(string description, bool ifNeededOnly);
        string CreateSnapshotInBackground(string description, bool ifNeededOnly);

        void RecordNewEvents(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<bool> RecordNewEventsAsync();
        bool RecordNewEvents();

        void ApplySnapshot(int snapshotId, object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback, bool suspendBitLocker = false);
        Task<bool> ApplySnapshotAsync(int snapshotId, bool suspendBitLocker = false);
        bool ApplySnapshot(int snapshotId, bool suspendBitLocker = false);

        void SetNextBootToServiceOS(bool bSet, object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<bool> SetNextBootToServiceOSAsync(bool bSet);
        bool SetNextBootToServiceOS(bool bSet);

        void GetApplySnapshotResult(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<ApplySnapshotResult> GetApplySnapshotResultAsync();
        ApplySnapshotResult GetApplySnapshotResult();

        void GetSnapshotsCreationMode(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<string> GetSnapshotsCreationModeAsync();
        string GetSnapshotsCreationMode();

		void ApplyOSReset(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback, bool secureReset = false, bool suspendBitLocker = false);
        Task<bool> ApplyOSResetAsync(bool secureReset = false, bool suspendBitLocker = false);
        bool ApplyOSReset(bool secureReset = false, bool suspendBitLocker = false);

		void IsSecureResetSupported(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<bool> IsSecureResetSupportedAsync();
        bool IsSecureResetSupported();

		void StopSnapshotCreation(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<bool> StopSnapshotCreationAsync();
        bool StopSnapshotCreation();

		void StartServiceOSEngine(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<bool> StartServiceOSEngineAsync();
        bool StartServiceOSEngine();

		void ListRecordedNewEvents(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<List<SnapshotEvent>> ListRecordedNewEventsAsync();
        List<SnapshotEvent> ListRecordedNewEvents();

		void IsSnapshotCreationRunning(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<bool> IsSnapshotCreationRunningAsync();
        bool IsSnapshotCreationRunning();

		void GetLastSnapshotCreationResult(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<SnapshotCreationResult> GetLastSnapshotCreationResultAsync();
        SnapshotCreationResult GetLastSnapshotCreationResult();
        
        void SetConfig(string configName, string configValue, object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        bool SetConfig(string configName, string configValue);
        Task<bool> SetConfigAsync(string configName, string configValue);

        bool ApplyDiskCloning(bool suspendBitLocker = false);
        System.Threading.Tasks.Task<bool> ApplyDiskCloningAsync(bool suspendBitLocker = false);
        void ApplyDiskCloning(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback, bool suspendBitLocker = false);
     
        void GenerateOTPTelemetryEvent();
     
    }

    public enum SnapshotCreationStatus
    {
        DISABLE=0,
        RUNNING=1,
        PAUSED=2
    };

    public enum SnapshotCreationResult
    {
        SUCCESS=0,
        STILL_RUNNING = 1,
        FAILED = 2,
        NO_CREATION_DONE = 3
    };

    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="InstantRestoreProtectLevel", Namespace="Torritix/ServiceOS/V1")]
    public enum InstantRestoreProtectLevel : int
    {
        [EnumMemberAttribute()]
        UNKNOWN = -1,
        [EnumMemberAttribute()]
        BASIC = 0,
        [EnumMemberAttribute()]
        EVERYTHING = 1,
    }

    public enum OSRecoveryPreSetupStatus
    {
        PRESETUP_UNSUPPORTED = 0,
        PRESETUP_DONE = 1,
        PRESETUP_FAILED = 2,
        REBOOT_NEDEED = 3,
        PRESETUP_NEEDED = 4,
        PRESETUP_INTERRUPTED = 5
    }

    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="OSRecoveryPreSetupStatusData", Namespace="Torritix/ServiceOS/V1")]
    public enum OSRecoveryPreSetupStatusData : int
    {
        [EnumMemberAttribute()]
        PRESETUP_UNSUPPORTED = 0,
        [EnumMemberAttribute()]
        PRESETUP_DONE = 1,
        [EnumMemberAttribute()]
        PRESETUP_FAILED = 2,
        [EnumMemberAttribute()]
        REBOOT_NEDEED = 3,
        [EnumMemberAttribute()]
        PRESETUP_NEEDED = 4,
        [EnumMemberAttribute()]
        PRESETUP_INTERRUPTED = 5,
    }

    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="SnapshotCreationStatusData", Namespace="Torritix/ServiceOS/V1")]
    public enum SnapshotCreationStatusData : int
    {
        [EnumMemberAttribute()]
        DISABLE = 0,
        [EnumMemberAttribute()]
        RUNNING = 1,
        [EnumMemberAttribute()]
        PAUSED = 2,
    }

    public delegate void ServiceOSResultCallback(object context, object response);
    public delegate void ServiceOSProgressCallback(string operation, int progress);
    public delegate void ServiceOSExceptionCallback(object context, object exception);
    public delegate void ServiceOSBackgroundOperationResultCallback(string operation, object result);
}
