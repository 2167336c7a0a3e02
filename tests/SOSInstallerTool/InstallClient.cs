using System.Collections.Concurrent;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Tests.SOSInstallerTool
{
    // The client side of the installer tool's service, declared as 022 declares it (OSRecovery.cs, ServiceOS.cs).

    [DataContract(Name = "OSRecoveryPreSetupStatusData", Namespace = "Torritix/ServiceOS/V1")]
    public enum OSRecoveryPreSetupStatusData
    {
        [EnumMember] PRESETUP_UNSUPPORTED = 0,
        [EnumMember] PRESETUP_DONE = 1,
        [EnumMember] PRESETUP_FAILED = 2,
        [EnumMember] REBOOT_NEDEED = 3,
        [EnumMember] PRESETUP_NEEDED = 4,
        [EnumMember] PRESETUP_INTERRUPTED = 5
    }

    [ServiceContract(Namespace = "Torritix/ServiceOS/V1", CallbackContract = typeof(ISOSInstallWcfServiceCallback), SessionMode = SessionMode.Required)]
    public interface ISOSInstallWcfService
    {
        [OperationContract]
        string GetInstallerVersion();

        [OperationContract]
        bool RegisterPartitionMgmtClient(string name, string version);

        [OperationContract]
        void UnregisterPartitionMgmtClient();

        [OperationContract]
        OSRecoveryPreSetupStatusData OSRecoveryPreSetup(bool userConsent);

        [OperationContract]
        bool CleanupRepairOperationStatus();
    }

    public interface ISOSInstallWcfServiceCallback
    {
        [OperationContract(IsOneWay = true, Action = "Torritix/ServiceOS/V1/IServiceOSWcfService/OnServiceNotifyProgression")]
        void OnServiceNotifyProgression(string operation, int progress);
    }

    [CallbackBehavior(UseSynchronizationContext = false)]
    public class InstallClient : ISOSInstallWcfServiceCallback
    {
        public readonly BlockingCollection<string> Progress = new BlockingCollection<string>();

        public void OnServiceNotifyProgression(string operation, int progress)
        {
            Progress.Add(operation + " " + progress);
        }

        /// <summary>A session with the service over NetTcp (the tool's SAR_WCF_NETTCP_PORT setting).</summary>
        public ISOSInstallWcfService Connect(int port)
        {
            var factory = new DuplexChannelFactory<ISOSInstallWcfService>(new InstanceContext(this),
                new NetTcpBinding(SecurityMode.None), new EndpointAddress($"net.tcp://localhost:{port}/Torritix/ServiceOS/Install/"));
            return factory.CreateChannel();
        }
    }
}
