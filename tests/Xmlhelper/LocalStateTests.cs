using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using DorviNor;
using xmlhelper;
using Xunit;

namespace Tests.Xmlhelper
{
    public class LocalStateTests
    {
        [Fact]
        public void LocalManifest_TellsWhichBackendFilesAreAlreadyThere()
        {
            // The ESP's local manifest as ManifestDumper writes it after an install.
            Local.ManifestConfig config = Local.ManifestConfig.GetManifestConfig(PartitionType.ESP);
            var doc = new XmlDocument();
            doc.LoadXml("<localfiles><filenode><target_path>/EFI/boot.efi</target_path><md5>900150983CD24FB0D6963F7D28E17F72</md5><size>3</size></filenode></localfiles>");

            Assert.True(config.ParseAllSubFiles(doc.GetElementsByTagName(config.XmlRootNodeTag)[0], out List<LocalFileInfo> local));
            LocalFileInfo boot = local.Single();
            var same = new BackendFileInfo(new FullFileInfo("EFI\\boot.efi", "900150983cd24fb0d6963f7d28e17f72", "sos/boot.efi", null));
            var changed = new BackendFileInfo(new FullFileInfo("\\EFI\\boot.efi", "00", "sos/boot.efi", null));
            var other = new BackendFileInfo(new FullFileInfo("EFI\\other.efi", "900150983CD24FB0D6963F7D28E17F72", "sos/other.efi", null));
            Assert.True(boot.isSameFile(same));
            Assert.True(boot.hasSameFileName(changed));
            Assert.False(boot.isSameFile(changed));
            Assert.False(boot.hasSameFileName(other));
            string dl = TestDirs.Create();
            Assert.Equal(Path.Combine(dl, "SOS", "ESP", "EFI", "boot.efi"),
                Local.LocalFolderConfig.FindLocalFolderConfig(PartitionType.ESP).GetLocalSavedFileFullPath(dl, "EFI\\boot.efi"));
        }

        [Fact]
        public void DriverManifest_KeepsTheLatestMd5OfEachInjectedDriver()
        {
            // Its Windows path: Mono writes it under the name with backslashes and reads it from the one with folders.
            string path = MainOSContents.GetPartLocalManPath(MainOSContents.PartLabel_SOSDRV);
            try
            {
                SOSDrvManifest.UpdateManifest(new List<DriverFileInfo> { new DriverFileInfo("x.sys", "01"), new DriverFileInfo("y.sys", "02") });
                TestDirs.WriteWindowsPath(path, File.ReadAllText(path));
                SOSDrvManifest.UpdateManifest(new List<DriverFileInfo> { new DriverFileInfo("y.sys", "03") });
                TestDirs.WriteWindowsPath(path, File.ReadAllText(path));
                SOSDrvManifest.GetDrvInfoList(out List<DriverFileInfo> drivers);

                Assert.Equal(new[] { "x.sys:01", "y.sys:03" }, drivers.Select(d => d.FileName + ":" + d.MD5));
                Assert.True(drivers[1].IsMatched("y.sys", "03"));
            }
            finally
            {
                TestDirs.DeleteWindowsPath(path);
            }
        }
    }
}
