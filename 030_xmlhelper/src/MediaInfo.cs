/*
 * Enums for media selection and partition kinds; the values are not used in this file.
 */
namespace xmlhelper
{
    public enum MediaKey
    {
        USB = 0,
        DVD = 1,
        ALL = 2,
        NONE = 3
    }

    /// <summary>
    /// Partition type
    /// </summary>
    public enum PartitionType
    {
        TorritixSupport = 1,
        ESP = 2,
        Windows,
        SOSWIM,
        WINREWIM,
        Unknown,
        MainOS
    }
}
