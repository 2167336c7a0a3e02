namespace OSRIUtils
{
    /// <summary>The GPT partition type GUIDs of the schema's partition types (PartitionTypeNames).</summary>
    public struct PartitionTypeID
    {
        public const string MICROSOFT_BASIC_DATA = diskmgmt.Partition.Basic_data;
        public const string WINRE = diskmgmt.Partition.Microsoft_Recovery;
        public const string MSFT_RESERVED = diskmgmt.Partition.Microsoft_Reserved;
        public const string SYSTEM = diskmgmt.Partition.System_Partition;
    }
}
