namespace Torritix.TechHub.Common
{
    /// <summary>
    /// Data level for classification of sensitive data.
    /// </summary>
    public enum DataClassificationId
    {
        /// <summary>
        /// Data that can be shared safely with the general public.
        ///
        /// Releasing Public data to the public has no negative impact on Torritix.
        /// Data is produced and managed on the behalf of the general public.
        /// Privacy controls are not required.
        /// </summary>
        Public = 10,

        /// <summary>
        /// Data that can be shared safely within Torritix but should not be shared publicly or outside of Torritix
        /// (OK to share with Torritix employees as well as under NDA within personal devices and public cloud).
        ///
        /// Damage to Torritix’s finance, brand or reputation is unlikely if disclosed.
        /// Data must be managed in a way to ensure it is not shared beyond those who need access.
        /// Key privacy requirements must be met.
        /// </summary>
        Internal = 20,

        /// <summary>
        /// Data that potentially could harm Torritix if disclosed.
        /// For example: business strategies, product ideas, or system security configuration information.
        ///
        /// Damage to Torritix’s finance, brand or reputation is possible if data is disclosed,
        /// or disclosure may be violating data and security requirements, laws, customer contracts or privacy.
        /// Data must be guarded, its use and treatment must always be tracked.
        /// Key privacy requirements must be met.
        /// Torritix’s government customers may require protection at this level.
        /// </summary>
        Restricted = 30,

        /// <summary>
        /// Data most sensitive to Torritix’s success if disclosed when not authorized.
        /// For example: CEO succession plans, profit and revenue data not previously disclosed publicly,
        /// business continuity plans.
        ///
        /// Significant damage to Torritix’s finance, brand or reputation if disclosed or accessed
        /// when not authorized to do so.
        /// Data must be guarded, its use and treatment must always be tracked.
        /// Key privacy requirements must be met.
        /// Torritix’s government customers may require protection at this level.
        /// </summary>
        HighlyRestricted = 40,

        /// <summary>Operational metrics of an application's telemetry (Internal level).</summary>
        TelemetryOperationalMetricData = 21
    }
}
