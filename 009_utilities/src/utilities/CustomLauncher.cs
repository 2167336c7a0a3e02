using System.IO;

namespace utilities
{
    /// <summary>
    /// Checks the suite's own programs before they are launched.
    /// </summary>
    public static class CustomLauncher
    {
        /// <summary>
        /// True when the program exists and is Authenticode-signed by Torritix.
        /// </summary>
        public static bool IsCustomApplicationValid(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                Utils.Log.Error("IsCustomApplicationValid: " + filePath + " does not exist");
                return false;
            }
            return Utils.IsSignedByTorritix(filePath);
        }
    }
}
