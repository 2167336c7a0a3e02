namespace Torritix.RENLABEX.Platinum.ClientRequestHandler.Interfaces
{
    /// <summary>
    /// Defines Platinum plugin information, such as Guid id and Version, that is used by the SDK interface.
    /// </summary>
    public struct PluginInformation
    {
        /// <summary>
        /// plugin Id.
        /// </summary>
        public const string Id = "{946d728f-5f4a-46f5-b932-20b9ea5206fc}";

        /// <summary>
        /// plugin Version
        /// </summary>
        public const string Version = "1.0.0";
    }
}
