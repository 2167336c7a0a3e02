using System;
using Jallero.DiskMgmt;
using Xunit;

namespace Tests.JalleroDiskMgmt
{
    public class StatusAndSelfTestTests
    {
        [Fact]
        public void EngineStatusCodes_MapToTheirNamesAndDescriptions()
        {
            Assert.Equal(DiskMgmtOperationStatus.SERR_NORESTARTLOG, 0x00012001u.ErrorFromStatus());
            Assert.Equal("Operation require restart for completion", DiskMgmtOperationStatus.SERR_NEEDRESTART.ToDescriptionString());
            Assert.Equal(string.Empty, 0x00C0FFEEu.ErrorFromStatus().ToDescriptionString());
        }

        [Fact]
        public void MarshallingSelfTest_RunsItsManagedPartAndStopsAtTheNativeEngine()
        {
            Assert.Equal(0, HdmnativeSelftest.TestStringsArrayToByteArray());
            Assert.Throws<DllNotFoundException>(() => HdmnativeSelftest.TestDiskInfo());
        }
    }
}
