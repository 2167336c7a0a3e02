/*
 * Carries a transmission's status as event data, set once in the constructor and read-only
 * afterwards.
 */
using System;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;

namespace Torritix.RENLABEX.Client.Platinum
{
    public class TransmissionUpdatedEventArgs : EventArgs
    {
        public TransmissionUpdatedEventArgs(TransmissionStatus status)
        {
            Status = status;
        }

        public TransmissionStatus Status { get; }
    }
}
