namespace Torritix.ServiceOS
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>
    /// Client proxy of the agent's disk cloning service, written as svcutil writes one: each call is
    /// forwarded to the channel of <see cref="IDiskCloningWcfService"/>; callbacks reach the given instance context.
    /// </summary>
    public class DiskCloningWcfServiceClient : DuplexClientBase<IDiskCloningWcfService>, IDiskCloningWcfService
    {
        public DiskCloningWcfServiceClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance, binding, remoteAddress)
        {
        }

        public bool RegisterDiskCloningClient(string name, string version)
        {
            return base.Channel.RegisterDiskCloningClient(name, version);
        }

        public System.Threading.Tasks.Task<bool> RegisterDiskCloningClientAsync(string name, string version)
        {
            return base.Channel.RegisterDiskCloningClientAsync(name, version);
        }

        public bool UnregisterDiskCloningClient()
        {
            return base.Channel.UnregisterDiskCloningClient();
        }

        public System.Threading.Tasks.Task<bool> UnregisterDiskCloningClientAsync()
        {
            return base.Channel.UnregisterDiskCloningClientAsync();
        }

        public bool ApplyDiskCloning(bool suspendBitLocker)
        {
            return base.Channel.ApplyDiskCloning(suspendBitLocker);
        }

        public System.Threading.Tasks.Task<bool> ApplyDiskCloningAsync(bool suspendBitLocker)
        {
            return base.Channel.ApplyDiskCloningAsync(suspendBitLocker);
        }
    }
}
