namespace TelemetryWrapper.CoreData
{
    /// <summary>
    /// Event type enum
    /// </summary>
    public enum EventTypeEnum
    {
        Action,
        Status
    }
}
