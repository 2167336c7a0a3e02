namespace Torritix.ServiceOS
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Snapshot structure
    /// </summary>
    public class Snapshot
    {
        /// <summary>
        /// Gets or sets the unique number which helps identify a snapshot
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the description of the snapshot
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the attribute of the snapshot
        /// </summary>
        public string Attribute { get; set; }

        /// <summary>
        /// Gets or sets the type of snapshot
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// Gets or sets the date and time of creation
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// Gets the events recorded with the snapshot
        /// </summary>
        public List<SnapshotEvent> Events { get; } = new List<SnapshotEvent>();
    }
}
