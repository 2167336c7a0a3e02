/*
 * Bit flags for a virtual disk. There is no [Flags] attribute, so Fixed | ReadOnly (3) prints as 3
 * rather than as both names.
 */
namespace Jallero.DiskMgmt
{
    public enum DiskVdAttributes
    {
        Fixed = 0x01,
        ReadOnly = 0x02,
    }
}
