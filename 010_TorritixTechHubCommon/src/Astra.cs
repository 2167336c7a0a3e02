/*
 * Marks the Astra transmitter; any two Astra instances are equal, since equality checks only the
 * type.
 */
namespace Torritix.TechHub.Common
{
    /// <summary>
    /// Data Transmitter for Astra.
    /// </summary>
    [System.Serializable]
    public class Astra : Transmitter
    {
        /// <inheritdoc/>
        public override bool Equals(Transmitter other)
        {
            // Subclasses of Astra also compare equal.
            return other != null && other is Astra;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return "Astra";
        }
    }
}
