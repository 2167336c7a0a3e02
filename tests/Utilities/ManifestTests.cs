using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using utilities;
using Xunit;

namespace Tests.Utilities
{
    [Collection(Tests.Xmlhelper.BackendState.Name)] // the local base-SOS manifest is shared with the update-plug-in tests
    public class ManifestTests
    {
        [Fact]
        public void ManifestDumper_ListsFilesWithHashesSizesAndTheBaseSosVersion()
        {
            string src = TestDirs.Create();
            File.WriteAllText(Path.Combine(src, "abc.txt"), "abc");
            Directory.CreateDirectory(Path.Combine(src, "sources"));
            File.WriteAllText(Path.Combine(src, "sources", "sos.wim"), "abc");
            using (RegistryKey sos = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                .CreateSubKey(DorviNor.RegistryContents.SOS_HKLM_Regsitry_Entry))
                sos.SetValue(DorviNor.RegistryContents.SOSVersion, "1.4.0.27");

            ManifestDumper.dump_dellsupport(src);
            ManifestDumper.dump_basesos(src);
            string dellSupport = File.ReadAllText(DorviNor.MainOSContents.GetPartLocalManPath("DELLSUPPORT"));
            string baseSos = File.ReadAllText(DorviNor.MainOSContents.GetPartLocalManPath("BASESOS"));
            File.Delete(DorviNor.MainOSContents.GetPartLocalManPath("DELLSUPPORT"));
            File.Delete(DorviNor.MainOSContents.GetPartLocalManPath("BASESOS"));

            XElement md5Node = XDocument.Parse(dellSupport).Root.Element("filenode");
            Assert.Equal("/abc.txt", md5Node.Element("target_path").Value);
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", md5Node.Element("md5").Value);
            Assert.Equal("3", md5Node.Element("size").Value);

            XElement version = XDocument.Parse(baseSos).Root;
            Assert.Equal("1.4.0.27", version.Attribute("sosversion").Value);
            XElement shaNode = version.Element("localfiles").Elements("filenode").Single();
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", shaNode.Element("sha2").Value);
        }
    }
}
