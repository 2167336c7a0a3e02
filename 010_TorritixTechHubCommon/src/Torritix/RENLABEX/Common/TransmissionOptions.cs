using System;

namespace Torritix.RENLABEX.Common
{
    /// <summary>
    /// Specifies the transmitter's behavior when transmitting
    /// </summary>
    [Flags]
    public enum TransmissionOptions
    {
        /// <summary>
        /// No options
        /// </summary>
        None = 0,

        /// <summary>
        /// If this option is set and the recipient of the transmission does not respond,
        /// the transmitter should not remove the data from the encrypted send buffer.
        /// </summary>
        Required = 1
    }
}
