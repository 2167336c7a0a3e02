namespace Torritix.ServiceOS
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>
    /// Client proxy of the agent's Instant Restore service, written as svcutil writes one: each call is
    /// forwarded to the channel of <see cref="IInstantRestoreWcfService"/>; callbacks reach the given instance context.
    /// </summary>
    public class InstantRestoreWcfServiceClient : DuplexClientBase<IInstantRestoreWcfService>, IInstantRestoreWcfService
    {
        public InstantRestoreWcfServiceClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance, binding, remoteAddress)
        {
        }

        public bool RegisterInstantRestoreClient(string name, string version)
        {
            return base.Channel.RegisterInstantRestoreClient(name, version);
        }

        public System.Threading.Tasks.Task<bool> RegisterInstantRestoreClientAsync(string name, string version)
        {
            return base.Channel.RegisterInstantRestoreClientAsync(name, version);
        }

        public bool UnregisterInstantRestoreClient()
        {
            return base.Channel.UnregisterInstantRestoreClient();
        }

        public System.Threading.Tasks.Task<bool> UnregisterInstantRestoreClientAsync()
        {
            return base.Channel.UnregisterInstantRestoreClientAsync();
        }

        public bool EnableInstantRestore(bool enable)
        {
            return base.Channel.EnableInstantRestore(enable);
        }

        public System.Threading.Tasks.Task<bool> EnableInstantRestoreAsync(bool enable)
        {
            return base.Channel.EnableInstantRestoreAsync(enable);
        }

        public bool ResetInstantRestore()
        {
            return base.Channel.ResetInstantRestore();
        }

        public System.Threading.Tasks.Task<bool> ResetInstantRestoreAsync()
        {
            return base.Channel.ResetInstantRestoreAsync();
        }

        public bool IsInstantRestoreInstalled()
        {
            return base.Channel.IsInstantRestoreInstalled();
        }

        public System.Threading.Tasks.Task<bool> IsInstantRestoreInstalledAsync()
        {
            return base.Channel.IsInstantRestoreInstalledAsync();
        }

        public bool IsInstantRestoreEnabled()
        {
            return base.Channel.IsInstantRestoreEnabled();
        }

        public System.Threading.Tasks.Task<bool> IsInstantRestoreEnabledAsync()
        {
            return base.Channel.IsInstantRestoreEnabledAsync();
        }

        public SnapshotCreationStatusResultData SnapshotCreationFeatureStatus()
        {
            return base.Channel.SnapshotCreationFeatureStatus();
        }

        public System.Threading.Tasks.Task<SnapshotCreationStatusResultData> SnapshotCreationFeatureStatusAsync()
        {
            return base.Channel.SnapshotCreationFeatureStatusAsync();
        }

        public string SetSnapshotsSpaceQuota(int volumeTotalSpaceMB)
        {
            return base.Channel.SetSnapshotsSpaceQuota(volumeTotalSpaceMB);
        }

        public System.Threading.Tasks.Task<string> SetSnapshotsSpaceQuotaAsync(int volumeTotalSpaceMB)
        {
            return base.Channel.SetSnapshotsSpaceQuotaAsync(volumeTotalSpaceMB);
        }

        public int GetSnapshotsSpaceQuota()
        {
            return base.Channel.GetSnapshotsSpaceQuota();
        }

        public System.Threading.Tasks.Task<int> GetSnapshotsSpaceQuotaAsync()
        {
            return base.Channel.GetSnapshotsSpaceQuotaAsync();
        }

        public int GetMinimumSnapshotsSpaceQuota()
        {
            return base.Channel.GetMinimumSnapshotsSpaceQuota();
        }

        public System.Threading.Tasks.Task<int> GetMinimumSnapshotsSpaceQuotaAsync()
        {
            return base.Channel.GetMinimumSnapshotsSpaceQuotaAsync();
        }

        public int GetRecommendedSnapshotsSpaceQuota()
        {
            return base.Channel.GetRecommendedSnapshotsSpaceQuota();
        }

        public System.Threading.Tasks.Task<int> GetRecommendedSnapshotsSpaceQuotaAsync()
        {
            return base.Channel.GetRecommendedSnapshotsSpaceQuotaAsync();
        }

        public int GetMaximumSnapshotsSpaceQuota()
        {
            return base.Channel.GetMaximumSnapshotsSpaceQuota();
        }

        public System.Threading.Tasks.Task<int> GetMaximumSnapshotsSpaceQuotaAsync()
        {
            return base.Channel.GetMaximumSnapshotsSpaceQuotaAsync();
        }

        public int GetSnapshotsUsedSpace()
        {
            return base.Channel.GetSnapshotsUsedSpace();
        }

        public System.Threading.Tasks.Task<int> GetSnapshotsUsedSpaceAsync()
        {
            return base.Channel.GetSnapshotsUsedSpaceAsync();
        }

        public int GetSnapshotsCount()
        {
            return base.Channel.GetSnapshotsCount();
        }

        public System.Threading.Tasks.Task<int> GetSnapshotsCountAsync()
        {
            return base.Channel.GetSnapshotsCountAsync();
        }

        public SnapshotData[] ListSnapshots()
        {
            return base.Channel.ListSnapshots();
        }

        public System.Threading.Tasks.Task<SnapshotData[]> ListSnapshotsAsync()
        {
            return base.Channel.ListSnapshotsAsync();
        }

        public string CreateSnapshot(string description, bool force, bool ifNeededOnly, bool runInBackground)
        {
            return base.Channel.CreateSnapshot(description, force, ifNeededOnly, runInBackground);
        }

        public System.Threading.Tasks.Task<string> CreateSnapshotAsync(string description, bool force, bool ifNeededOnly, bool runInBackground)
        {
            return base.Channel.CreateSnapshotAsync(description, force, ifNeededOnly, runInBackground);
        }

        public bool RecordNewEvents()
        {
            return base.Channel.RecordNewEvents();
        }

        public System.Threading.Tasks.Task<bool> RecordNewEventsAsync()
        {
            return base.Channel.RecordNewEventsAsync();
        }

        public SnapshotEventData[] ListRecordedNewEvents()
        {
            return base.Channel.ListRecordedNewEvents();
        }

        public System.Threading.Tasks.Task<SnapshotEventData[]> ListRecordedNewEventsAsync()
        {
            return base.Channel.ListRecordedNewEventsAsync();
        }

        public bool ApplySnapshot(int snapshotId, bool suspendBitLocker)
        {
            return base.Channel.ApplySnapshot(snapshotId, suspendBitLocker);
        }

        public System.Threading.Tasks.Task<bool> ApplySnapshotAsync(int snapshotId, bool suspendBitLocker)
        {
            return base.Channel.ApplySnapshotAsync(snapshotId, suspendBitLocker);
        }

        public string GetApplySnapshotResult()
        {
            return base.Channel.GetApplySnapshotResult();
        }

        public System.Threading.Tasks.Task<string> GetApplySnapshotResultAsync()
        {
            return base.Channel.GetApplySnapshotResultAsync();
        }

        public ApplySnapshotResultData GetApplySnapshotCompleteResult()
        {
            return base.Channel.GetApplySnapshotCompleteResult();
        }

        public System.Threading.Tasks.Task<ApplySnapshotResultData> GetApplySnapshotCompleteResultAsync()
        {
            return base.Channel.GetApplySnapshotCompleteResultAsync();
        }

        public string DeleteLatestSnapshot()
        {
            return base.Channel.DeleteLatestSnapshot();
        }

        public System.Threading.Tasks.Task<string> DeleteLatestSnapshotAsync()
        {
            return base.Channel.DeleteLatestSnapshotAsync();
        }

        public string GetSnapshotsCreationMode()
        {
            return base.Channel.GetSnapshotsCreationMode();
        }

        public System.Threading.Tasks.Task<string> GetSnapshotsCreationModeAsync()
        {
            return base.Channel.GetSnapshotsCreationModeAsync();
        }

        public bool StopSnapshotCreation()
        {
            return base.Channel.StopSnapshotCreation();
        }

        public System.Threading.Tasks.Task<bool> StopSnapshotCreationAsync()
        {
            return base.Channel.StopSnapshotCreationAsync();
        }

        public string GetLastSnapshotCreationResult()
        {
            return base.Channel.GetLastSnapshotCreationResult();
        }

        public System.Threading.Tasks.Task<string> GetLastSnapshotCreationResultAsync()
        {
            return base.Channel.GetLastSnapshotCreationResultAsync();
        }

        public bool IsSnapshotCreationRunning()
        {
            return base.Channel.IsSnapshotCreationRunning();
        }

        public System.Threading.Tasks.Task<bool> IsSnapshotCreationRunningAsync()
        {
            return base.Channel.IsSnapshotCreationRunningAsync();
        }

        public bool SetProtectionLevel(InstantRestoreProtectLevel protectLevel)
        {
            return base.Channel.SetProtectionLevel(protectLevel);
        }

        public System.Threading.Tasks.Task<bool> SetProtectionLevelAsync(InstantRestoreProtectLevel protectLevel)
        {
            return base.Channel.SetProtectionLevelAsync(protectLevel);
        }

        public InstantRestoreProtectLevel GetProtectionLevel()
        {
            return base.Channel.GetProtectionLevel();
        }

        public System.Threading.Tasks.Task<InstantRestoreProtectLevel> GetProtectionLevelAsync()
        {
            return base.Channel.GetProtectionLevelAsync();
        }

        public void GenerateOTPTelemetryEvent()
        {
            base.Channel.GenerateOTPTelemetryEvent();
        }

        public System.Threading.Tasks.Task GenerateOTPTelemetryEventAsync()
        {
            return base.Channel.GenerateOTPTelemetryEventAsync();
        }
    }
}
