using System;
using System.Collections.Generic;
using System.IO;
using Mailbox;
using utilities;
using Xunit;

namespace Tests.Mailbox
{
    /// <summary>
    /// The mailbox store as MainMailBox runs it (MainMailBox itself does not load under Mono): MailboxData with the
    /// values set, saved through a Storage in the JSON or protobuf format behind the signed header, loaded back.
    /// </summary>
    public class MailboxStoreTests
    {
        private static readonly TimeZoneInfo Berlin =
            TimeZoneInfo.CreateCustomTimeZone("W. Europe Standard Time", TimeSpan.FromHours(1), "Berlin", "W. Europe Standard Time");

        internal static MailboxData FilledMailbox()
        {
            TestMachine.StartFactory(); // MBoxCipher's machine key encrypts the passwords
            var data = new MailboxData();
            data.SetWinVersion(new WindowsVersionInfo("Windows 11 Pro", "6.3", "22631", "Professional", @"C:\Windows\system32",
                @"C:\Windows", "10", "0", "Windows 11 Pro"));
            data.SetTimeZone(Berlin);
            data.SetHostName("REPAIR-PC");
            data.SetLocale(1031);
            Assert.Equal(Results.Success, data.SetWindowsUsers(new List<WindowsUserSettings>
            {
                new WindowsUserSettings("S-1-5-21-100-1001", "Anna", "anna", UserRole.Admin, 1031, 1031, new WinAcctLocal("anna", "s3cret")),
            }));
            var proxy = new ProxyConfiguration(true, "proxy.lan", 3128, true, "proxyuser", "proxypass");
            Assert.Equal(Results.Success, data.SetIpv4Configurations(new List<IPV4Configuration>
            {
                new IPV4Configuration(false, Utils.ConvertMacStringToUInt64("00-1A-2B-3C-4D-5E"),
                    new List<uint> { Utils.ConvertIPv4StringToUInt32("192.168.1.1"), Utils.ConvertIPv4StringToUInt32("8.8.8.8") },
                    Utils.ConvertIPv4StringToUInt32("192.168.1.20"), Utils.ConvertIPv4StringToUInt32("255.255.255.0"),
                    Utils.ConvertIPv4StringToUInt32("192.168.1.1"), proxy),
            }));
            Assert.Equal(Results.Success, data.SetWifiNetworks(new List<WifiNetwork>
            {
                new WifiNetwork("HomeNet", "wifi-pass", WifiSecurity.WPAPSK, false, true),
            }));
            data.SetHasUserAcceptedEULAFlag(true);
            data.SetIsSAEulaAcceptedFlag(false);
            data.SetSOSRepairSessionID(7);
            data.SetSOSRepairStatus(SosRepairStatus.Failed);
            data.SetSOSRepairAttempts(2);
            data.SetSOSRepairTimeStamp(636000000000000000);
            data.SetLastPassedSOSRepairSessionID(5);
            data.SetRemoteLogRequestID("REQ-42");
            data.SetWarrantyEndDate("2027-05-01T00:00:00+00:00");
            return data;
        }

        /// <summary>The values that both formats hold.</summary>
        internal static void AssertCommonValues(IMailBox loaded)
        {
            Assert.Equal("22631", loaded.GetWinVersion().CurrentBuildNumber);
            Assert.Equal("Windows 11 Pro", loaded.GetWinVersion().OSName);
            Assert.Equal(Berlin.BaseUtcOffset, loaded.GetTimeZone().BaseUtcOffset);
            Assert.Equal("REPAIR-PC", loaded.GetHostName());
            Assert.Equal(1031, loaded.GetLocale());

            IPV4Configuration ip = Assert.Single(loaded.GetIpv4Configurations());
            Assert.False(ip.DHCP);
            Assert.Equal("192.168.1.20", Utils.ConvertUInt32ToIPv4String(ip.IP));
            Assert.Equal("255.255.255.0", Utils.ConvertUInt32ToIPv4String(ip.Mask));
            Assert.Equal("00-1A-2B-3C-4D-5E", Utils.ConvertUInt64ToMacString(ip.MacAddress));
            Assert.Equal(new[] { "192.168.1.1", "8.8.8.8" }, ip.DNSs.ConvertAll(Utils.ConvertUInt32ToIPv4String));

            WifiNetwork wifi = Assert.Single(loaded.GetWifiNetworks());
            Assert.Equal("HomeNet", wifi.SSID);
            Assert.Equal("wifi-pass", wifi.Password);
            Assert.Equal(WifiSecurity.WPAPSK, wifi.Security);
            Assert.False(wifi.AutoConnect);
            Assert.True(wifi.IsHidden);

            Assert.True(loaded.HasUserAcceptedEULA());
            Assert.False(loaded.IsSAEulaAccepted());
            Assert.Equal(7u, loaded.GetSOSRepairSessionID());
            Assert.Equal(SosRepairStatus.Failed, loaded.GetSOSRepairStatus());
            Assert.Equal(2u, loaded.GetSOSRepairAttempts());
            Assert.Equal(636000000000000000, loaded.GetSOSRepairTimeStamp());
            Assert.Equal(5u, loaded.GetLastPassedRepairSessionID());
            Assert.Equal("REQ-42", loaded.GetRemoteLogRequestID());
            Assert.Equal("2027-05-01T00:00:00+00:00", loaded.GetWarrantyEndDate());
        }

