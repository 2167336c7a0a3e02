using System;
using System.Collections.Generic;
using System.Text;
using CryptoUtilities;
using SOSCore;
using Xunit;

namespace Tests.SOSCore
{
    /// <summary>
    /// The BIOS-Connect record (UEFI variable BcInfo: key=value lines, NUL-terminated) that the cloud Service OS reads
    /// to join the Wi-Fi network the BIOS used.
    /// </summary>
    public class BCTranslatorTests
    {
        private static string B64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        [Fact]
        public void BcInfo_GivesTheBiosConnectWifiNetwork()
        {
            byte[] bcInfo = Encoding.ASCII.GetBytes("network.ssid=" + B64("Café Net") + "\nnetwork.passphrase=" + B64("p@ss word") +
                "\nnetwork.type=WPA\nboot.url={base64}" + B64("https://127.0.0.1/sos") + "\n\0");

            Dictionary<string, string> settings = BCTranslator.parseBcInfo(bcInfo);
            BCNetwork network = BCTranslator.extractNetwork(settings);

            Assert.Equal("https://127.0.0.1/sos", settings["boot.url"]);
            Assert.Equal("Café Net", network.SSID);
            Assert.Equal("p@ss word", CryptoUtils.SecureStringToString(network.Passphrase));
            Assert.Equal("WPA", network.Type);

            // a record that fills the whole variable has no NUL at its end
            Assert.Equal("OPEN", BCTranslator.extractNetwork(BCTranslator.parseBcInfo(Encoding.ASCII.GetBytes("network.ssid=" + B64("Net") + "\nnetwork.type=OPEN"))).Type);
        }

        [Fact]
        public void BcInfo_WithoutAnSsidOrWithBadBase64GivesNoNetwork()
        {
            Assert.Null(BCTranslator.parseBcInfo(new byte[0]));
            Assert.Null(BCTranslator.extractNetwork(BCTranslator.parseBcInfo(Encoding.ASCII.GetBytes("network.type=OPEN\n\0"))));
            Assert.Null(BCTranslator.extractNetwork(BCTranslator.parseBcInfo(Encoding.ASCII.GetBytes("network.ssid=not base64!\n\0"))));
        }
    }
}
