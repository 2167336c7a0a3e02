/*
 * Holds shared values for common events: RAID modes with explicit numeric codes, string tags for
 * self-update scenarios, and an enum of self-update outcomes.
 */
namespace SOSDataContract.CommonEvent
{
    #region RAIDMode
    public enum RAIDMode
    {
        Off = 0,
        RAID0 = 1,
        RAID1 = 2,
        RAID10 = 3,
        RAID5 = 4,
        RAID15 = 5,
        /// <summary>
        /// Other (255) and Unknown (-1) lie outside the 0–5 range of the real modes.
        /// </summary>
        Other = 255,
        Unknown = -1
    }
    #endregion

    #region SelfUpdateScenario
    /// <summary>
    /// self update scenarios
    /// </summary>
    public struct SelfUpdateScenario
    {
        public const string BIOS_CONNECT_SELF_UPDATE = "BIOSConnect";
        public const string SELF_DEPLOYER_SELF_UPDATE = "SelfDeploy";
        public const string MEDIA_CONSOLIDATION_SELF_UPDATE = "MediaConsolidation";
    }

    /// <summary>
    /// self update status
    /// </summary>
    public enum SelfUpdateStatus
    {
        /// <summary>
        /// Implicit values follow declaration order: Success 0, Failed 1, Canceled 2.
        /// </summary>
        Success,
        Failed,
        Canceled,
    }
    #endregion
}
