using System;

namespace OSRIUtils
{
    /// <summary>
    /// Event arguments for OSRI Partitioning, it aims to use on UI to notify the status and progress of OSRI Partitioning process.
    /// </summary>
    public class OSRIPartitioningEventArgs: EventArgs
    {
        private OSRIPartitioningStatus m_status;
        private double m_percentage;

        /// <summary>
        /// Initializes an instance of the OSRIPartitioningEventArgs class for the specific status (creating, deleting, downloading, preparing, translating) of the OSRI Partitioning process. Percentage of status will be set with predefined value of each status.
        /// </summary>
        /// <param name="argStatus">Specific status of process.</param>
        public OSRIPartitioningEventArgs(OSRIPartitioningStatus argStatus) {
            this.m_status = argStatus;

            // Each status gets a fixed percentage rather than a measured one. Any status not
            // listed here reports 0.
            switch (m_status) {
                case OSRIPartitioningStatus.Creating:
                    this.m_percentage = 27;
                    break;
                case OSRIPartitioningStatus.Deleting:
                    this.m_percentage = 22;
                    break;
                case OSRIPartitioningStatus.Downloading:
                    this.m_percentage = 12;
                    break;
                case OSRIPartitioningStatus.Praparing:
                    this.m_percentage = 7;
                    break;
                case OSRIPartitioningStatus.Translating:
                    this.m_percentage = 17;
                    break;
                default:
                    this.m_percentage = 0;
                    break;
            }
        }

        /// <summary>
        /// Initializes an instance of the OSRIPartitioningEventArgs class for the specific status (creating, deleting, downloading, preparing, translating) of the OSRI Partitioning process.
        /// </summary>
        /// <param name="argStatus">Specific status of process.</param>
        /// <param name="statusProgressValue">Current completion percentage in specific status.</param>
        public OSRIPartitioningEventArgs(OSRIPartitioningStatus argStatus, double statusProgressValue) {
            this.m_status = argStatus;
            // The value is stored as given, with no clamping to the 0 to 100 range.
            this.m_percentage = statusProgressValue;
        }

        /// <summary>
        /// Initializes an instance of the OSRIPartitioningEventArgs class for the creating schema step of OSRI Partitioning process with the index of currently processing schema and total amount of schemas.
        /// </summary>
        /// <param name="argIndexOfSchema">Index of the schema currently processing, represents the current progress of the OSRI Partitioning process.</param>
        /// <param name="argCountOfSchema">Number of the schemas to process.</param>
        public OSRIPartitioningEventArgs(int argIndexOfSchema, int argCountOfSchema) {
            this.m_status = OSRIPartitioningStatus.Creating;
            // Multiplies before dividing so the result is a percentage: index 3 of 12 gives 25. A
            // count of zero gives infinity, or NaN when the index is also zero. The int product
            // wraps for indexes above int.MaxValue / 100.
            this.m_percentage = (double)(argIndexOfSchema * 100) / (double)argCountOfSchema;
        }

        /// <summary>
        /// Gets the current status of OSRI Partitioning process
        /// </summary>
        public OSRIPartitioningStatus Status {
            get { return m_status; }
        }

        /// <summary>
        /// Gets the current completion percentage in specific status.
        /// </summary>
        public double Percentage {
            get { return m_percentage; }
        }
    }
}
