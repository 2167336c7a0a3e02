using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace WcfServiceHost
{
    /// <summary>
    /// Binding and lifetime of the service host. The host listens over named pipes (net.pipe), with the quotas and
    /// timeouts of the client's binding (022 ServiceUtils.GetBinding). When the setting SAR_WCF_NETTCP_PORT
    /// (environment variable) holds a port, it listens over NetTcp on that port of localhost instead, without
    /// security: Mono's WCF can't hold a duplex session over named pipes.
    /// </summary>
    public static class WcfServiceUtils
    {
        public const string NetTcpPortSetting = "SAR_WCF_NETTCP_PORT";

        private static int? NetTcpPort
        {
            get
            {
                int port;
                return int.TryParse(Environment.GetEnvironmentVariable(NetTcpPortSetting), out port) ? port : (int?)null;
            }
        }

        public static Binding CreateDefaultBinding()
        {
            Binding binding;
            if (NetTcpPort.HasValue)
            {
                var tcp = new NetTcpBinding(SecurityMode.None) { TransferMode = TransferMode.Buffered, MaxReceivedMessageSize = int.MaxValue };
                SetQuotas(tcp.ReaderQuotas);
                binding = tcp;
            }
            else
            {
                var pipe = new NetNamedPipeBinding { TransferMode = TransferMode.Buffered, MaxReceivedMessageSize = int.MaxValue };
                SetQuotas(pipe.ReaderQuotas);
                binding = pipe;
            }
            binding.ReceiveTimeout = TimeSpan.MaxValue;
            binding.OpenTimeout = TimeSpan.MaxValue;
            binding.SendTimeout = TimeSpan.MaxValue;
            return binding;
        }

        /// <summary>The address to listen at for a net.pipe address: itself, or its net.tcp form under the setting.</summary>
        public static Uri GetListenAddress(Uri pipeAddress)
        {
            if (!NetTcpPort.HasValue)
            {
                return pipeAddress;
            }
            return new UriBuilder(pipeAddress) { Scheme = "net.tcp", Port = NetTcpPort.Value }.Uri;
        }

        public static void Stop(ServiceHost host)
        {
            try
            {
                host.Close();
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Warn("Closing the WCF service host failed, aborting it: " + ex.Message);
                host.Abort();
            }
        }

        private static void SetQuotas(System.Xml.XmlDictionaryReaderQuotas quotas)
        {
            quotas.MaxDepth = 65535 * 100;
            quotas.MaxBytesPerRead = 65535 * 100;
            quotas.MaxNameTableCharCount = 65535 * 100;
            quotas.MaxStringContentLength = int.MaxValue;
        }
    }
}
