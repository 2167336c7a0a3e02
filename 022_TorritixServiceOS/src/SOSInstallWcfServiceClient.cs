namespace Torritix.ServiceOS
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>
    /// Client proxy of the installer tool's service (SOSInstallerTool.exe), written as svcutil writes one: each call is
    /// forwarded to the channel of <see cref="ISOSInstallWcfService"/>; callbacks reach the given instance context.
    /// </summary>
    public class SOSInstallWcfServiceClient : DuplexClientBase<ISOSInstallWcfService>, ISOSInstallWcfService
    {
        public SOSInstallWcfServiceClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance, binding, remoteAddress)
        {
        }

        public string GetInstallerVersion()
        {
            return base.Channel.GetInstallerVersion();
        }

        public System.Threading.Tasks.Task<string> GetInstallerVersionAsync()
        {
            return base.Channel.GetInstallerVersionAsync();
        }

        public bool RegisterPartitionMgmtClient(string name, string version)
        {
            return base.Channel.RegisterPartitionMgmtClient(name, version);
        }

        public System.Threading.Tasks.Task<bool> RegisterPartitionMgmtClientAsync(string name, string version)
        {
            return base.Channel.RegisterPartitionMgmtClientAsync(name, version);
        }

        public void UnregisterPartitionMgmtClient()
        {
            base.Channel.UnregisterPartitionMgmtClient();
        }

        public System.Threading.Tasks.Task UnregisterPartitionMgmtClientAsync()
        {
            return base.Channel.UnregisterPartitionMgmtClientAsync();
        }

        public OSRecoveryPreSetupStatusData OSRecoveryPreSetup(bool userConsent)
        {
            return base.Channel.OSRecoveryPreSetup(userConsent);
        }

        public System.Threading.Tasks.Task<OSRecoveryPreSetupStatusData> OSRecoveryPreSetupAsync(bool userConsent)
        {
            return base.Channel.OSRecoveryPreSetupAsync(userConsent);
        }

        public bool CleanupRepairOperationStatus()
        {
            return base.Channel.CleanupRepairOperationStatus();
        }

        public System.Threading.Tasks.Task<bool> CleanupRepairOperationStatusAsync()
        {
            return base.Channel.CleanupRepairOperationStatusAsync();
        }
    }
}
