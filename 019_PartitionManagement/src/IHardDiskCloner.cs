using System;

namespace PartitionManagement
{
    public interface IHardDiskCloner
    {
        /// <summary>
        /// Callers that leave out inMiddle get false.
        /// </summary>
        DiskCloningResultType CloneDisk(DiskInfo src, DiskInfo dst, CallbackReport.PartitioningEventHandler handler,
                                        CallbackReport.StatisticsEventHandler statisticsHandler,
                                        CallbackReport.ProgressEventHandler progressHandler,
                                        bool inMiddle = false);
        void CancelDiskClone(CallbackReport.PartitioningEventHandler handler, CallbackReport.StatisticsEventHandler statisticsHandler);
        UInt32 GetDiskInMiddleStatus();
        bool DiskCloningContinueFlag { get; set; }
    }

    /// <summary>
    /// Values are fixed explicitly, so casts to or from int depend on them; 3 is not assigned.
    /// </summary>
    public enum DiskCloningResultType : int
    {
        SUCCEESS = 0,
        UNKNOWN_ERROR = 1,
        IO_ERROR = 2,
        UNEXPECTED_ERROR = 4
    }

    /// <summary>
    /// Numbers are set explicitly, so reordering members does not change what an int value maps to.
    /// </summary>
    public enum OSRecoveryPreSetupStatusResult : int
    {
        PRESETUP_UNSUPPORTED = 0, //preSetup is not supported
        PRESETUP_DONE = 1, //preSetup is done before
        PRESETUP_FAILED = 2, //preSetup is failed
        REBOOT_NEEDED = 3, //preSetup has been done, but still need re-bootup to make preSetup take effect (for Torritix Rescue Disk, if just prepare the Rescue Disk (CD / USB), we need tell the user to re-bootup the system manually. While if restore the Rescue Disk from the partition on disk, we can automatically reboot)
        PRESETUP_NEEDED = 4, //preSetup is required
        PRESETUP_INTERRUPTED = 5 //preSetup is interrupted
    }

}
