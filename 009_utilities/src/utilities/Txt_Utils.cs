using System;
using System.IO;

namespace utilities
{
    /// <summary>Text files.</summary>
    public static class Txt_Utils
    {
        /// <summary>Deletes the file when it is there; false when it can't be deleted.</summary>
        public static bool DeleteTxt(string path) => FileUtils.DeleteFileQuietly(path);

        /// <summary>Appends the text as a line to the file (made, with its folder, when missing); false when it can't.</summary>
        public static bool WriteToTxt(string path, string text)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                File.AppendAllText(path, text + Environment.NewLine);
                return true;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("WriteToTxt " + path + " failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>Writes the text to the file, replacing it; false when it can't.</summary>
        public static bool WriteToFile(string path, string text)
        {
            try
            {
                File.WriteAllText(path, text);
                return true;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("WriteToFile " + path + " failed: " + ex.Message);
                return false;
            }
        }
    }
}
