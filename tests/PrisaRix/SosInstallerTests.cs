using System;
using System.Collections.Generic;
using System.IO;
using DorviNor;
using Microsoft.Win32;
using PrisaRix;
using utilities;
using xmlhelper;
using xmlhelper.Result;
using Xunit;

namespace Tests.PrisaRix
{
    [Collection(Tests.Xmlhelper.BackendState.Name)]
    public class SosInstallerTests : IDisposable
    {
        public void Dispose() => UpdateSite.Restore();

        private static sosinstaller.InstallEntry Entry(string dir, string partition, string dest, string text, string md5 = null)
        {
            string src = Path.Combine(dir, Guid.NewGuid().ToString("N"));
            File.WriteAllText(src, text);
            return new sosinstaller.InstallEntry(partition, src, dest, md5 ?? Utils.GenerateMD5FromFile(src), false);
        }

        private static InstallResultInfo Result(string dir)
        {
            Assert.True(new InstallResultWrapper().Parse(dir, out InstallResultInfo result));
            return result;
        }

        [Fact]
        public void Start_InstallsTheMainOSFilesSetsTheEnablerAndWritesTheResult()
        {
            UpdateSite.Prepare();
            string dir = TestDirs.Create();
            string dest = "Program Files/Torritix/SARemediation/sartests/" + Guid.NewGuid().ToString("N") + "/readme.txt";

            Assert.True(sosinstaller.start(new[] { Entry(dir, "MainOS", dest, "new") }, Path.Combine(dir, "install_result.xml")));

            Assert.Equal("new", File.ReadAllText(Path.Combine(UpdateSite.ProgramFiles, "Torritix", dest.Substring("Program Files/Torritix/".Length))));
            InstallResultInfo result = Result(dir);
            Assert.Equal((InstallResultCode.SUCCESS, "TorritixSupport"), (result.ResultCode, result.ProgInfo.DisplayName));
            using (RegistryKey enabler = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\TORRITIX\SARemediation\SOSEnabler"))
                Assert.Equal("True", enabler.GetValue("NeedEnable"));
        }

        [Fact]
        public void Start_RefusesAChecksumMismatchAndStopsWhenTheSupportPartitionCantBeMounted()
        {
            UpdateSite.Prepare();
            string dir = TestDirs.Create();
            string dest = Path.Combine(UpdateSite.ProgramFiles, "Torritix", "sartests-" + Guid.NewGuid().ToString("N"));

            Assert.False(sosinstaller.start(new[] { Entry(dir, "MainOS", "Program Files/Torritix/" + Path.GetFileName(dest), "x", "0BAD") },
                Path.Combine(dir, "install_result.xml")));
            Assert.False(File.Exists(dest));
            Assert.Equal(InstallResultCode.FAIL_CHECKSUM_ERROR, Result(dir).ResultCode);

            // The support partition is found and mounted through Storage WMI, which Mono lacks: nothing after it is installed.
            Assert.False(sosinstaller.start(new[] { Entry(dir, "TorritixSupport", "apps\\a.txt", "a"), Entry(dir, "MainOS", "Program Files/Torritix/" + Path.GetFileName(dest), "m") },
                Path.Combine(dir, "install_result.xml")));
            Assert.Equal(InstallResultCode.FAIL_SOS_PARTITION_MOUNT, Result(dir).ResultCode);
            Assert.False(File.Exists(dest));
        }

        [Fact]
        public void Uninstall_DeletesTheNodesOnThePartitionButNothingOutsideIt()
        {
            Assert.Equal(sosinstaller.InternalInstallResult.INSTALL_DELLSUPPORT_FAIL, sosinstaller.uninstall(
                new List<DeleteNodeInfo> { new DeleteNodeInfo(PartitionType.TorritixSupport, false, "apps", "") }, null, out bool isDeleted));
            Assert.False(isDeleted);

            // What uninstall does on the mounted partition:
            string dsp = TestDirs.Create();
            Directory.CreateDirectory(Path.Combine(dsp, "apps", "old"));
            File.WriteAllText(Path.Combine(dsp, "apps", "keep.dll"), "k");
            File.WriteAllText(Path.Combine(dsp, "apps", "gone.dll"), "g");
            File.WriteAllText(Path.Combine(dsp, "apps", "old", "x.dll"), "x");
            File.WriteAllText(Path.Combine(dsp, "notes.txt"), "n");
            var backend = new List<BackendFileInfo> { new BackendFileInfo(new FullFileInfo("apps/keep.dll", "01", "u", null)) };

            Assert.True(sosinstaller.UninstallSimpleNode(dsp, new DeleteNodeInfo(PartitionType.TorritixSupport, false, "apps", "", null, true), backend));
            Assert.True(sosinstaller.UninstallSimpleNode(dsp, new DeleteNodeInfo(PartitionType.TorritixSupport, false, "notes.txt", ""), backend));
            Assert.False(sosinstaller.UninstallSimpleNode(dsp, new DeleteNodeInfo(PartitionType.TorritixSupport, false, "../outside", ""), backend));

            Assert.Equal(new[] { Path.Combine(dsp, "apps", "keep.dll") }, Directory.GetFiles(dsp, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void Scans_WriteTheLocalManifestsOfWhatCanBeReached()
        {
            using (RegistryKey sos = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(RegistryContents.SOS_HKLM_Regsitry_Entry))
                sos.SetValue(RegistryContents.SOSVersion, "1.4.0.27");
            string dellSupport = MainOSContents.GetPartLocalManPath("DELLSUPPORT");
            File.Delete(dellSupport);

            // Without the partitions: empty support-partition and base-SOS manifests (the installed base version), no ESP manifest.
            Assert.Equal(sosinstaller.InternalInstallResult.SUCCESS, sosinstaller.force_scan_dellsupport());
            Assert.Equal(sosinstaller.InternalInstallResult.SUCCESS, sosinstaller.force_scan_basesos());
            Assert.Equal(sosinstaller.InternalInstallResult.MOUNT_FAIL, sosinstaller.force_scan_esp());

            Assert.Equal("<localfiles />", System.Xml.Linq.XDocument.Parse(File.ReadAllText(dellSupport)).Root.ToString());
            Assert.Equal(new Version(1, 4, 0, 27), UpdaterUtils.GetLocalBaseSOSWimVersionFromManifest(MainOSContents.GetPartLocalManPath("BASESOS")));
        }

        [Fact]
        public void WimScanner_LocalManifestExpiresAfterSevenDaysOrWhenMissing()
        {
            string manifest = MainOSContents.GetPartLocalManPath("SOSWIM");
            File.Delete(manifest);
            Assert.True(WimScanner.isManifestExpired(WimScanner.CompID.SOSWIM));

            File.WriteAllText(manifest, "<localfiles/>");
            File.SetLastWriteTime(manifest, DateTime.Now.AddDays(-6));
            Assert.False(WimScanner.isManifestExpired(WimScanner.CompID.SOSWIM));
            File.SetLastWriteTime(manifest, DateTime.Now.AddDays(-8));
            Assert.True(WimScanner.isManifestExpired(WimScanner.CompID.SOSWIM));
            File.Delete(manifest);
        }
    }
}
