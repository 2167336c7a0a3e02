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
    }
}
