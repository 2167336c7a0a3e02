using System.Net;

namespace Torritix.Pla.P1.MessageClient
{
    /// <summary>The proxy that a <see cref="QueueMessageClient"/> posts through.</summary>
    public class ProxySettings
    {
        public IWebProxy Proxy { get; set; }
    }
}
