using System.IO;
using Xunit;

namespace Tests.LogWrapper
{
    [Collection("Process-wide logger and settings")]
    public class LoggerTests
    {
        [Fact]
        public void InitAppLog_WritesInfoAndErrorLinesToTheLogFile()
        {
            string root = TestDirs.Create();
            Assert.True(global::LogWrapper.Logger.InitAppLog("test.log", root));
            global::LogWrapper.Logger.Info("hello {0}", 42);
            global::LogWrapper.Logger.Error("it failed: {0}", "disk");

            string text = TestDirs.ReadShared(Path.Combine(root, "logs", "test.log"));
            Assert.Contains("INFO", text);
            Assert.Contains("hello 42", text);
            Assert.Contains("ERROR", text);
            Assert.Contains("it failed: disk", text);
        }
    }
}
