/*
 * Describes one file placed at a target path, with its MD5, URL, size, container and install
 * flags. The path, hash and size can be set only through the constructors, and the path can also
 * be changed by prefixing it.
 */
using System.Linq;
using System.Text;

namespace xmlhelper
{
    public class FullFileInfo
    {
        public string TargetPath { get; private set; }
        public string MD5 { get; private set; }
        public string URL { get; set; }
        public long Size { get; private set; }
        public string Container { get; set; }
        public bool DriverInject { get; set; }
        public bool PlatformSupport { get; set; }
        public string OsVersion { get; set; }
        public bool? Use2023BootLoader { get; set; }

        /// <summary>
        /// Uses plain string concatenation with no separator inserted, so the caller supplies any
        /// separator. For example, C:\ followed by boot\a.efi gives C:\boot\a.efi.
        /// </summary>
        public void AddPrevPath(string prevPath)
        {
            TargetPath = prevPath + TargetPath;
        }

        /// <summary>
        /// OsVersion defaults to any, and a null strVer becomes an empty string. Use2023BootLoader
        /// stays null unless a value is given.
        /// </summary>
        public FullFileInfo(string targetPath, string md5, string url, string strContainer, bool driverInject = false, bool platformSupport = true, string strVer = "any", long size = 0, bool? use2023BootLoader = null)
        {
            TargetPath = targetPath;
            MD5 = md5;
            URL = url;
            Container = strContainer;
            DriverInject = driverInject;
            PlatformSupport = platformSupport;
            OsVersion = strVer ?? string.Empty;
            Size = size;
            Use2023BootLoader = use2023BootLoader;
        }

        /// <summary>
        /// Copies every value through the main constructor, so a later AddPrevPath or URL change on
        /// the copy leaves the source object as it was.
        /// </summary>
        public FullFileInfo(FullFileInfo fullInfo)
            : this(fullInfo.TargetPath, fullInfo.MD5, fullInfo.URL, fullInfo.Container, fullInfo.DriverInject, fullInfo.PlatformSupport, fullInfo.OsVersion, fullInfo.Size, fullInfo.Use2023BootLoader)
        {
        }

        /// <summary>
        /// Includes only the path, hash, size, URL, container and driver flag, for log output.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("TargetPath:").Append(TargetPath)
                .Append(", MD5:").Append(MD5)
                .Append(", Size:").Append(Size)
                .Append(", URL:").Append(URL)
                .Append(", container:").Append(Container)
                .Append(", driverInject").Append(DriverInject);
            return sb.ToString();
        }
    }
}
