namespace OSRIUtils
{
    /// <summary>The GPT partition type GUIDs of the schema's partition types (PartitionTypeNames).</summary>
    public struct PartitionTypeID
    {
        public const string MICROSOFT_BASIC_DATA = "EBD0A0A2-B9E5-4433-87C0-68B6B72699C7";
        public const string WINRE = "DE94BBA4-06D1-4D40-A16A-BFD50179D6AC";
        public const string MSFT_RESERVED = "E3C9E316-0B5C-4DB8-817D-F92DF00215AE";
        public const string SYSTEM = "C12A7328-F81F-11D2-BA4B-00A0C93EC93B";
    }
}
