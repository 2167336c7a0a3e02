using System;
using global::Mailbox;
using Xunit;
using Proto = MailboxProtobuf;

namespace Tests.Mailbox
{
    /// <summary>The flash side of the mailbox: its protobuf messages (mailbox.proto) and the BIOS bridge.</summary>
    public class FlashTests
    {
        [Fact]
        public void ProtobufMessages_FollowTheSchemaAndRefuseMissingRequiredFields()
        {
            // field 1 (shouldUseDHCP) = 1, field 6 (DNS) packed: tag 0x32, length 2, values 1 and 2
            byte[] ipv4 = Proto.IPV4Configuration.CreateBuilder().SetShouldUseDHCP(true).AddRangeDNS(new uint[] { 1, 2 }).Build().ToByteArray();
            Assert.Equal(new byte[] { 0x08, 0x01, 0x32, 0x02, 0x01, 0x02 }, ipv4);

            Proto.WifiNetwork wifi = new Proto.WifiNetwork.Builder().MergeFrom(new byte[] { 0x0A, 0x01, (byte)'x' }).Build();
            Assert.True(wifi.AutoConnect);
            Assert.False(wifi.IsHidden);
            Assert.Equal(0, wifi.Password.Length);

            Assert.Throws<Google.ProtocolBuffers.UninitializedMessageException>(() => Proto.WifiNetwork.CreateBuilder().Build());
            var persistable = new GProtoBufferPersistableMailbox();
            Assert.Null(persistable.InitFromByteArray(new byte[] { 0x12, 0x00 })); // netConfig only, no mainOSProfile
            Assert.Null(persistable.InitFromByteArray(new byte[] { 0xFF, 0xFF, 0xFF }));

            // what a mailbox holding only its required fields reads as: the schema's defaults
            byte[] winVersion = { 0x0A, 0x01, (byte)'W', 0x12, 0x01, (byte)'6', 0x1A, 0x01, (byte)'1' };
            byte[] profile = Concat(new byte[] { 0x0A, (byte)winVersion.Length }, winVersion, new byte[] { 0x12, 0x02, 0x0A, 0x00 });
            IMailBox minimal = persistable.InitFromByteArray(Concat(new byte[] { 0x0A, (byte)profile.Length }, profile, new byte[] { 0x12, 0x00 }));
            Assert.Equal(1033, minimal.GetLocale());
            Assert.True(minimal.IsSAEulaAccepted());
            Assert.False(minimal.HasUserAcceptedEULA());
            Assert.Equal("https://support.dell.com/supportassist/webconsole", minimal.GetWebPortalURL());
            Assert.Equal(SosRepairStatus.Notstarted, minimal.GetSOSRepairStatus());
        }

        [Fact]
        public void DiagDriverBridge_ReadsTheMachineFromSmbiosAndFindsNoBiosInterface()
        {
            TestMachine.StartFactory();
            DiagDriverBridge bridge = DiagDriverBridge.Instance;

            Assert.True(bridge.IsExcaliburCapableBIOS); // DA token 0x800F
            Assert.Equal(TestMachine.ServiceTag, bridge.GetServiceTag());
            Assert.Equal(TestMachine.MotherboardPPID, bridge.GetMotherboardPPID());
            Assert.Equal(TestMachine.PlatformId, bridge.GetSystemID());
            Assert.Equal(TestMachine.BiosVersion, bridge.GetBiosVersion());

            // the BIOS's WMI interface does not answer here
            Assert.False(bridge.IsSosEnabled());
            Assert.Equal(DiagDriverBridge.BiosCapsLevel.UnsupportedPrebootFlows, bridge.GetBiosCapsLevel());
            Assert.False(bridge.GetMailboxSize(out int size));
            Assert.False(bridge.TryDumpMailboxToFlash(new byte[] { 1 }));
            Assert.Equal(Results.Failure, MailboxProvider.CreateMailboxStorage(new FlashStorageDestination()).Save(MailboxStoreTests.FilledMailbox()));
        }

        private static byte[] Concat(params byte[][] parts)
        {
            byte[] all = new byte[0];
            foreach (byte[] part in parts)
            {
                int at = all.Length;
                Array.Resize(ref all, at + part.Length);
                part.CopyTo(all, at);
            }
            return all;
        }
    }
}
