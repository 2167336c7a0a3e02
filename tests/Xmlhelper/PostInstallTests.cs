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
        private static string CustomAction(string dir, string anyPlatform, string expireAfter = "<setting name='plugin.custom.installer.expireafter'>2099-01-01T00:00:00Z</setting>")
        {
            return Manifests.Write(Path.Combine(dir, "custom_action.xml"),
                "<action><platform name='any'>" + anyPlatform + expireAfter + "</platform>" +
                "<platform name='0A5C'><setting name='plugin.custom.installer.path'>tools/fix0a5c.exe</setting>" + expireAfter + "</platform></action>");
        }

        [Fact]
        public void CustomAction_IsReadForThePlatformAndItsUnsignedToolIsNotRun()
        {
            string dir = TestDirs.Create();
            string tool = Path.Combine(dir, "fix.exe");
            File.WriteAllText(tool, "#!/bin/sh\ntouch \"$0.ran\"\n");
            string md5 = Utils.GenerateMD5FromFile(tool);
            string file = CustomAction(dir,
                "<setting name='plugin.custom.installer.path'>tools/fix.exe</setting><setting name='plugin.custom.installer.signature'>" + md5 + "</setting>" +
                "<setting name='plugin.custom.installer.args'>/quiet</setting><setting name='plugin.custom.installer.maxruns'>2</setting>" +
                "<setting name='plugin.custom.installer.size'>22</setting><setting name='plugin.custom.installer.type'>exe</setting>");

            xmlhelper.Backend.ManifestConfig.PlatformID = "0B11";
            PostInstallConfig cfg = PostInstallConfig.InitFrom(file);
            Assert.Equal(new object[] { "tools/fix.exe", md5, "/quiet", 2u, 22L, "exe", new DateTime(2099, 1, 1) },
                new object[] { cfg.Path, cfg.Signature, cfg.Args, cfg.MaxRuns, cfg.PostInstallToolSize, cfg.Type, cfg.ExpireAfter });
            Assert.True(cfg.isValid());

            // Only a tool signed by Torritix runs; this one is not, so it is neither run nor counted.
            cfg.PostInstallToolLocalPath = tool;
            Assert.Equal(1, cfg.Run());
            Assert.False(File.Exists(tool + ".ran"));
            Assert.Equal(0u, UpdaterUtils.GetPostInstallerRunCount(md5));

            xmlhelper.Backend.ManifestConfig.PlatformID = "0A5C";
            Assert.Equal("tools/fix0a5c.exe", PostInstallConfig.InitFrom(file).Path);
        }

        [Fact]
        public void CustomAction_ExpiryAndRunLimitGates()
        {
            string dir = TestDirs.Create();
            const string signature = "sartests-run-limit";
            const string path = "<setting name='plugin.custom.installer.path'>fix.exe</setting>";
            xmlhelper.Backend.ManifestConfig.PlatformID = null;

            Assert.False(PostInstallConfig.InitFrom(CustomAction(dir, path, "<setting name='plugin.custom.installer.expireafter'>2001-01-01T00:00:00Z</setting>")).isValid());
            Assert.False(PostInstallConfig.InitFrom(CustomAction(dir, path, "")).isValid());
            Assert.False(PostInstallConfig.InitFrom(CustomAction(dir, "")).isValid());

            PostInstallConfig cfg = PostInstallConfig.InitFrom(CustomAction(dir, path + "<setting name='plugin.custom.installer.signature'>" + signature + "</setting>"));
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
