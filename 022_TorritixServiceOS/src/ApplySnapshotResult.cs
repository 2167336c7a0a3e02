using System;
using System.Collections.Generic;

namespace Torritix.ServiceOS
{
    /// <summary>
    /// Apply snapshot result structure
    /// </summary>
    public class ApplySnapshotResult
    {
        /// <summary>
        /// Gets or sets the result of applying snapshot
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// Gets or sets the date and time when snapshot was applied
        /// </summary>
        public DateTime AppliedTime { get; set; }

        /// <summary>
        /// Gets or sets the snapshot applied
        /// </summary>
        public Snapshot AppliedSnapshot { get; set; }

        /// <summary>
        /// Gets or sets the list of recently removed events because of rolling back the snapshot
        /// </summary>
        /// <remarks>
        /// Events are only removed for uninstall/rollback where the file system has been rolled back to an earlier state
        /// Specifically for the data captured during a pre-update when a system is rolled back we do not
        /// remove the events list
        /// 
        /// RolledBackEvents will be populated for all other cases where the File System is rolled back. For update events
        /// the rollback is expected to fail and not rollback anything so this will also be empty.
        /// </remarks>
        public List<SnapshotEvent> RolledBackEvents { get; set; }
    }
}
