/*
 * Connects to the install service over a local named-pipe duplex channel and forwards the
 * service's result and progress callbacks to handlers supplied by the caller. The constructor
 * registers those handlers with a ServiceCallback. Start wraps that callback in an
 * InstanceContext, builds the service proxy, and registers this process by name and version. Stop
 * unregisters and then closes the context, so it needs a completed Start first. ServiceCallback
 * keeps its handlers in static events, so every connection in the process shares them, and each
 * incoming notification is passed to every registered handler.
 */
namespace Torritix.ServiceOS
{
    using System;
    using System.Diagnostics;
    using System.ServiceModel;

    /// <summary>
    /// Client for SOSInstall Wcf Service.
    /// </summary>
    internal class SOSInstalWcfClient
    {
        /// <summary>
        /// Created only in Start; Stop and the failure path both call into it.
        /// </summary>
        private InstanceContext client = null;
        private readonly ServiceCallback serviceOSWcfCallback = null;
        private const string SERVICE_URL = "net.pipe://localhost/Torritix/ServiceOS/Install";

        /// <summary>
        /// Generated proxy of Wcf Service
        /// </summary>
        public ISOSInstallWcfService PartitionMgmtSvc { get; set; }

        /// <summary>
        /// Constructs new proxy to SOSInstall Wcf Service
        /// </summary>
        public SOSInstalWcfClient(ServiceCallback.ServiceOSNotifyResultHandler notifyResultHandler, 
            ServiceCallback.ServiceOSNotifyProgressHandler notifyProgressHandler)
        {
            /* Register callback function handlers with the wcf service */
            serviceOSWcfCallback = new ServiceCallback();
            // Registration stores the handlers in static events, so they outlive this client
            // instance.
            serviceOSWcfCallback.RegisterCallbackHandler(notifyResultHandler, notifyProgressHandler);
        }

        /// <summary>
        /// Starts the Wcf Client synchronously
        /// </summary>
        public void Start(String version)
        {
            // The current process's name is sent as the client name when registering with the
            // service.
            Process process = Process.GetCurrentProcess();
            try
            {
                client = new InstanceContext(serviceOSWcfCallback);
                PartitionMgmtSvc = new SOSInstallWcfServiceClient(client, ServiceUtils.GetBinding(), ServiceUtils.GetEndpointAddress(SERVICE_URL));

                RegisterClientToServices(process.ProcessName, version);
            }
            catch (Exception)
            {
                // Aborts the context so a failed proxy creation or registration does not leave a
                // half-open channel, then rethrows the original exception to the caller.
                client.Abort();
                throw;
            }
        }

        /// <summary>
        /// Stops the Wcf Client synchronously
        /// </summary>
        public void Stop()
        {
            // Unregistering goes through the proxy, so it must run while the channel is still
            // open, before Close.
            UnregisterClientFromServices();
            client.Close();
        }

        private void RegisterClientToServices(string name, String version)
        {
            PartitionMgmtSvc.RegisterPartitionMgmtClient(name, version);
        }
        private void UnregisterClientFromServices()
        {
            PartitionMgmtSvc.UnregisterPartitionMgmtClient();
        }
    }

    //CALLBACK
    internal class ServiceCallback : IInstantRestoreWcfServiceCallback, IOSRecoveryWcfServiceCallback, 
        IDiskCloningWcfServiceCallback, ISOSInstallWcfServiceCallback
    {
        public delegate void ServiceOSNotifyResultHandler(object context, string result);
        public delegate void ServiceOSNotifyProgressHandler(string operation, int progress);

        /// <summary>
        /// Static: handlers registered through any ServiceCallback instance fire for callbacks
        /// arriving on any connection.
        /// </summary>
        private static event ServiceOSNotifyResultHandler _notifyResultHandler;
        private static event ServiceOSNotifyProgressHandler _notifyProgressHandler;

        public void RegisterCallbackHandler(ServiceOSNotifyResultHandler nr, ServiceOSNotifyProgressHandler np)
        {
            if (nr != null)
            {
                // Removing before adding keeps registration idempotent. A handler already present
                // is removed and re-added once, so repeated registrations from reconnects never
                // stack duplicate calls.
                _notifyResultHandler -= new ServiceOSNotifyResultHandler(nr);
                _notifyResultHandler += new ServiceOSNotifyResultHandler(nr);
            }
            if (np != null)
            {
                _notifyProgressHandler -= new ServiceOSNotifyProgressHandler(np);
                _notifyProgressHandler += new ServiceOSNotifyProgressHandler(np);
            }
        }

        /// <summary>
        /// Wcf Callback method which will fire event with attached callback handler.
        /// </summary>
        public void OnServiceNotifyResult(object context, string result)
        {
            // call all handlers registered in event
            if (_notifyResultHandler == null)
                return;
            // Each handler is invoked separately through DynamicInvoke. An exception from a
            // handler arrives wrapped in TargetInvocationException and ends the loop for the
            // remaining handlers.
            foreach (Delegate del in _notifyResultHandler.GetInvocationList())
            {
                object[] args = new object[2];
                args[0] = context;
                args[1] = result;
                del.DynamicInvoke(args);
            }
        }

        public void OnServiceNotifyProgression(string operation, int progress)
        {
            // call all handlers registered in event
            if (_notifyProgressHandler == null)
                return;
            // Same fan-out as for results, with the operation name and integer progress passed as
            // the two arguments.
            foreach (Delegate del in _notifyProgressHandler.GetInvocationList())
            {
                object[] args = new object[2];
                args[0] = operation;
                args[1] = progress;
                del.DynamicInvoke(args);
            }
        }
    }
}
