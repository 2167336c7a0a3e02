using System.Net;
using System.Net.Sockets;

namespace Tests
{
    /// <summary>Network helpers for the tests' local servers.</summary>
    internal static class TestNet
    {
        /// <summary>A loopback port that no listener holds at the moment.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
