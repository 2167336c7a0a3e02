/*
 * Declares a boot media enum and byte-size constants in the root namespace, plus install status
 * strings in CommonEvent.
 */
namespace SOSDataContract
{
    /// <summary>
    /// Bootup media type
    /// </summary>
    public enum BootupMediaEnum
    {
        /// <summary>
        /// Implicit values run 0–4 in declaration order, so reordering the members changes their
        /// numbers.
        /// </summary>
        usbsos,
        cloudsos,
        localsos,
        externalsosusb,
        externalsosdvd
    }

    #region stSizeValue
    /// <summary>
    /// value constant
    /// </summary>
    public struct SizeValueConst
    {
        public const long ONE_KB = 1024;
        public const long ONE_MB = 1024 * 1024;
        /// <summary>
        /// 1,073,741,824 still fits in int, so this is computed in int and then widened.
        /// </summary>
        public const long ONE_GB = 1024 * 1024 * 1024;
        /// <summary>
        /// The L suffix forces long arithmetic, because 1,099,511,627,776 overflows int and would
        /// not compile.
        /// </summary>
        public const long ONE_TB = 1024L * 1024 * 1024 * 1024;
    }
    #endregion
}

namespace SOSDataContract.CommonEvent
{
    #region AuditInstall
    /// <summary>
    /// The installation status
    /// </summary>
    public struct AuditInstallStatus
    {
        public const string SUCCESS = "Success";
        public const string FAILED = "Failed";
    }
    #endregion
}
