using utilities;
using Xunit;

namespace Tests.Utilities
{
    public class AppSessionTests
    {
        [Fact]
        public void AppSessionManager_KeepsSessionIdsAcrossInstances()
        {
            string dir = TestDirs.Create();
            var first = new AppSessionManager();
            first.Initialize(dir);
            string id = first.GetApplicationSessionId("OSRecoveryTool");
            first.SaveSessionData();

            var second = new AppSessionManager();
            second.Initialize(dir);

            Assert.Matches("^[0-9A-F]{32}$", id);
            Assert.Equal(id, second.GetApplicationSessionId("OSRecoveryTool"));
            Assert.NotEqual(id, second.GetApplicationSessionId("OSRecoveryTool", forceCreateNewId: true));
            Assert.NotEqual(id, second.GetApplicationSessionId("Deployer"));
        }
    }
}
