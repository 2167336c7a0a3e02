namespace Torritix.ServiceOS
{
    using System;

    /// <summary>
    /// This wrapper class of SnapshotEvent that supplies friendly strings for the values
    /// specified by the service.
    /// </summary>
    public class SnapshotEventWrapper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SnapshotEventWrapper"/> class.
        /// </summary>
        /// <param name="snapshotEvent">SnapshotEvent object</param>
        public SnapshotEventWrapper(SnapshotEvent snapshotEvent)
        {
            // snapshotEvent must not be null. Values are copied once, so later changes to the
            // event are not reflected. Type and ProtectionStatus are turned into display strings.
            ID = snapshotEvent.ID;
            EventType = convertEventType(snapshotEvent.Type);
            CreationTime = snapshotEvent.CreationTime;
            Version = snapshotEvent.Version;
            Description = snapshotEvent.Description;
            ProtectionLevel = convertProtectionLevel(snapshotEvent.ProtectionStatus);
        }

        /// <summary>
        /// Gets or sets the unique number which helps identify a snapshot
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Gets a string representing the type of the event
        /// </summary>
        public string EventType { get; private set; }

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
        /// Gets a string representing protection level of the snapshot
        /// </summary>
        public string ProtectionLevel { get; private set; }

        /// <summary>
        /// Converts the event type from an integer to a string.
        /// </summary>
        ///
        /// <param name="typeValue"> The typeValue. </param>
        ///
        /// <returns> EventType as string (eg. "Uninstall"). </returns>
        private string convertEventType(int typeValue)
        {
            string typeStr = string.Empty;

            // Only codes 1 to 4 have labels. Any other code, including 0, gives an empty string
            // rather than an error, so callers should treat empty as unrecognised.
            switch (typeValue)
            {
                case 1:
                    typeStr = "Windows Update";
                    break;
                case 2:
                    typeStr = "Installation";
                    break;
                case 3:
                    typeStr = "Product Update";
                    break;
                case 4:
                    typeStr = "Uninstallation";
                    break;
                default:
                    typeStr = string.Empty;
                    break;
            }

            return typeStr;
        }

        /// <summary>
        /// Converts the protection level from an integer to a string.
        /// </summary>
        ///
        /// <param name="protectionLevel"> The protectionLevel. </param>
        ///
        /// <returns> ProtectionLevel as string (eg. "Partially protected"). </returns>
        private string convertProtectionLevel(int protectionLevel)
        {
            string protectionLevelStr = string.Empty;

            // Unlike event types, 0 is a real value here. Code 3 maps to the label "Unknown",
            // while any code outside 0 to 3 gives an empty string, so the two results mean
            // different things.
            switch (protectionLevel)
            {
                case 0:
                    protectionLevelStr = "Not protected";
                    break;
                case 1:
                    protectionLevelStr = "Partially protected";
                    break;
                case 2:
                    protectionLevelStr = "Fully protected";
                    break;
                case 3:
                    protectionLevelStr = "Unknown";
                    break;
                default:
                    protectionLevelStr = string.Empty;
                    break;
            }

            return protectionLevelStr;
        }
    }
}
