/*
 * Two XML shapes that XmlSerializer maps field by field to same-named child elements: partitioning
 * results, and a pre-setup status code.
 */
using System;
using System.Xml.Serialization;

namespace utilities
{
    [Serializable]
    [XmlRoot("Root")]
    public class SOSInstallerPartitioning
    {
        [XmlElement("Status")]
        public string Status;
        [XmlElement("PartitioningReason")]
        public string PartitioningReason;
        [XmlElement("PartitioningDuration")]
        public int PartitioningDuration;
        [XmlElement("DiskType")]
        public string DiskType;
        [XmlElement("DiskSize")]
        public int DiskSize;
        [XmlElement("RequireMovingPartitions")]
        public bool RequireMovingPartitions;
        [XmlElement("TotalNumberOperations")]
        public int TotalNumberOperations;
    }

    /// <summary>
    /// Shares the "Root" element name with the class above, so the root name alone cannot tell the
    /// two documents apart.
    /// </summary>
    [Serializable]
    [XmlRoot("Root")]
    public class SOSInstallerStatus
    {
        [XmlElement("OSRecoveryPreSetupStatus")]
        public int OSRecoveryPreSetupStatus;
    }
}
