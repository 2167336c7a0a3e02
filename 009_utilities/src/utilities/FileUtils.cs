using System;
using System.IO;
using System.Linq;

namespace utilities
{
    /// <summary>
    /// File and folder operations that log a failure and report it as false instead of throwing.
    /// </summary>
    public static class FileUtils
    {
        public static bool CopyFileQuietly(string sourceFile, string destFile)
        {
            return CopyFile(sourceFile, destFile, true, true);
        }

        /// <summary>Copies the file (replacing it when overwrite, making its folder when createFolder); false on failure.</summary>
        public static bool CopyFile(string sourceFile, string destFile, bool overwrite, bool createFolder)
        {
            try
            {
                if (createFolder)
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destFile)));
                File.Copy(sourceFile, destFile, overwrite);
                return true;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(string.Format("CopyFile {0} -> {1} failed: {2}", sourceFile, destFile, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Copies the folder's files and subfolders into destDir (made when missing), replacing files, except the
        /// files whose paths relative to sourceDir are listed in excludedFiles ("Microsoft\Boot\BCD"); false on failure.
        /// </summary>
        public static bool CopyDirectory(string sourceDir, string destDir, System.Collections.Generic.IEnumerable<string> excludedFiles = null)
        {
            return CopyDirectory(sourceDir, destDir, excludedFiles?.ToArray(), true);
        }

        /// <summary>Copies the folder's files (and, when recursive, its subfolders) into destDir; false on failure.</summary>
        public static bool CopyDirectoryQuietly(string sourceDir, string destDir, bool recursive)
        {
            return CopyDirectory(sourceDir, destDir, null, recursive);
        }

        private static bool CopyDirectory(string sourceDir, string destDir, string[] excludedFiles, bool recursive)
        {
            try
            {
                var source = new DirectoryInfo(sourceDir);
                string root = source.FullName.TrimEnd(Path.DirectorySeparatorChar, '\\');
                var excluded = (excludedFiles ?? new string[0]).Select(f => f.Replace('/', '\\').Trim('\\'));
                foreach (FileInfo file in source.GetFiles("*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                {
                    string relative = file.FullName.Substring(root.Length + 1);
                    if (excluded.Contains(relative.Replace('/', '\\'), StringComparer.OrdinalIgnoreCase))
                        continue;
                    string target = Path.Combine(destDir, relative);
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(target)));
                    file.CopyTo(target, true);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(string.Format("CopyDirectory {0} -> {1} failed: {2}", sourceDir, destDir, ex.Message));
                return false;
            }
        }

        /// <summary>Makes a new empty folder with a unique name under baseDir; its path, or empty on failure.</summary>
        public static string CreateTempDirectory(string baseDir)
        {
            string dir = Path.Combine(baseDir, Path.GetRandomFileName());
            return CreateDirQuietly(dir, true) ? dir : string.Empty;
        }

        /// <summary>Deletes everything under rootDir except keepDir and what it holds; false when something stays.</summary>
        public static bool DeleteDirByScript(string rootDir, string keepDir)
        {
            string keep = Path.GetFullPath(keepDir).TrimEnd(Path.DirectorySeparatorChar);
            bool result = true;
            foreach (string entry in Directory.GetFileSystemEntries(rootDir))
            {
                string full = Path.GetFullPath(entry);
                if (string.Equals(full, keep, StringComparison.OrdinalIgnoreCase))
                    continue;
                if (keep.StartsWith(full + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    result &= DeleteDirByScript(full, keepDir);
                    continue;
                }
                result &= Directory.Exists(full) ? DeleteDirQuietly(full, true) : DeleteFileQuietly(full);
            }
            return result;
        }

        /// <summary>The bytes of the folder's files (with its subfolders' unless topDirectoryOnly); 0 when it is missing.</summary>
        public static long GetDirectorySize(DirectoryInfo directory, bool topDirectoryOnly)
        {
            if (!directory.Exists)
                return 0;
            return directory.GetFiles("*", topDirectoryOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories).Sum(f => f.Length);
        }

        /// <summary>A size for people to read: "512 B", "1.5 KB", "20 GB" (1024 based).</summary>
        public static string GetFileSizeDisplayName(long size)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double value = size;
            int unit = 0;
            while (Math.Abs(value) >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " " + units[unit];
        }

        /// <summary>The path of a Windows tool in the 64-bit system folder, also from a 32-bit process (Sysnative).</summary>
        public static string TranslatePathToSysDir(string fileName)
        {
            if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Sysnative", fileName);
            return Path.Combine(Environment.SystemDirectory, fileName);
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
        public static bool DeleteDirQuietly(string dirPath, bool recursive = true)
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
