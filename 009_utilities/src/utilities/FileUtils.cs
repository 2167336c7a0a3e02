using System;
using System.IO;

namespace utilities
{
    /// <summary>
    /// File and folder operations that log a failure and report it as false instead of throwing.
    /// </summary>
    public static class FileUtils
    {
        public static bool CopyFileQuietly(string sourceFile, string destFile)
        {
            try
            {
                string destDir = Path.GetDirectoryName(Path.GetFullPath(destFile));
                Directory.CreateDirectory(destDir);
                File.Copy(sourceFile, destFile, true);
                return true;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(string.Format("CopyFileQuietly {0} -> {1} failed: {2}", sourceFile, destFile, ex.Message));
                return false;
            }
        }

        /// <summary>Deletes the file; true when it is gone afterwards.</summary>
        public static bool DeleteFileQuietly(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.SetAttributes(filePath, FileAttributes.Normal);
                    File.Delete(filePath);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(string.Format("DeleteFileQuietly {0} failed: {1}", filePath, ex.Message));
                return false;
            }
        }

        /// <summary>Deletes the folder (with its content when recursive); true when it is gone afterwards.</summary>
        public static bool DeleteDirQuietly(string dirPath, bool recursive)
        {
            try
            {
                if (Directory.Exists(dirPath))
                    Directory.Delete(dirPath, recursive);
                return true;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(string.Format("DeleteDirQuietly {0} failed: {1}", dirPath, ex.Message));
                return false;
            }
        }

        /// <summary>Creates the folder; with cleanExisting an existing folder is emptied first.</summary>
        public static bool CreateDirQuietly(string dirPath, bool cleanExisting)
        {
            try
            {
                if (cleanExisting && Directory.Exists(dirPath))
                    Directory.Delete(dirPath, true);
                Directory.CreateDirectory(dirPath);
                return true;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(string.Format("CreateDirQuietly {0} failed: {1}", dirPath, ex.Message));
                return false;
            }
        }

        /// <summary>The absolute form of a path, or null when the path is empty or not valid.</summary>
        public static string GetValidFullPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return null;
            try
            {
                return Path.GetFullPath(path);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Warn(string.Format("GetValidFullPath {0} is not valid: {1}", path, ex.Message));
                return null;
            }
        }

        /// <summary>True when path is a valid path; fullPath is its absolute form.</summary>
        public static bool IsValidPath(string path, out string fullPath)
        {
            fullPath = GetValidFullPath(path);
            return fullPath != null;
        }

        public static long GetFileLength(string filePath)
        {
            return new FileInfo(filePath).Length;
        }
    
        /// <summary>Moves the file, replacing the destination when it exists.</summary>
        public static void MoveFile(string sourceFile, string destFile)
        {
            if (File.Exists(destFile))
                File.Delete(destFile);
            File.Move(sourceFile, destFile);
        }
    }
}
