using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Torritix.ServiceOS
{
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace = "Torritix/ServiceOS/V1", ConfigurationName = "Torritix.ServiceOS.IOSRecoveryWcfService", CallbackContract = typeof(IOSRecoveryWcfServiceCallback), SessionMode = SessionMode.Required)]
    public interface IOSRecoveryWcfService
    {
        [OperationContract(Action = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/RegisterInstantRestoreClient", ReplyAction = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/RegisterOSRecoveryClientResponse")]
        [FaultContract(typeof(ServiceException), Action = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/ServiceException", Name="ServiceException")]
        bool RegisterOSRecoveryClient(string name, string version);

        [OperationContract(Action = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/RegisterInstantRestoreClient", ReplyAction = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/RegisterOSRecoveryClientResponse")]
        System.Threading.Tasks.Task<bool> RegisterOSRecoveryClientAsync(string name, string version);

        [OperationContract(Action = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/UnregisterInstantRestoreClient", ReplyAction = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/UnregisterOSRecoveryClientResponse")]
        [FaultContract(typeof(ServiceException), Action = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/ServiceException", Name="ServiceException")]
        bool UnregisterOSRecoveryClient();

        [OperationContract(Action = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/UnregisterInstantRestoreClient", ReplyAction = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/UnregisterOSRecoveryClientResponse")]
        System.Threading.Tasks.Task<bool> UnregisterOSRecoveryClientAsync();

        [OperationContract(Action = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/GetHostVersion", ReplyAction = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/GetHostVersionResponse")]
        [FaultContract(typeof(ServiceException), Action = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/ServiceException", Name="ServiceException")]
        string GetHostVersion();

        [OperationContract(Action = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/GetHostVersion", ReplyAction = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/GetHostVersionResponse")]
        System.Threading.Tasks.Task<string> GetHostVersionAsync();

        [OperationContract(Action = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/ApplyOSReset", ReplyAction = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/ApplyOSResetResponse")]
        [FaultContract(typeof(ServiceException), Action = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/ServiceException", Name="ServiceException")]
        bool ApplyOSReset(
                    bool secureReset, 
                    bool suspendBitLocker);

        [OperationContract(Action = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/ApplyOSReset", ReplyAction = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/ApplyOSResetResponse")]
        System.Threading.Tasks.Task<bool> ApplyOSResetAsync(
                    bool secureReset, 
                    bool suspendBitLocker);

        [OperationContract(Action = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/SetNextBootToServiceOS", ReplyAction = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/SetNextBootToServiceOSResponse")]
        [FaultContract(typeof(ServiceException), Action = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/ServiceException", Name="ServiceException")]
        bool SetNextBootToServiceOS(bool bSet);

        [OperationContract(Action = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/SetNextBootToServiceOS", ReplyAction = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/SetNextBootToServiceOSResponse")]
        System.Threading.Tasks.Task<bool> SetNextBootToServiceOSAsync(bool bSet);

        [OperationContract(Action = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/IsSecureResetSupported", ReplyAction = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/IsSecureResetSupportedResponse")]
        [FaultContract(typeof(ServiceException), Action = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/ServiceException", Name="ServiceException")]
        bool IsSecureResetSupported();

        [OperationContract(Action = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/IsSecureResetSupported", ReplyAction = "Torritix/ServiceOS/V1/IOSRecoveryWcfService/IsSecureResetSupportedResponse")]
        System.Threading.Tasks.Task<bool> IsSecureResetSupportedAsync();
    }

    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IOSRecoveryWcfServiceCallback
    {
        [OperationContract(IsOneWay = true, Action = "Torritix/ServiceOS/V1/IServiceOSWcfService/OnServiceNotifyResult")]
        [ServiceKnownType(typeof(ServiceException))]
        [ServiceKnownType(typeof(SnapshotCreationStatusResultData))]
        [ServiceKnownType(typeof(SnapshotCreationStatusData))]
        [ServiceKnownType(typeof(SnapshotData[]))]
        [ServiceKnownType(typeof(SnapshotData))]
        [ServiceKnownType(typeof(SnapshotEventData[]))]
        [ServiceKnownType(typeof(SnapshotEventData))]
        [ServiceKnownType(typeof(ApplySnapshotResultData))]
        [ServiceKnownType(typeof(InstantRestoreProtectLevel))]
        [ServiceKnownType(typeof(OSRecoveryPreSetupStatusData))]

        void OnServiceNotifyResult(object context, string result);

        [OperationContract(IsOneWay = true, Action = "Torritix/ServiceOS/V1/IServiceOSWcfService/OnServiceNotifyProgression")]
        void OnServiceNotifyProgression(string operation, int progress);
    }

    public interface ISOSInstallSvc
    {
        void Setup(ISDKLogger logger);
        string GetSDKVersion();
        
        void GetServiceVersion(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<string> GetServiceVersionAsync();
        string GetServiceVersion();

        void OSRecoveryPreSetup(bool userConsent, object context, ServiceOSResultCallback resultCallback, ServiceOSProgressCallback progressCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<OSRecoveryPreSetupStatus> OSRecoveryPreSetupAsync(bool userConsent, ServiceOSProgressCallback progressCallback);
        OSRecoveryPreSetupStatus OSRecoveryPreSetup(bool userConsent, ServiceOSProgressCallback progress);

        void CleanupRepairOperationStatus(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback);
        Task<bool> CleanupRepairOperationStatusAsync();
        bool CleanupRepairOperationStatus();
    }

    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="Torritix/ServiceOS/V1", ConfigurationName="Torritix.ServiceOS.ISOSInstallWcfService", CallbackContract=typeof(ISOSInstallWcfServiceCallback), SessionMode=SessionMode.Required)]
    public interface ISOSInstallWcfService
    {
        [OperationContract(Action="Torritix/ServiceOS/V1/ISOSInstallWcfService/GetInstallerVersion", ReplyAction="Torritix/ServiceOS/V1/ISOSInstallWcfService/GetInstallerVersionResponse")]
        [FaultContract(typeof(ServiceException), Action="Torritix/ServiceOS/V1/IOSRecoveryWcfService/ServiceException", Name="ServiceException")]
        string GetInstallerVersion();
        
        [OperationContract(Action="Torritix/ServiceOS/V1/ISOSInstallWcfService/GetInstallerVersion", ReplyAction="Torritix/ServiceOS/V1/ISOSInstallWcfService/GetInstallerVersionResponse")]
        System.Threading.Tasks.Task<string> GetInstallerVersionAsync();
        
        [OperationContract(Action="Torritix/ServiceOS/V1/ISOSInstallWcfService/RegisterPartitionMgmtClient", ReplyAction="Torritix/ServiceOS/V1/ISOSInstallWcfService/RegisterPartitionMgmtClientResponse")]
        [FaultContract(typeof(ServiceException), Action="Torritix/ServiceOS/V1/ISOSInstallWcfService/ServiceException", Name="ServiceException")]
        bool RegisterPartitionMgmtClient(
                    string name, 
                    string version);
        
        [OperationContract(Action="Torritix/ServiceOS/V1/ISOSInstallWcfService/RegisterPartitionMgmtClient", ReplyAction="Torritix/ServiceOS/V1/ISOSInstallWcfService/RegisterPartitionMgmtClientResponse")]
        System.Threading.Tasks.Task<bool> RegisterPartitionMgmtClientAsync(
                    string name, 
                    string version);
        
        [OperationContract(Action="Torritix/ServiceOS/V1/ISOSInstallWcfService/UnregisterPartitionMgmtClient", ReplyAction="Torritix/ServiceOS/V1/ISOSInstallWcfService/UnregisterPartitionMgmtClientResponse")]
        [FaultContract(typeof(ServiceException), Action="Torritix/ServiceOS/V1/ISOSInstallWcfService/ServiceException", Name="ServiceException")]
        void UnregisterPartitionMgmtClient();
        
        [OperationContract(Action="Torritix/ServiceOS/V1/ISOSInstallWcfService/UnregisterPartitionMgmtClient", ReplyAction="Torritix/ServiceOS/V1/ISOSInstallWcfService/UnregisterPartitionMgmtClientResponse")]
        System.Threading.Tasks.Task UnregisterPartitionMgmtClientAsync();
        
        [OperationContract(Action="Torritix/ServiceOS/V1/ISOSInstallWcfService/OSRecoveryPreSetup", ReplyAction="Torritix/ServiceOS/V1/ISOSInstallWcfService/OSRecoveryPreSetupResponse")]
        [FaultContract(typeof(ServiceException), Action="Torritix/ServiceOS/V1/ISOSInstallWcfService/ServiceException", Name="ServiceException")]
        OSRecoveryPreSetupStatusData OSRecoveryPreSetup(bool userConsent);
        
        [OperationContract(Action="Torritix/ServiceOS/V1/ISOSInstallWcfService/OSRecoveryPreSetup", ReplyAction="Torritix/ServiceOS/V1/ISOSInstallWcfService/OSRecoveryPreSetupResponse")]
        System.Threading.Tasks.Task<OSRecoveryPreSetupStatusData> OSRecoveryPreSetupAsync(bool userConsent);
        
        [OperationContract(Action="Torritix/ServiceOS/V1/ISOSInstallWcfService/CleanupRepairOperationStatus", ReplyAction="Torritix/ServiceOS/V1/ISOSInstallWcfService/CleanupRepairOperationStatusResponse")]
        [FaultContract(typeof(ServiceException), Action="Torritix/ServiceOS/V1/ISOSInstallWcfService/ServiceException", Name="ServiceException")]
        bool CleanupRepairOperationStatus();
        
        [OperationContract(Action="Torritix/ServiceOS/V1/ISOSInstallWcfService/CleanupRepairOperationStatus", ReplyAction="Torritix/ServiceOS/V1/ISOSInstallWcfService/CleanupRepairOperationStatusResponse")]
        System.Threading.Tasks.Task<bool> CleanupRepairOperationStatusAsync();
    }
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface ISOSInstallWcfServiceCallback
    {
        [OperationContract(IsOneWay=true, Action="Torritix/ServiceOS/V1/IServiceOSWcfService/OnServiceNotifyResult")]
        [ServiceKnownType(typeof(ServiceException))]
        [ServiceKnownType(typeof(SnapshotCreationStatusResultData))]
        [ServiceKnownType(typeof(SnapshotCreationStatusData))]
        [ServiceKnownType(typeof(SnapshotData[]))]
        [ServiceKnownType(typeof(SnapshotData))]
        [ServiceKnownType(typeof(SnapshotEventData[]))]
        [ServiceKnownType(typeof(SnapshotEventData))]
        [ServiceKnownType(typeof(ApplySnapshotResultData))]
        [ServiceKnownType(typeof(InstantRestoreProtectLevel))]
        [ServiceKnownType(typeof(OSRecoveryPreSetupStatusData))]

        void OnServiceNotifyResult(object context, string result);
        
        [OperationContract(IsOneWay=true, Action="Torritix/ServiceOS/V1/IServiceOSWcfService/OnServiceNotifyProgression")]
        void OnServiceNotifyProgression(string operation, int progress);
    }
}
