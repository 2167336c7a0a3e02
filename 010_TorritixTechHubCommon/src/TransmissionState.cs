namespace Torritix.TechHub.Common
{
    /// <summary>
    /// Transmission state.
    /// </summary>
    public enum TransmissionState
    {
        /// <summary>
        /// In the queued state, waiting to initiate Queued -> Successful
        /// </summary>
        Queued = 1,

        /// <summary>
        /// In the Successful state, transmission of the data was successful.
        /// </summary>
        Successful = 2,

        /// <summary>
        /// In the failed and ignored state, transmission of the data was unsuccessful but tolerable.
        /// </summary>
        FailedAndIgnored = 3,

        /// <summary>
        /// In the failed and enqueued state, transmission of the data was unsuccessful but retryable.
        /// </summary>
        FailedAndEnqueued = 4,

        /// <summary>
        ///  In the cancelled state, transmission of the data was unsuccessful because the transmission has been cancelled.
        /// </summary>
        Cancelled = 5,

        /// <summary>Being sent (the Lite SDK's state).</summary>
        Sending = 6,

        /// <summary>Sent (the Lite SDK's state).</summary>
        Sent = 7,

        /// <summary>Not sent; the caller keeps the data.</summary>
        Failed = 8,
    }
}
