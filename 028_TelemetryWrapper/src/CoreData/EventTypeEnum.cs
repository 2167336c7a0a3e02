namespace TelemetryWrapper.CoreData
{
    /// <summary>
    /// Event type enum
    /// </summary>
    public enum EventTypeEnum
    {
        /// <summary>
        /// Values are implicit, 0 to 7 in this order, so only appending keeps existing numbers.
        /// </summary>
        Action,
        Status,
        Success,
        EVENT,
        Info,
        Alert,
        Mixed,
        Error
    }
}
