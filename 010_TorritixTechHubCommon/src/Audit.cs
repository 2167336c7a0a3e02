namespace Torritix.TechHub.Common
{
    /// <summary>
    /// Data Transmitter for DTC Audit.
    /// </summary>
    [System.Serializable]
    public class Audit : Transmitter
    {
        /// <inheritdoc/>
        public override bool Equals(Transmitter other)
        {
            // Equality depends on type alone, so any two Audit instances are equal.
            return other != null && other is Audit;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return "Audit";
        }
    }
}
