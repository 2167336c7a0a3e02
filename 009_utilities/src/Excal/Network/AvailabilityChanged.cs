/*
 * Static pass-throughs that add or remove the caller's handler on the system-wide
 * NetworkChange.NetworkAvailabilityChanged event. A handler added twice must be removed twice.
 */
using System.Net.NetworkInformation;

namespace Excal.Network
{
    public class AvailabilityChanged
    {
        public static void Subscribe(NetworkAvailabilityChangedEventHandler callback)
        {
            NetworkChange.NetworkAvailabilityChanged += callback;
        }

        public static void Unsubscribe(NetworkAvailabilityChangedEventHandler callback)
        {
            NetworkChange.NetworkAvailabilityChanged -= callback;
        }
    }
}
