using System.Collections.Generic;
using System.IO;
using System.Linq;
using OSRIUtils;
using Xunit;

namespace Tests.OSRIUtils
{
    public class LocalManifestTests
    {
        [Fact]
        public void FolderManifestIsDumpedParsedAndListed()
        {
            string root = TestDirs.Create();
            OSRILocalManifestHelper helper = OSRILocalManifestHelper.Instance;
            var data = new OSRILocalManifestData
            {
                LocalOSList = new List<OSSets> { new OSSets { OS = "OS\\install.swm", Title = "Windows 11", Sha256 = "AB12", Size = "4096" } },
                LocalDriverList = new List<Drivers> { new Drivers { Driver = "drivers\\chipset.zip", Size = "10" } },
                LocalAppList = new List<Apps> { new Apps { APP = "apps\\sa.exe" }, new Apps { APP = "apps\\dup.exe" } },
            };
            string file = helper.GetCurrentWorkManifestFile(root);
            Assert.Equal(Path.Combine(root, "localManifests", "osri_local_manifest.xml"), file);

            Assert.True(helper.Dump(file, data));
            string xml = File.ReadAllText(file);
            Assert.Contains("<system>", xml);
            Assert.DoesNotContain("xmlns", xml);

            OSRILocalManifestData parsed = helper.GetLocalManifestData(root);
            Assert.Equal("Windows 11", parsed.LocalOSList.Single().Title);
            Assert.Equal("4096", parsed.LocalOSList.Single().Size);
            Assert.Equal(new[] { "apps\\sa.exe", "apps\\dup.exe", "drivers\\chipset.zip", "OS\\install.swm" }, helper.ParseDataToFileList(root));

            Assert.Empty(helper.ParseDataToFileList(Path.Combine(root, "missing")));
            Assert.Null(helper.ParseFileToManifestData(Path.Combine(root, "missing.xml")));
            Assert.False(helper.Dump(" ", data));
        }
    }
}
