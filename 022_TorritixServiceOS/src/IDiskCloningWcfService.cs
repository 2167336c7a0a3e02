namespace Torritix.ServiceOS
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="Torritix/ServiceOS/V1", ConfigurationName="Torritix.ServiceOS.IDiskCloningWcfService", CallbackContract=typeof(Torritix.ServiceOS.IDiskCloningWcfServiceCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IDiskCloningWcfService
    {
        [System.ServiceModel.OperationContractAttribute(Action="Torritix/ServiceOS/V1/IDiskCloningWcfService/RegisterDiskCloningClient", ReplyAction="Torritix/ServiceOS/V1/IDiskCloningWcfService/RegisterDiskCloningClientResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action="Torritix/ServiceOS/V1/IDiskCloningWcfService/ServiceException", Name="ServiceException")]
        bool RegisterDiskCloningClient(string name, string version);
        
        [System.ServiceModel.OperationContractAttribute(Action="Torritix/ServiceOS/V1/IDiskCloningWcfService/RegisterDiskCloningClient", ReplyAction="Torritix/ServiceOS/V1/IDiskCloningWcfService/RegisterDiskCloningClientResponse")]
        System.Threading.Tasks.Task<bool> RegisterDiskCloningClientAsync(string name, string version);
        
        [System.ServiceModel.OperationContractAttribute(Action="Torritix/ServiceOS/V1/IDiskCloningWcfService/UnregisterDiskCloningClient", ReplyAction="Torritix/ServiceOS/V1/IDiskCloningWcfService/UnregisterDiskCloningClientResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action="Torritix/ServiceOS/V1/IDiskCloningWcfService/ServiceException", Name="ServiceException")]
        bool UnregisterDiskCloningClient();
        
        [System.ServiceModel.OperationContractAttribute(Action="Torritix/ServiceOS/V1/IDiskCloningWcfService/UnregisterDiskCloningClient", ReplyAction="Torritix/ServiceOS/V1/IDiskCloningWcfService/UnregisterDiskCloningClientResponse")]
        System.Threading.Tasks.Task<bool> UnregisterDiskCloningClientAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="Torritix/ServiceOS/V1/IDiskCloningWcfService/ApplyDiskCloning", ReplyAction="Torritix/ServiceOS/V1/IDiskCloningWcfService/ApplyDiskCloningResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Torritix.ServiceOS.ServiceException), Action="Torritix/ServiceOS/V1/IDiskCloningWcfService/ServiceException", Name="ServiceException")]
        bool ApplyDiskCloning(bool suspendBitLocker);

        [System.ServiceModel.OperationContractAttribute(Action="Torritix/ServiceOS/V1/IDiskCloningWcfService/ApplyDiskCloning", ReplyAction="Torritix/ServiceOS/V1/IDiskCloningWcfService/ApplyDiskCloningResponse")]
        System.Threading.Tasks.Task<bool> ApplyDiskCloningAsync(bool suspendBitLocker);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IDiskCloningWcfServiceCallback
    {
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="Torritix/ServiceOS/V1/IServiceOSWcfService/OnServiceNotifyResult")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Torritix.ServiceOS.ServiceException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Torritix.ServiceOS.SnapshotCreationStatusResultData))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Torritix.ServiceOS.SnapshotCreationStatusData))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Torritix.ServiceOS.SnapshotData[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Torritix.ServiceOS.SnapshotData))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Torritix.ServiceOS.SnapshotEventData[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Torritix.ServiceOS.SnapshotEventData))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Torritix.ServiceOS.ApplySnapshotResultData))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Torritix.ServiceOS.InstantRestoreProtectLevel))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Torritix.ServiceOS.OSRecoveryPreSetupStatusData))]
        void OnServiceNotifyResult(object context, string result);
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="Torritix/ServiceOS/V1/IServiceOSWcfService/OnServiceNotifyProgression")]
        void OnServiceNotifyProgression(string operation, int progress);
    }
}
