/*
 * Holds fixed partition, reserved-block and minimum-disk sizes as UInt64 values scaled from the
 * Utils MB and GB units.
 */
using utilities;

using System;
namespace PartitionManagement
{
    class HardDiskManagerConstants
    {
        public static readonly UInt64 SIZE_WINRETOOLS_PARTITION = (UInt64)(990 * Utils.SIZE_MB);
        /// <summary>
        /// Math.Ceiling rounds the product up before the cast, so the cast cannot cut off a
        /// fraction.
        /// </summary>
        public static readonly UInt64 SIZE_DELLSUPPORT_PARTITION = (UInt64)Math.Ceiling(2.0 * Utils.SIZE_GB);
        public static readonly UInt64 SIZE_RESERVED_BLOCK = (UInt64)(12 * Utils.SIZE_MB);
        public static readonly UInt64 MIN_DISK_SIZE = (UInt64)(64 * Utils.SIZE_GB);
    }
}
