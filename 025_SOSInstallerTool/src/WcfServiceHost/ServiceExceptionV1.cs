using System.Runtime.Serialization;

namespace WcfServiceHost
{
    /// <summary>
    /// Detail of the service's faults (022's ServiceException).
    /// </summary>
    [DataContract(Name = "ServiceException", Namespace = "Torritix/ServiceOS/V1")]
    public class ServiceExceptionV1
    {
        public const string FaultAction = "Torritix/ServiceOS/V1/ISOSInstallWcfService/ServiceException";

        public ServiceExceptionV1(string message)
        {
            Message = message;
        }

        [DataMember]
        public string Message { get; set; }
    }
}
