namespace Mailbox
{
    /// <summary>
    /// The IStorageDestination implementation for local file.
    /// </summary>
    internal class LocalFileStorageDestination : IStorageDestination
    {
        /// <summary>
        /// Gets or sets FullFilePath.
        /// </summary>
        public string FullFilePath { get; set; }
    }
}
