namespace OSRIUtils
{
    /// <summary>
    /// MinSizeInBytesForChunkin is 1024 * 1024 bytes, or 1 MiB. ReTryInternal of 1000 ms gives one
    /// second between retries.
    /// </summary>
    public class DownloadConstants
    {
        /// <summary>
        /// Time out count for downloading files
        /// </summary>
        public const int TimeOutCount = 60;

        /// <summary>
        /// Max retry count
        /// </summary>
        public const int ReTryMaxCount = 3;

        /// <summary>
        /// Internal between 2 retries in milliseconds
        /// </summary>
        public const int ReTryInternal = 1000;

        /// <summary>
        /// Min size in bytes for chunkin
        /// </summary>
        public const long MinSizeInBytesForChunkin = 1048576;

        /// <summary>
        /// Default thread count
        /// </summary>
        public const int DefaultThreadCount = 6;
    }
}
