/*
 * Telemetry snapshot of one disk's partition layout, filled by
 * OSRIDiskLayoutReader.RecordDiskLayout; offsets and sizes are in bytes, and a nullable pair stays
 * null when that partition was not found.
 */
using System;
using log = LogWrapper;
using diskmgmt;
using utilities;
using SoltaDor;

namespace OSRIUtils
{
    public class OSRIDiskLayout
    {
        public long? ESPOrSysOffset { get; set; }

        public long? ESPOrSysSize { get; set; }

        public long? OSOffset { get; set; }

        public long? OSSize { get; set; }

        public long? WINREOffset { get; set; }

        public long? WINRESize { get; set; }

        public long? ImageOffset { get; set; }

        public long? ImageSize { get; set; }

        public long? ImageFreeSpace { get; set; }

        public long? DSPOffset { get; set; }

        public long? DSPSize { get; set; }

        public long? DSPFreeSpace { get; set; }

        /// <summary>
        /// Count of partitions that match no known label and type pair.
        /// </summary>
        public Int32 UnknownPartitions { get; set; }

        public Int64 UnknownPartitionsSize { get; set; }

        public Int64 UnallocatedSpace { get; set; }
    }
}
