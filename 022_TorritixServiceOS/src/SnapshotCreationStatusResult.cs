namespace Torritix.ServiceOS
{
    /// <summary>
    /// Mirrors SnapshotCreationStatusResultData: a creation status plus free-text details about it.
    /// </summary>
    public class SnapshotCreationStatusResult
    {
        /// <summary>
        /// The status of the snapshot creation
        /// </summary>
        public SnapshotCreationStatus Status { get; set; }

        /// <summary>
        /// Additional details about snapshot creation status eg. details on why snapshot creation failed.
        /// </summary>
        public string Details { get; set; }
    }
}
