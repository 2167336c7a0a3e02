using SoltaDor;

namespace DorviNor
{
    /// <summary>
    /// These are compile-time consts, so another assembly keeps its old copy of a value until it is
    /// rebuilt. Each unit builds on the one before it.
    /// </summary>
    public static class WarrantyTimeSpanConstants
    {
        /// <summary>
        /// They are doubles so that dividing by them keeps fractions. For example, 90 seconds /
        /// SECONDS_IN_ONE_MINUTE = 1.5.
        /// </summary>
        public const double SECONDS_IN_ONE_MINUTE = 60;
        public const double SECONDS_IN_ONE_HOUR = SECONDS_IN_ONE_MINUTE * 60;
        public const double SECONDS_IN_ONE_DAY = SECONDS_IN_ONE_HOUR * 24;
        /// <summary>
        /// 60 * 60 * 24 * 7 = 604800 seconds.
        /// </summary>
        public const double SECONDS_IN_ONE_WEEK = SECONDS_IN_ONE_DAY * 7;
    }    
    
    /// <summary>
    /// Common constants,wrapped as a struct.
    /// </summary>
    public struct AppCommonConsts
    {
        /// <summary>
        /// The extensions keep their leading dot, which is the same form Path.GetExtension returns.
        /// </summary>
        public const string EXTENSION_EXE = ".exe";

        public const string EXTENSION_MSI = ".msi";

        public const string EXTENSION_ZIP = ".zip";

        /// <summary>
        /// Only these four extensions are defined here. Each one is lower case.
        /// </summary>
        public const string EXTENSION_MSP = ".msp";
    }

    /// <summary>
    /// Process exit codes.
    /// </summary>
    public static class ProcessExitCode
    {
        /// <summary>
        /// Process finished sucessfully.
        /// </summary>
        public const int SUCCESS = 0;

        /// <summary>
        /// Process ended due to unknown reason.
        /// </summary>
        public const int UNKNOWN_FAIL = -1;

        /// <summary>
        /// A process has not been called for value retrieque, a default value
        /// </summary>
        public const int NOT_CALLED = -123000;

        /// <summary>
        /// Process ended due to process creation failed.
        /// </summary>
        public const int CREATION_FAILED = -123001;

        /// <summary>
        /// Process ended due to cannot create more than 1 processes meantime.
        /// </summary>
        public const int ONLY_ALLOW_1_PROCESS_MEANTIME = -123002;

        /// <summary>
        /// Process ended due to a specified environment variable not found.
        /// </summary>
        public const int ENVVAR_NOT_EXIST = -123003;

        /// <summary>
        /// Process ended due to a specified file not found.
        /// </summary>
        public const int FILE_NOT_EXIST = -123004;

        /// <summary>
        /// Process ended due to a specified folder not found.
        /// </summary>
        public const int FOLDER_NOT_EXIST = -123005;

        /// <summary>
        /// Process ended due to specified index is out of bound if we add it to an array.
        /// </summary>
        public const int INDEX_ERROR = -123006;

        /// <summary>
        /// Process ended due to specified parameter number is incorrect.
        /// </summary>
        public const int PARAM_COUNT_ERROR = -123007;
    }

    /// <summary>
    /// Diagnostics result status
    /// </summary>
    public enum DiagResultStatus
    {
        /// <summary>
        /// Diag returned a result status of PASS.
        /// </summary>
        Pass,

        /// <summary>
        /// Diag returned a result status of FAIL.
        /// </summary>
        Fail
    }
}
