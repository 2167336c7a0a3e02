namespace TelemetryWrapper.TelemetryBackend
{
    /// <summary>
    /// Agent type
    /// </summary>
    public enum AgentEnum
    {
        /// <summary>
        /// Values are implicit, 0 to 2 in this order, so reordering changes them.
        /// </summary>
        DAWS,
        PLATINUM,
        RENLABEX
    }
}
