/*
 * Records network status: the wizard and config flags plus one summary for each interface that
 * Utils.isLegalIface accepts. Each summary comes from CreateNICInfo and is stored twice, in Params
 * under NIC- plus the interface Id and as a KeyPair. Params is then packed into additionalData1.
 */
using System;
using System.Collections.Specialized;
using System.Net.NetworkInformation;
using System.Reflection;

using DawsClient;

using utilities;

namespace Excal.Telemetry
{
    public class SosNetwork : EvrivexEvent
    {
        #region Network
        protected NameValueCollection Params = new NameValueCollection()
        {
            { "Track", BuildTrackCode( Type.SOS_NETWORK,Assembly.GetEntryAssembly().GetName()) }
        };

        /// <summary>
        /// Each field is rendered as name:value followed by a semicolon, for example
        /// Speed:100000000;.
        /// </summary>
        protected string IFACEFMT = "{0}:{1};";
        /// <summary>
        /// Returns an empty string for a null interface. Otherwise it returns eight fields in fixed
        /// order, wrapped in braces, such as {Name:Ethernet;...;SupportIPv6:True;}. Enums print by
        /// name, and Speed prints in bits per second.
        /// </summary>
        public string CreateNICInfo(NetworkInterface iface)
        {
            string iface_info = string.Empty;
            if (iface == null)
                return iface_info;

            iface_info += string.Format(IFACEFMT,"Name", iface.Name);
            iface_info += string.Format(IFACEFMT,"Type", iface.NetworkInterfaceType);
            iface_info += string.Format(IFACEFMT, "Desc", iface.Description);
            iface_info += string.Format(IFACEFMT, "Status", iface.OperationalStatus);
            iface_info += string.Format(IFACEFMT, "Speed", iface.Speed);
            iface_info += string.Format(IFACEFMT, "SupportsMulticast", iface.SupportsMulticast);
            iface_info += string.Format(IFACEFMT, "SupportIPv4", iface.Supports(NetworkInterfaceComponent.IPv4));
            iface_info += string.Format(IFACEFMT, "SupportIPv6", iface.Supports(NetworkInterfaceComponent.IPv6));
            iface_info = "{" + iface_info + "}";
            return iface_info;
        }

        public SosNetwork(bool useWizard, bool triedConfig)
        {
            Utils.Log.Debug(string.Format("eventinfo: {0},{1}", useWizard, triedConfig));
            Event_Name = LogEvent.EventName.Network;
            Event_Category = LogEvent.EventCategory.Status;
            eventTypeName = EventType.SOS_NETWORK.ToString();
            Params.Set("UseWizard", useWizard.ToString());
            Params.Set("TryConfig", triedConfig.ToString());
            KeyParameters.Add(new KeyPair("UseWizard", useWizard.ToString()));
            KeyParameters.Add(new KeyPair("TryConfig", triedConfig.ToString()));

            // Interfaces are enumerated once, at construction, so the event reflects only the
            // adapters present at that moment.
            NetworkInterface[] ifaceList = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface iface in ifaceList)
            {
                if (Utils.isLegalIface(iface))
                {
                    // CreateNICInfo runs twice for each interface, once for each store. Set keyed
                    // by Id keeps one entry per distinct Id.
                    Params.Set("NIC-" + iface.Id.ToString(), CreateNICInfo(iface));
                    KeyParameters.Add(new KeyPair("NIC-" + iface.Id.ToString(), CreateNICInfo(iface)));
                }
            }
            // The packed result is assigned here without the emptiness check that most of these
            // events use.
            additionalData1 = EvrivexEvent.BuildAdditionalData(Params, false, true);
        }
        #endregion
    }
}
