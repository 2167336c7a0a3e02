using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Deployer;
using Tests.PrisaRix;
using Tests.Xmlhelper;
using utilities;
using xmlhelper;
using xmlhelper.Result;
using Xunit;

namespace Tests.Deployer
{
    // Deployer.exe's work without its windows (WPF does not run here): Deploy on a download folder that the plug-in prepared.
    [Collection(Tests.Xmlhelper.BackendState.Name)]
    public class DeployTests
    {
        private static List<InstallResultInfo> DeployResult(string dl, out string retry)
        {
            Assert.True(new DeployResultWrapper().Parse(dl, out retry, out List<InstallResultInfo> results));
            return results;
        }

        // Manifests travel with the plan only when signed with the production key: Deploy installs nothing from this one.
        [Fact]
        public void ExecuteDeploy_RefusesAPlanWhoseManifestsAreNotSigned()
        {
            try
            {
                string dl = TestDirs.Create();
                UpdateSite.Plan(dl, out string marker);

                new Deploy(new[] { "Deployer.exe", dl, "-m" }).ExecuteDeploy();

                Assert.False(File.Exists(marker));
                Assert.Equal(InstallResultCode.FAIL_LACK_FILE, DeployResult(dl, out _).Single().ResultCode);
                Assert.Equal((int)InstallResultCode.FAIL_LACK_FILE, Environment.ExitCode);
            }
            finally
            {
                Environment.ExitCode = 0;
            }
        }

        // The Windows installers run only once their downloaded files match the MD5 of the (signed) manifest's content.
        [Fact]
        public void WindowsFiles_MustMatchTheManifestsMd5()
        {
            string dl = TestDirs.Create();
            string setup = Path.Combine(dl, "windows", "agent", "setup.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(setup));
            File.WriteAllText(setup, "setup");
            XmlNode windows = Utils.SelectSingleNode(Manifests.Content(UpdateSite.Windows(Utils.GenerateMD5FromFile(setup))), "windows");
            Assert.True(Backend.PartitionConfig.GetPartitionConfig(PartitionType.Windows).ParseAllSubFiles(windows, out List<BackendFileInfo> files, out _, out _));
            var plan = new XMLWrapper(dl);

            Assert.True(plan.AreWindowsFilesSignatureMatched(files));
            File.AppendAllText(setup, "# changed");
            Assert.False(plan.AreWindowsFilesSignatureMatched(files));
        }

        [Theory]
        [InlineData("")]
        [InlineData("/nonexistent/sartests")]
        [InlineData("/tmp -x")]
        public void WrongCommandLine_Throws(string commandLine)
        {
            string[] args = ("Deployer.exe " + commandLine).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Throws<WrongParameterException>(() => new Deploy(args));
        }
    }
}
