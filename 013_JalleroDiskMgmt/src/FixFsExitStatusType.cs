/*
 * Outcome of a file system check, stored in FixFsReport.ExitStatus; zero means Success.
 */
namespace Jallero.DiskMgmt
{
    public enum FixFsExitStatusType
    {
        Success = 0,
        Failed = 1,
        NotFixed = 2,
        Fixed = 3,
        Minor = 4,
        BadBlocks = 5,
        NeedReplay = 6,
        Unsupported = 7,
    }
}
