/*
 * Maps relative paths under the product's Program Files and ProgramData folders to absolute local
 * paths. The static fields work out each folder, its drive root, and the folder path with that
 * root removed. IsVaildMainOSFile accepts a relative path that starts with one of those root-less
 * prefixes, and GetLocalFullPath puts the full folder back in place of the prefix.
 */
using System;
using System.IO;

namespace utilities
{
    public class MainOSPartition
    {
        private static readonly string EXCALIBUR_TORRITIX_NAME = "Torritix";
        /// <summary>
        /// Requires the ProgramW6432 environment variable; if it is unset, Path.Combine receives
        /// null and type initialization throws.
        /// </summary>
        private static readonly string EXCALIBUR_PROGRAMFILES_FOLDER = Path.Combine(Environment.GetEnvironmentVariable("ProgramW6432"), EXCALIBUR_TORRITIX_NAME);
        private static readonly string EXCALIBUR_PROMGRAMDATA_FOLDER = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), EXCALIBUR_TORRITIX_NAME);
        /// <summary>
        /// A fixed English form, matched alongside the folder name read from the environment.
        /// </summary>
        private static readonly string EXCALIBUR_PROGRAMFILES_EN_NAME = string.Format("{0}{1}{2}", "Program Files", Path.DirectorySeparatorChar, EXCALIBUR_TORRITIX_NAME);
        /// <summary>
        /// Root is the drive root, e.g. "C:\" for "C:\Program Files\Torritix".
        /// </summary>
        private static readonly string EXCALIBUR_PROGRAMFILES_ROOT = new DirectoryInfo(EXCALIBUR_PROGRAMFILES_FOLDER).Root.ToString();
        private static readonly string EXCALIBUR_PROMGRAMDATA_ROOT = new DirectoryInfo(EXCALIBUR_PROMGRAMDATA_FOLDER).Root.ToString();
        /// <summary>
        /// Removing the root leaves the relative prefix, e.g. "Program Files\Torritix".
        /// </summary>
        private static readonly string EXCALIBUR_PROGRAMFILES_NAME = EXCALIBUR_PROGRAMFILES_FOLDER.Replace(EXCALIBUR_PROGRAMFILES_ROOT, string.Empty);
        private static readonly string EXCALIBUR_PROMGRAMDATA_NAME = EXCALIBUR_PROMGRAMDATA_FOLDER.Replace(EXCALIBUR_PROMGRAMDATA_ROOT, string.Empty);

        public static bool IsVaildMainOSFile(string target)
        {
            // Matching is case-insensitive under the current culture; a null target throws.
            if (!target.StartsWith(EXCALIBUR_PROGRAMFILES_NAME, StringComparison.CurrentCultureIgnoreCase) && 
                !target.StartsWith(EXCALIBUR_PROGRAMFILES_EN_NAME, StringComparison.CurrentCultureIgnoreCase) && 
               !target.StartsWith(EXCALIBUR_PROMGRAMDATA_NAME, StringComparison.CurrentCultureIgnoreCase))
            {
                return false;
            }

            return true;
        }

        public static string GetLocalFullPath(string target)
        {
            if (target.StartsWith(EXCALIBUR_PROMGRAMDATA_NAME, StringComparison.CurrentCultureIgnoreCase))
            {
                // Example: "ProgramData\Torritix\logs\a.txt" becomes "\logs\a.txt", then
                // "logs\a.txt", then "C:\ProgramData\Torritix\logs\a.txt".
                target = target.Replace(EXCALIBUR_PROMGRAMDATA_NAME, string.Empty);
                // A leading separator would make Path.Combine treat the rest as rooted and drop
                // the folder, so one separator is removed.
                if (target.StartsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    target = target.Substring(1);
                }

                target = Path.Combine(EXCALIBUR_PROMGRAMDATA_FOLDER, target);
            }
            else
            {
                // Every path not under ProgramData lands here, including one IsVaildMainOSFile
                // would reject. In that case nothing is replaced and the whole target is placed
                // under the Program Files folder.
                target = target.Replace(EXCALIBUR_PROGRAMFILES_NAME, string.Empty).Replace(EXCALIBUR_PROGRAMFILES_EN_NAME, string.Empty);
                if (target.StartsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    target = target.Substring(1);
                }

                target = Path.Combine(EXCALIBUR_PROGRAMFILES_FOLDER, target);
            }

            return target;
        }
    }
}
