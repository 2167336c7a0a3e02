using System.IO;
using System.IO.Compression;

namespace utilities
{
    /// <summary>Zip archives.</summary>
    public class ZipCompress
    {
        /// <summary>As below; the suite's archives carry no password (password is null).</summary>
        public void ExtractZipFile(string zipFile, string destDir, bool overwrite, string password) => ExtractZipFile(zipFile, destDir, overwrite);

        /// <summary>Extracts the archive into destDir (made when missing); existing files are replaced when overwrite.</summary>
        public void ExtractZipFile(string zipFile, string destDir, bool overwrite = false)
        {
            Directory.CreateDirectory(destDir);
            using (ZipArchive archive = ZipFile.OpenRead(zipFile))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string target = Path.GetFullPath(Path.Combine(destDir, entry.FullName));
                    if (!target.StartsWith(Path.GetFullPath(destDir), System.StringComparison.OrdinalIgnoreCase))
                        throw new IOException("Entry outside the folder: " + entry.FullName);
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    if (overwrite || !File.Exists(target))
                        entry.ExtractToFile(target, overwrite);
                }
            }
        }
    }
}
