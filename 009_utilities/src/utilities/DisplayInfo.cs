namespace utilities
{
    /// <summary>
    /// Media detection event types.
    /// </summary>
    public enum MediaDetectEvent
    {
        /// <summary>
        /// Triggered when an USB disk is connected, easy to locate by using "MEDIAUSB".
        /// </summary>
        MEDIAUSB,

        /// <summary>
        /// Triggered when a SD disk is connected.
        /// </summary>
        MEDIASD
    }

    /// <summary>
    /// Unique names of operating systems.
    /// </summary>
    public struct OSUniqueNames
    {
        /// <summary>
        /// WIN 10
        /// </summary>
        public const string WINDOWS_10 = "Win10";
    }
}
