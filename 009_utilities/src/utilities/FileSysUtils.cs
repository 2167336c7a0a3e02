using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace utilities
{
    /// <summary>File-system helpers under the name some parts use; the work is FileUtils'.</summary>
    public static class FileSysUtils
    {
        /// <summary>Deletes the folder and all it holds; false when it can't.</summary>
        public static bool TryToDeleteDirectory(string dirPath)
        {
            return FileUtils.DeleteDirQuietly(dirPath, true);
        }

        /// <summary>Every file under the folder, its subfolders' included; null when it can't be read.</summary>
        public static List<FileInfo> ScanFolderFiles(string dirPath)
        {
            try
            {
                return new DirectoryInfo(dirPath).GetFiles("*", SearchOption.AllDirectories).ToList();
            }
            catch (System.Exception ex)
            {
                LogWrapper.Logger.Error("ScanFolderFiles " + dirPath + " failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>Deletes the folders under dirPath that hold no file, and dirPath itself when it ends up empty.</summary>
        public static void RemoveEmptyFolders(string dirPath)
        {
            foreach (string subDir in Directory.GetDirectories(dirPath))
                RemoveEmptyFolders(subDir);
            if (!Directory.EnumerateFileSystemEntries(dirPath).Any())
                FileUtils.DeleteDirQuietly(dirPath, false);
        }
    }
}
