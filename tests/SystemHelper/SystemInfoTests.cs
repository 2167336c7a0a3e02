using SystemHelper;
using Xunit;

namespace Tests.SystemHelper
{
    public class SystemInfoTests
    {
        [Fact]
        public void FactorySystemInfo_ReadsIdentityFromTheSmbiosTable()
        {
            SystemHelperFactory factory = TestMachine.StartFactory();

            Assert.Equal(TestMachine.ServiceTag, factory.SystemInfo.GetServiceTag());
            Assert.Equal(TestMachine.MotherboardPPID, factory.SystemInfo.GetMotherboardPPID());
            Assert.Equal(TestMachine.PlatformId, factory.SystemInfo.GetBiosPlatformID());
            Assert.Equal(TestMachine.BiosVersion, factory.SystemInfo.GetBiosVersion());
            Assert.True(factory.SystemInfo.GetHEVCFlag());
            Assert.False(factory.SystemInfo.WMIDACmdSupported());
        }

        [Fact]
        public void SMBiosReader_FindsDATokensAndMissesUnknownOnes()
        {
            SystemHelperFactory factory = TestMachine.StartFactory();

            SMBiosDAToken? token = factory.SMBiosReader.GetDATokenInstance(TestMachine.ExcaliburTokenId);
            Assert.True(token.HasValue);
            Assert.Equal(0x0200, token.Value.TokenValue);
            Assert.Null(factory.SMBiosReader.GetDATokenInstance(DAToken.BiosConnectEnabled));
        }
    }
}
