/*
 * Declares disk, operating-system and partition-precheck enums; the precheck result is a bit-flag
 * set, so several failed checks combine in one value.
 */
using System;

namespace diskmgmt
{
    public enum DiskType
    {
        HDD = 0,
        SSD,
        Virtual,
        Unknown,
        GPT,
        Blank
    }
}

namespace PartitionManagement
{
    public enum OperatingSystem
    {
        Windows = 0,
        Linux,
        Unknown
    }

    [Flags()]
    public enum PartitionPrecheckResult
    {
        NONE = 0,

        NO_DSP_PARTITION = 1 << 0,
        NOT_ENOUGH_SIZE_DSP_PARTITION = 1 << 1,
        WRONG_LOCATION_DSP_PARTITION = 1 << 2,

        WRONG_LOCATION_WINRE_PARTITION = 1 << 3,

        /// <summary>
        /// This flag sits on bit 10, apart from bits 0 to 3.
        /// </summary>
        NO_MAIN_DISK = 1 << 10
    }
}
