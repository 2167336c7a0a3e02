namespace Torritix.ServiceOS
{
    using System;

    /// <summary>
    /// Snapshot Event structure
    /// </summary>
    public class SnapshotEvent
    {
        /// <summary>
        /// Gets or sets the ID of the event
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the type of snapshot
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// Gets or sets the date and time of creation
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// Gets or sets the version of the application that is associated with the event
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the description of the event
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the value which represents the protection status of the event
        /// </summary>
        public int ProtectionStatus { get; set; }
    }
}
