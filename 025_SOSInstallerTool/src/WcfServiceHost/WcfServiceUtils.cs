using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Torritix.ServiceOS;

namespace WcfServiceHost
{
    /// <summary>
    /// Binding and lifetime of the service host. The host uses the binding and address form of the service's
    /// clients (022 ServiceUtils): named pipes (net.pipe), or NetTcp with transport security on the port that the setting
    /// SAR_WCF_NETTCP_PORT (environment variable) names, because Mono's WCF can't hold a duplex session over named pipes.
    /// </summary>
    public static class WcfServiceUtils
    {
        public static Binding CreateDefaultBinding()
        {
            return ServiceUtils.GetBinding();
        }

        /// <summary>The address to listen at for a net.pipe address: itself, or its net.tcp form under the setting.</summary>
        public static Uri GetListenAddress(Uri pipeAddress)
        {
            return ServiceUtils.GetEndpointAddress(pipeAddress.ToString()).Uri;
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
    }
}
