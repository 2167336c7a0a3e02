using System;
using System.IO;

namespace Tests
{
    /// <summary>Scratch folders, settings files and shared reads for the tests.</summary>
    internal static class TestDirs
    {
        public static string Create()
        {
            string dir = Path.Combine(Path.GetTempPath(), "sartests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Writes a file whose Windows path holds backslashes. Mono's File.Exists takes them as part of the name,
        /// while its XML readers (XDocument.Load, XmlDocument.Load) turn them into folders: the file is written at both.
        /// </summary>
        public static void WriteWindowsPath(string path, string text)
        {
            foreach (string target in new[] { path, path.Replace('\\', '/') })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.WriteAllText(target, text);
            }
        }

        /// <summary>Deletes both files that WriteWindowsPath writes.</summary>
        public static void DeleteWindowsPath(string path)
        {
            File.Delete(path);
            File.Delete(path.Replace('\\', '/'));
        }

        /// <summary>The Windows settings file (sys_settings_win.xml) under the common application data folder.</summary>
        public static string SysWinSettingsPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DorviNor.MainOSContents.SystemWinSettings);

        /// <summary>The text of a settings file (sys_settings_*.xml): the settings inside its signature envelope.</summary>
        public static string SettingsFile(string settings) =>
            "<Signature xmlns=\"http://www.w3.org/2000/09/xmldsig#\"><Object Id=\"WindowsManifest\"><settings>"
            + settings + "</settings></Object></Signature>";

        public static string ReadShared(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}
