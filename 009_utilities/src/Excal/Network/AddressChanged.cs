/*
 * Static pass-throughs that add or remove the caller's handler on the system-wide
 * NetworkChange.NetworkAddressChanged event. A handler added twice runs twice.
 */
using System.Net.NetworkInformation;

namespace Excal.Network
{
    public class AddressChanged
    {
        public static void Subscribe(NetworkAddressChangedEventHandler callback)
        {
            NetworkChange.NetworkAddressChanged += callback;
        }

        public static void Unsubscribe(NetworkAddressChangedEventHandler callback)
        {
            NetworkChange.NetworkAddressChanged -= callback;
        }
    }
}
