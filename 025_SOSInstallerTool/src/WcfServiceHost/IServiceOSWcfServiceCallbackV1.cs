using System.ServiceModel;

namespace WcfServiceHost
{
    /// <summary>
    /// What the service calls back on its registered clients (022's ISOSInstallWcfServiceCallback, same action).
    /// </summary>
    public interface IServiceOSWcfServiceCallbackV1
    {
        [OperationContract(IsOneWay = true, Action = "Torritix/ServiceOS/V1/IServiceOSWcfService/OnServiceNotifyProgression")]
        void OnServiceNotifyProgression(string operation, int progress);
    }
}
