namespace Torritix.Pla.P1.MessageClient
{
    /// <summary>
    /// What a <see cref="QueueMessageClient"/> needs to know about its application and the web service.
    /// </summary>
    public class MessageClientConfiguration
    {
        /// <summary>Identifies the application at the service; its messages are kept in a sub folder of this name.</summary>
        public string ApiKey { get; set; }

        /// <summary>The address that the batches of messages are posted to.</summary>
        public string WebSvcEndPoint { get; set; }

        /// <summary>Signs each batch (HMAC-SHA256 of the body, header Signature).</summary>
        public string SecretKey { get; set; }

        /// <summary>Folder that queues the messages; when empty, the PlatinumFolderPath setting.</summary>
        public string PlatinumFolderPath { get; set; }

        public string ApplicationVersion { get; set; }

        /// <summary>Time allowed for posting one batch, in seconds; 0 keeps the framework's default.</summary>
        public int Timeout { get; set; }
    }
}
