using System.Collections.Generic;
using System.IO;
using System.Reflection;
using OSRIUtils;
using Xunit;

namespace Tests.OSRIUtils
{
    public class AuditStatusTests
    {
        // On Windows the file is <system drive>\torritix\audit\status.json; Mono has no system folder, so the test
        // points the adapter at a scratch folder of that shape.
        private static string UseScratchStatusFile()
        {
            string path = Path.Combine(TestDirs.Create(), "torritix\\audit", "status.json");
            typeof(AuditInstallerAdadpter).GetField("s_statusDataPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, path);
            return path;
        }

        [Fact]
        public void StatusFileIsInitialisedUpdatedReadAndRemoved()
        {
            string path = UseScratchStatusFile();
            Assert.Equal(AuditInstllationStatus.Unstarted, AuditInstallerAdadpter.GetCurrentStatus(out _, out _));

            Assert.True(AuditInstallerAdadpter.InitializeStatusData(new List<InstallationResult>
            {
                new InstallationResult(0, new List<InstallationInfo> { new InstallationInfo("Launch Audit") }),
                new InstallationResult(1, new List<InstallationInfo> { new InstallationInfo("SupportAssist", 0), new InstallationInfo("Drivers", 1) }),
            }));
            Assert.Contains("\"CurrentInstallerIndex\": 0", File.ReadAllText(path));

            var adapter = new AuditInstallerAdadpter();
            Assert.True(adapter.UpdateInstallationStatus(-1, true, "launch audit", out _));      // by name: installer 0 is done
            Assert.True(adapter.UpdateInstallationStatus(1, false, null, out _));                 // by inner index: 1 of 2 known

            Assert.Equal(AuditInstllationStatus.Succeed, AuditInstallerAdadpter.GetCurrentStatus(out AuditInstallerStatusDatum data, out string error));
            Assert.Equal("", error);
            Assert.Equal(1, data.CurrentInstallerIndex);
            Assert.Equal(new bool?[] { true }, data.InstallationResults[0].Results.ConvertAll(r => r.Result));
            Assert.Equal(new bool?[] { null, false }, data.InstallationResults[1].Results.ConvertAll(r => r.Result));

            Assert.True(adapter.UpdateInstallationStatus(0, true, null, out _));
            AuditInstallerAdadpter.GetCurrentStatus(out data, out _);
            Assert.Equal(2, data.CurrentInstallerIndex);
            Assert.False(adapter.UpdateInstallationStatus(0, true, null, out _));                 // past the last installer

            AuditInstallerAdadpter.RemoveStatusData();
            Assert.False(File.Exists(path));
            Assert.False(adapter.UpdateInstallationStatus(0, true, null, out error));
            Assert.Equal("Installation has not been started yet.", error);
        }

        [Fact]
        public void UnreadableStatusFileIsAFailure()
        {
            string path = UseScratchStatusFile();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "{ not json");
            Assert.Equal(AuditInstllationStatus.Failed, AuditInstallerAdadpter.GetCurrentStatus(out _, out string error));
            Assert.Equal("Error occured when reading audit installer status data", error);
        }
    }
}
