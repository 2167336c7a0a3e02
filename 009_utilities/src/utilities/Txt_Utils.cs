using System;
using System.IO;

namespace utilities
{
    /// <summary>Text files.</summary>
    public static class Txt_Utils
    {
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
