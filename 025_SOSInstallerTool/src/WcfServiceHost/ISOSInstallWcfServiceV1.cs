using System.ServiceModel;

namespace WcfServiceHost
{
    /// <summary>
    /// The installer tool's service: the contract that 022's client (Torritix.ServiceOS.ISOSInstallWcfService) calls,
    /// with the same name, namespace, session mode, actions and faults.
    /// </summary>
    [ServiceContract(Name = "ISOSInstallWcfService", Namespace = "Torritix/ServiceOS/V1", SessionMode = SessionMode.Required,
        CallbackContract = typeof(IServiceOSWcfServiceCallbackV1))]
    public interface ISOSInstallWcfServiceV1
    {
        [OperationContract]
        [FaultContract(typeof(ServiceExceptionV1), Action = ServiceExceptionV1.FaultAction, Name = "ServiceException")]
        string GetInstallerVersion();

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionV1), Action = ServiceExceptionV1.FaultAction, Name = "ServiceException")]
        bool RegisterPartitionMgmtClient(string name, string version);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionV1), Action = ServiceExceptionV1.FaultAction, Name = "ServiceException")]
        void UnregisterPartitionMgmtClient();

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionV1), Action = ServiceExceptionV1.FaultAction, Name = "ServiceException")]
        OSRecoveryPreSetupStatus OSRecoveryPreSetup(bool userConsent);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionV1), Action = ServiceExceptionV1.FaultAction, Name = "ServiceException")]
        bool CleanupRepairOperationStatus();
    }
}
