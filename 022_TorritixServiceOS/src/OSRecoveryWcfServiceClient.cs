namespace Torritix.ServiceOS
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>
    /// Client proxy of the agent's OS recovery service, written as svcutil writes one: each call is
    /// forwarded to the channel of <see cref="IOSRecoveryWcfService"/>; callbacks reach the given instance context.
    /// </summary>
    public class OSRecoveryWcfServiceClient : DuplexClientBase<IOSRecoveryWcfService>, IOSRecoveryWcfService
    {
        public OSRecoveryWcfServiceClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance, binding, remoteAddress)
        {
        }

        public bool RegisterOSRecoveryClient(string name, string version)
        {
            return base.Channel.RegisterOSRecoveryClient(name, version);
        }

        public System.Threading.Tasks.Task<bool> RegisterOSRecoveryClientAsync(string name, string version)
        {
            return base.Channel.RegisterOSRecoveryClientAsync(name, version);
        }

        public bool UnregisterOSRecoveryClient()
        {
            return base.Channel.UnregisterOSRecoveryClient();
        }

        public System.Threading.Tasks.Task<bool> UnregisterOSRecoveryClientAsync()
        {
            return base.Channel.UnregisterOSRecoveryClientAsync();
        }

        public string GetHostVersion()
        {
            return base.Channel.GetHostVersion();
        }

        public System.Threading.Tasks.Task<string> GetHostVersionAsync()
        {
            return base.Channel.GetHostVersionAsync();
        }

        public bool ApplyOSReset(bool secureReset, bool suspendBitLocker)
        {
            return base.Channel.ApplyOSReset(secureReset, suspendBitLocker);
        }

        public System.Threading.Tasks.Task<bool> ApplyOSResetAsync(bool secureReset, bool suspendBitLocker)
        {
            return base.Channel.ApplyOSResetAsync(secureReset, suspendBitLocker);
        }

        public bool SetNextBootToServiceOS(bool bSet)
        {
            return base.Channel.SetNextBootToServiceOS(bSet);
        }

        public System.Threading.Tasks.Task<bool> SetNextBootToServiceOSAsync(bool bSet)
        {
            return base.Channel.SetNextBootToServiceOSAsync(bSet);
        }

        public bool IsSecureResetSupported()
        {
            return base.Channel.IsSecureResetSupported();
        }

        public System.Threading.Tasks.Task<bool> IsSecureResetSupportedAsync()
        {
            return base.Channel.IsSecureResetSupportedAsync();
        }
    }
}
