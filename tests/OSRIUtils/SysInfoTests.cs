using System.IO;
using Microsoft.Win32;
using OSRIUtils;
using SoltaDor;
using Xunit;

namespace Tests.OSRIUtils
{
    public class SysInfoTests
    {
        [Fact]
        public void UsbKeyRecordsEachPlatformItRecovers()
        {
            TestMachine.StartFactory(); // platform id 0A5C
            string usbRoot = TestDirs.Create();
            string sysInfo = Path.Combine(usbRoot, @"OSRI\Config\systeminfo.xml");
            File.WriteAllText(sysInfo, "<systeminfo><BiosID>0x0B12h</BiosID><ServiceTag>ABC1234</ServiceTag></systeminfo>");
            var parser = OSRISysInfoManifestParser.Instance;

            using (RegistryKey control = Registry.LocalMachine.CreateSubKey(PartitionInfoMng.SOURCEDRIVE_SUBKEY))
            {
                Assert.False(parser.UpdateOsSysInfoFile("0C33"));          // no Service OS source drive
                control.SetValue(PartitionInfoMng.SOURCEDRIVE_VALUENAME, usbRoot);
                try
                {
                    Assert.True(parser.GetOSRISystemInfo().IsSameTo("0b12"));
                    Assert.False(parser.GetOSRISystemInfo().Support());       // made on another platform

                    Assert.True(parser.UpdateOsSysInfoFile());                 // this machine
                    Assert.True(parser.UpdateOsSysInfoFile("0x0c33"));
                    Assert.True(parser.UpdateOsSysInfoFile("0A5Ch"));          // already there
                    OSRISysInfo info = parser.GetOSRISystemInfo();
                    Assert.Equal("0A5C,0x0c33", info.AdditionalSupportedPlatforms);
                    Assert.Equal("ABC1234", info.ServiceTag);
                    Assert.True(info.Support());
                    Assert.True(info.Support("0C33"));
                    Assert.False(info.Support("0C3"));
                }
                finally
                {
                    control.DeleteValue(PartitionInfoMng.SOURCEDRIVE_VALUENAME);
                }
            }
        }
    }
}
