namespace WcfServiceHost
{
    /// <summary>
    /// A registered client of the service: its session and the callback channel that reaches it.
    /// </summary>
    public class ServiceClient
    {
        public ServiceClient(string sessionId, string name, IServiceOSWcfServiceCallbackV1 proxy)
        {
            SessionId = sessionId;
            Name = name;
            Proxy = proxy;
        }

        public string SessionId { get; }

        public string Name { get; }

        public IServiceOSWcfServiceCallbackV1 Proxy { get; }
    }
}