        private static Storage LocalFile(string path)
        {
            return MailboxProvider.CreateMailboxStorage(new LocalFileStorageDestination { FullFilePath = path });
        }

        [Fact]
        public void LocalFile_JsonMailboxSavesAndLoadsBack()
        {
            string path = Path.Combine(TestDirs.Create(), "mailbox.data");
            Assert.Equal(Results.Success, LocalFile(path).Save(FilledMailbox(), MailboxType.Json));
            Assert.StartsWith("json:1.0:", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(path), 0, 64));

            IMailBox loaded = LocalFile(path).Extract(out MailboxType format);

            Assert.Equal(MailboxType.Json, format);
            AssertCommonValues(loaded);
            WindowsUserSettings user = Assert.Single(loaded.GetWindowsUsers());
            Assert.Equal("S-1-5-21-100-1001", user.SID);
            Assert.Equal(UserRole.Admin, user.SOSRole);
            Assert.Equal("s3cret", ((WinAcctLocal)user.AccountInfo).Password);
            Assert.DoesNotContain("s3cret", File.ReadAllText(path));
        }

        [Fact]
        public void LocalFile_ProtobufMailboxSavesAndLoadsBack()
        {
            string path = Path.Combine(TestDirs.Create(), "mailbox.data");
            Assert.Equal(Results.Success, LocalFile(path).Save(FilledMailbox(), MailboxType.ProtoBuffer));

            IMailBox loaded = LocalFile(path).Extract(out MailboxType format);

            Assert.Equal(MailboxType.ProtoBuffer, format);
            AssertCommonValues(loaded);
            ProxyConfiguration proxy = Assert.Single(loaded.GetIpv4Configurations()).WiredProxy; // not in the JSON format
            Assert.Equal("proxy.lan", proxy.proxyName);
            Assert.Equal(3128, proxy.port);
            Assert.Equal("proxypass", proxy.passwd);
            Assert.DoesNotContain("wifi-pass", File.ReadAllText(path));

            Assert.Equal(Results.Success, LocalFile(path).Save(FilledMailbox(), MailboxType.ProtoBuffer, excludePrivateFields: true));
            Assert.Contains("proxyuser", File.ReadAllText(path));
            Assert.DoesNotContain("proxypass", File.ReadAllText(path));
        }

        [Fact]
        public void LocalFile_DataWhoseSignatureIsWrongIsRefused()
        {
            string path = Path.Combine(TestDirs.Create(), "mailbox.data");
            LocalFile(path).Save(FilledMailbox(), MailboxType.Json);
            byte[] bytes = File.ReadAllBytes(path);
            int hostName = System.Text.Encoding.ASCII.GetString(bytes).IndexOf("REPAIR-PC", StringComparison.Ordinal);
            bytes[hostName] = (byte)'X';
            File.WriteAllBytes(path, bytes);

            Assert.Null(LocalFile(path).Extract(out MailboxType format));
            Assert.Equal(MailboxType.Unknown, format);
        }

        [Fact]
        public void Storage_RefusesAHeaderOfANewerSecureNoAndFilesOverTheSizeLimit()
        {
            string path = Path.Combine(TestDirs.Create(), "mailbox.data");
            LocalFile(path).Save(FilledMailbox(), MailboxType.ProtoBuffer);
            byte[] bytes = File.ReadAllBytes(path);
            int secureNo = System.Text.Encoding.ASCII.GetString(bytes, 0, 64).TrimEnd('\0').Length - 1;
            bytes[secureNo] = (byte)'2';
            File.WriteAllBytes(path, bytes);
            Assert.Throws<InvalidSecureNoException>(() => LocalFile(path).Extract(out _));

            MailboxData big = FilledMailbox();
            big.SetRemoteLogRequestID(new string('r', 13 * 1024));
            Assert.Equal(Results.Overflow, LocalFile(Path.Combine(TestDirs.Create(), "big.data")).Save(big, MailboxType.Json));
        }

        [Fact]
        public void JsonExport_WithoutPrivateFieldsEmptiesPasswordsAndWorksWithoutUsers()
        {
            MailboxData data = FilledMailbox();
            var json = new JsonPersistableMailbox();
            json.ExcludePrivateFieldsFromSave(true);

            IMailBox loaded = new JsonPersistableMailbox().InitFromByteArray(json.AsByteArray(data));
            Assert.True(string.IsNullOrEmpty(((WinAcctLocal)Assert.Single(loaded.GetWindowsUsers()).AccountInfo).Password));
            Assert.Equal("s3cret", ((WinAcctLocal)Assert.Single(data.GetWindowsUsers()).AccountInfo).Password); // the mailbox itself keeps it

            data.SetWindowsUsers(new List<WindowsUserSettings>
            {
                new WindowsUserSettings("S-1-5-21-100-1002", "Ben", "ben", UserRole.User, 1031, 1031, new WinAcctMSA("ben@outlook.com", "42")),
            });
            WindowsUserSettings msaUser = Assert.Single(new JsonPersistableMailbox().InitFromByteArray(json.AsByteArray(data)).GetWindowsUsers());
            Assert.Equal("ben@outlook.com", ((WinAcctMSA)msaUser.AccountInfo).Email);

            data.SetWindowsUsers(null);
            Assert.Null(new JsonPersistableMailbox().InitFromByteArray(json.AsByteArray(data)).GetWindowsUsers());
        }
    }
}
