using System;
using System.IO;

namespace utilities
{
    /// <summary>Windows' protected folders that the suite writes into.</summary>
    public static class LinkHelper
    {
        /// <summary>
        /// Runs the action with the Recovery folder of the OS root (hidden and system) made a normal folder, then gives the
        /// folder its attributes back.
        /// </summary>
        public static void UnlockRecoveryToDoAction(string osRootPath, Action action)
        {
            var recovery = new DirectoryInfo(Path.Combine(osRootPath, "Recovery"));
            FileAttributes? attributes = recovery.Exists ? recovery.Attributes : (FileAttributes?)null;
            try
            {
                if (attributes.HasValue)
                    recovery.Attributes = FileAttributes.Directory;
                action();
            }
            finally
            {
                if (attributes.HasValue)
                    recovery.Attributes = attributes.Value;
            }
        }
    }
}
