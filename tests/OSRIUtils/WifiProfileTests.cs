using System;
using System.IO;
using System.Linq;
using System.Text;
using OSRIUtils;
using utilities;
using Xunit;

namespace Tests.OSRIUtils
{
    public class WifiProfileTests
    {
        private const string Profile = "<?xml version='1.0'?><WLANProfile xmlns='http://www.microsoft.com/networking/WLAN/profile/v1'>" +
            "<name>Office</name><SSIDConfig><SSID><hex>4F6666696365</hex><name>Office</name></SSID></SSIDConfig>" +
            "<connectionType>ESS</connectionType><connectionMode>auto</connectionMode><MSM><security>" +
            "<authEncryption><authentication>WPA2PSK</authentication><encryption>AES</encryption><useOneX>false</useOneX></authEncryption>" +
            "<sharedKey><keyType>passPhrase</keyType><protected>false</protected><keyMaterial>s3cret!</keyMaterial></sharedKey>" +
            "</security></MSM></WLANProfile>";

        // What the side that writes the file does: the profile encrypted for the machine's service tag.
        private static string ProfileFile(string serviceTag)
        {
            byte[] keyAndIv = CryptographyUtils.PBKDF2GenerateHashValue(serviceTag, Encoding.UTF8.GetBytes(serviceTag + serviceTag), 1000, 48);
            byte[] data = CryptographyUtils.AES256_Encrypt(Encoding.UTF8.GetBytes(Profile), keyAndIv.Take(32).ToArray(), keyAndIv.Skip(32).ToArray());
            string path = Path.Combine(TestDirs.Create(), "wifi.json");
            File.WriteAllText(path, "{\"Data\":\"" + Convert.ToBase64String(data) + "\"}");
            return path;
        }

        [Fact]
        public void EncryptedProfileIsDecryptedAndParsed()
        {
            OSRIWifiUtil wifi = OSRIWifiUtil.Instance;
            Assert.True(wifi.GenDecryptedWifiProfile(ProfileFile("7QK2X93"), out string xml, "7qk2x93"));

            OSRIWifiUtil.WLANProfile profile = wifi.GenWlanProfileFromXml(xml);
            Assert.Equal("Office", profile.SSIDConfig.SSID.Name);
            Assert.Equal("auto", profile.ConnectionMode);
            Assert.Equal("WPA2PSK", profile.MSM.Security.AuthEncryption.Authentication);
            Assert.Equal("s3cret!", profile.MSM.Security.SharedKey.KeyMaterial);
        }

        [Fact]
        public void ProfileOfAnotherMachineOrBrokenXmlGivesNothing()
        {
            OSRIWifiUtil wifi = OSRIWifiUtil.Instance;
            Assert.False(wifi.GenDecryptedWifiProfile(ProfileFile("ABC1234"), out string xml, "7QK2X93"));
            Assert.Equal("", xml);
            Assert.False(wifi.GenDecryptedWifiProfile(Path.Combine(TestDirs.Create(), "missing.json"), out xml, "7QK2X93"));
            Assert.Null(wifi.GenWlanProfileFromXml("<WLANProfile>").Name);
        }
    }
}
