namespace Excal.Telemetry
{
    /// <summary>What a request to the DAWS backend asks for.</summary>
    public static class Protocol
    {
        public enum ActionType
        {
            LogEvent
        }
    }
}
