using System;
using System.ServiceModel;

namespace Torritix.ServiceOS
{
    /// <summary>
    /// Client side command to communicate with ServiceOS
    /// </summary>
    internal class ServiceOSWcfClient
    {
        private const string SERVICE_URL = "net.pipe://localhost/Torritix/ServiceOS/";

        // ServiceCallback object.
        private readonly ServiceCallback serviceOSWcfCallback;

        // WCF service running context, used to create WCF client
        private InstanceContext client = null;

        /// <summary>
        /// The callback handlers are bound here, before Start wraps the callback in an
        /// InstanceContext, so Start must run before any proxy property is used; until then all
        /// three are null.
        /// </summary>
        internal ServiceOSWcfClient(ServiceCallback.ServiceOSNotifyResultHandler notifyResultHandler, ServiceCallback.ServiceOSNotifyProgressHandler notifyProgressHandler, ISDKLogger logger)
        {
            serviceOSWcfCallback = new ServiceCallback();
            serviceOSWcfCallback.RegisterCallbackHandler(notifyResultHandler, notifyProgressHandler);
            Logger = logger;
        }

        /// <summary>
        /// Gets or sets the recovery functions object.
        /// </summary>
        public IOSRecoveryWcfService OSRecoverySvc { get; set; }

        /// <summary>
        /// Gets or sets the instant restore functions object.
        /// </summary>
        public IInstantRestoreWcfService InstantRestoreSvc { get; set; }

        /// <summary>
        /// Gets or sets the Disk Cloning functions object.
        /// </summary>
        public IDiskCloningWcfService DiskCloningSvc { get; set; }

        /// <summary>
        /// Logger to use.
        /// </summary>
        public ISDKLogger Logger { get; set; }

        /// <summary>
        /// Start the ServiceOSWcfClient
        /// </summary>
        internal void Start(string version)
        {
            System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            try
            {
                // All three proxies share this one context, so aborting it in Stop or on failure
                // closes the callback channel for every service at once.
                client = new InstanceContext(serviceOSWcfCallback);
                OSRecoverySvc = new OSRecoveryWcfServiceClient(client, ServiceUtils.GetBinding(), ServiceUtils.GetEndpointAddress(SERVICE_URL));
                InstantRestoreSvc = new InstantRestoreWcfServiceClient(client, ServiceUtils.GetBinding(), ServiceUtils.GetEndpointAddress(SERVICE_URL));
                DiskCloningSvc = new DiskCloningWcfServiceClient(client, ServiceUtils.GetBinding(), ServiceUtils.GetEndpointAddress(SERVICE_URL));
                // Each registration step catches its own failure and nulls that proxy, so the
                // catch below mainly sees failures while building the context or the proxies.
                RegisterClientToServices(currentProcess.ProcessName, version);
            }
            catch (Exception)
            {
                client.Abort();
                throw;
            }
        }

        /// <summary>
        /// Stop the ServiceOSWcfClient
        /// </summary>
        internal void Stop()
        {
            // Unregistering comes first because, once the shared context is aborted, the proxies
            // can no longer reach the service. The null-conditional calls skip proxies nulled by a
            // failed registration.
            UnregisterClientFromServices();
            client.Abort();
        }

        /// <summary>
        /// Each registration is independent: a failure in one leaves the others registered and
        /// usable.
        /// </summary>
        private void RegisterClientToServices(string name, string version)
        {
            RegisterRecoveryService(name, version);
            RegisterInstantRestoreService(name, version);
            RegisterDiskCloningService(name, version);
        }

        private void UnregisterClientFromServices()
        {
            OSRecoverySvc?.UnregisterOSRecoveryClient();
            InstantRestoreSvc?.UnregisterInstantRestoreClient();
            DiskCloningSvc?.UnregisterDiskCloningClient();
        }

        /// <summary>
        /// On failure the proxy is set to null, so callers can test the property to see whether the
        /// service is available.
        /// </summary>
        private void RegisterRecoveryService(string name, string version)
        {
            try
            {
                OSRecoverySvc.RegisterOSRecoveryClient(name, version);
            }
            catch (Exception)
            {
                // Recovery service is not registered to SA
                OSRecoverySvc = null;
                Logger.Warn("Couldn't register to the OS Recovery Service, some methods will not be availble.");
            }
        }

        private void RegisterInstantRestoreService(string name, string version)
        {
            try
            {
                InstantRestoreSvc.RegisterInstantRestoreClient(name, version);
            }
            catch (Exception)
            {
                // Instant restore service is not registered to SA
                InstantRestoreSvc = null;
                Logger.Warn("Couldn't register to the Instant Restore Service, some methods will not be availble.");
            }
        }

        private void RegisterDiskCloningService(string name, string version)
        {
            try
            {
                DiskCloningSvc?.RegisterDiskCloningClient(name, version);
            }
            catch (Exception)
            {
                // Disk cloning service is not registered to SA
                DiskCloningSvc = null;
                Logger.Warn("Couldn't register to the Disk Cloning Service, some methods will not be availble.");
            }
        }
    }
}
