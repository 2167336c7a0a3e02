using System.IO;

namespace utilities
{
    /// <summary>
    /// Operations on the installed Windows (the main OS), also from the Service OS.
    /// </summary>
    public static class OSUtilities
    {
        private const string SoftwareHive = @"Windows\System32\Config\SOFTWARE";

        /// <summary>
        /// The root (e.g. "C:\") of the first fixed drive that holds a Windows installation, or null. A Service OS
        /// runs from a RAM drive, so this finds the main OS from there too.
        /// </summary>
        public static string GetMainOSPartitionLetter()
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType == DriveType.Fixed && drive.IsReady &&
                    File.Exists(Path.Combine(drive.RootDirectory.FullName, SoftwareHive)))
                    return drive.RootDirectory.FullName;
            }
            LogWrapper.Logger.Warn("GetMainOSPartitionLetter: no Windows installation found");
            return null;
        }
    }
}
