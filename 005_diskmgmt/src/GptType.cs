namespace diskmgmt
{
    /// <summary>
    /// The GPT partition types that Partition tells apart (their GUIDs are Partition's constants of the same names).
    /// </summary>
    public enum GptType
    {
        Unknown,
        Basic_data,
        TORRITIX_SUPPORT_OEM,
        LDM_Data,
        LDM_Metadata,
        Microsoft_Recovery,
        Microsoft_Reserved,
        System_Partition
    }
}
