namespace diskmgmt
{
    /// <summary>
    /// File system of a volume, named as Windows Storage WMI names it (MSFT_Volume.FileSystem).
    /// </summary>
    public enum FileSystem
    {
        Unknown,
        /// <summary>No file system: a RAW partition.</summary>
        None,
        FAT,
        FAT32,
        exFAT,
        NTFS,
        ReFS
    }
}
