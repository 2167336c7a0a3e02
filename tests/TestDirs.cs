using System;
using System.IO;

namespace Tests
{
    /// <summary>Scratch folders and shared reads for the tests.</summary>
    internal static class TestDirs
    {
        public static string Create()
        {
            string dir = Path.Combine(Path.GetTempPath(), "sartests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string ReadShared(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}
