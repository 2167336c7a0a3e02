using System;
using System.IO;
using Microsoft.Win32;
using utilities;
using Xunit;
using PostInstallConfig = xmlhelper.Common.PostInstallConfig;

namespace Tests.Xmlhelper
{
    [Collection(BackendState.Name)]
    public class PostInstallTests
    {
        // custom_action.xml is read only when signed with the production key; its settings are then PostInstallConfig's.
        [Fact]
        public void CustomAction_AnUnsignedFileAndAnUnsignedToolAreRefused()
        {
            string dir = TestDirs.Create();
            string tool = Path.Combine(dir, "fix.exe");
            File.WriteAllText(tool, "#!/bin/sh\ntouch \"$0.ran\"\n");
            string md5 = Utils.GenerateMD5FromFile(tool);
            xmlhelper.Backend.ManifestConfig.PlatformID = "0A5C";
            Assert.Null(PostInstallConfig.InitFrom(Manifests.Write(Path.Combine(dir, "custom_action.xml"),
                "<action><platform name='any'><setting name='plugin.custom.installer.path'>tools/fix.exe</setting></platform></action>")));

            // Only a tool that Windows' trust check accepts and that is signed by Torritix runs; this one is not, so it is neither run nor counted.
            var cfg = new PostInstallConfig { Path = "tools/fix.exe", Signature = md5, MaxRuns = 2, ExpireAfter = new DateTime(2099, 1, 1), PostInstallToolLocalPath = tool };
            Assert.True(cfg.isValid());
            Assert.Equal(1, cfg.Run());
            Assert.False(File.Exists(tool + ".ran"));
            Assert.Equal(0u, UpdaterUtils.GetPostInstallerRunCount(md5));
        }

        [Fact]
        public void CustomAction_ExpiryAndRunLimitGates()
        {
            const string signature = "sartests-run-limit";
            DateTime future = new DateTime(2099, 1, 1);

            Assert.False(new PostInstallConfig { Path = "fix.exe", ExpireAfter = new DateTime(2001, 1, 1) }.isValid());
            Assert.False(new PostInstallConfig { Path = "fix.exe" }.isValid());
            Assert.False(new PostInstallConfig { ExpireAfter = future }.isValid());

            var cfg = new PostInstallConfig { Path = "fix.exe", Signature = signature, ExpireAfter = future };
            Assert.True(cfg.isValid());
            UpdaterUtils.SetPostInstallerRunCount(signature, 1);
            bool validAfterOneRun = cfg.isValid();
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                .OpenSubKey(@"SOFTWARE\TORRITIX\SARemediation\Plugin\PostInstaller", true))
                key.DeleteValue(signature);
            Assert.False(validAfterOneRun);
        }
    }
}
