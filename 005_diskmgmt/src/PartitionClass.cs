namespace diskmgmt
{
    /// <summary>
    /// The role of a partition in the factory layout, worked out from its GPT type and label (ReservedPartitionNames).
    /// </summary>
    public enum PartitionClass
    {
        Other,
        ESP,
        MSR,
        OS,
        Image,
        WinreTools,
        TorritixSupport
    }
}
