using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorviNor;
using Microsoft.Win32;
using PrisaRix;
using Tests.Xmlhelper;
using utilities;
using xmlhelper;
using xmlhelper.Win;
using Xunit;
using ManifestConfig = xmlhelper.Backend.ManifestConfig;
using ManifestType = xmlhelper.Backend.ManifestType;

namespace Tests.PrisaRix
{
    /// <summary>
    /// The update plug-in's machine and backend: Windows 10 22H2 in the registry, the plug-in's debug settings (backend on
    /// 127.0.0.1), the local manifests, backend manifests already in the download folder, and a deployment plan.
    /// </summary>
    internal static class UpdateSite
    {
        public const string PluginKey = @"SOFTWARE\TORRITIX\SARemediation\Plugin";

        /// <summary>The main OS's Program Files here (ProgramW6432, which MainOSPartition reads once); its files are named "Program Files/Torritix/...".</summary>
        public static readonly string ProgramFiles = Path.Combine(Path.GetTempPath(), "sartests", "ProgramFiles");

        static UpdateSite()
        {
            Environment.SetEnvironmentVariable("ProgramW6432", ProgramFiles);
        }
        public const string Backend = "http://127.0.0.1:8765/releases/latest";

        public static string Windows(string md5 = "EE05") =>
            "<windows><supported_locales><locale>all</locale></supported_locales><installer><program><DisplayName>SarTests Agent</DisplayName>" +
            "<DisplayVersion>5.1.0</DisplayVersion><Publisher>Torritix</Publisher></program><filenode><target_path>agent\\setup.exe</target_path>" +
            "<md5>" + md5 + "</md5><url>win/setup.exe</url><size>42</size></filenode><arguments>/s</arguments><priority>1</priority></installer></windows>";

        /// <summary>The machine: Windows 10 (build 19045) out of setup, the backend's debug address, the local base-SOS manifest.</summary>
        public static void Prepare()
        {
            TestMachine.EnsureSmbios();
            const string nt = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            Utils.SetLocalMachineRegistryKey(nt, "CurrentMajorVersionNumber", 10, RegistryValueKind.DWord, RegistryView.Default);
            Utils.SetLocalMachineRegistryKey(nt, "CurrentMinorVersionNumber", 0, RegistryValueKind.DWord, RegistryView.Default);
            Utils.SetLocalMachineRegistryKey(nt, "CurrentBuildNumber", "19045", RegistryValueKind.String, RegistryView.Default);
            ExcalDebugSwitcher.setKeyAsString(PluginKey + @"\Debug", "BackendSelector", "devlocal");
            ExcalDebugSwitcher.setKeyAsString(PluginKey + @"\Debug", "BackendBaseURL", Backend);
            ManifestConfig.ClearbackendRelPath();
            TestDirs.WriteWindowsPath(MainOSContents.GetPartLocalManPath("BASESOS"), "<version sosversion='1.0'><localfiles/></version>");
        }

        /// <summary>Makes the release backend the plug-in's again (test classes' Dispose).</summary>
        public static void Restore()
        {
            ExcalDebugSwitcher.setKeyAsString(PluginKey + @"\Debug", "BackendSelector", "release");
            ManifestConfig.ClearbackendRelPath();
        }

        /// <summary>A plug-in started on a new download folder; its DownloadFiles folder.</summary>
        public static DUPlugin Start(out string downloadFiles)
        {
            Prepare();
            string root = TestDirs.Create();
            var plugin = new DUPlugin();
            Assert.True(plugin.Initialize(root));
            downloadFiles = Path.Combine(root, "SARemediation", "DownloadFiles");
            return plugin;
        }

        /// <summary>
        /// The deployment plan that DoUpdateCheck writes (Deployment.Build: the backend manifests travel with it, unsigned here)
        /// and its downloaded file, a Windows installer (a shell script here, which writes its arguments to marker). Returns the
        /// download list.
        /// </summary>
        public static DownloadInfo Plan(string dl, out string marker)
        {
            marker = Path.Combine(TestDirs.Create(), "installer-ran.txt");
            string setup = Path.Combine(dl, "windows", "agent", "setup.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(setup));
            File.WriteAllText(setup, "#!/bin/sh\necho \"$@\" > '" + marker + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + setup + "\"").WaitForExit();
            string md5 = Utils.GenerateMD5FromFile(setup);
            Tests.Xmlhelper.Manifests.Write(ManifestConfig.GetLocalManifestName(ManifestType.SOS, dl), Tests.Xmlhelper.Manifests.Sos);
            Tests.Xmlhelper.Manifests.Write(ManifestConfig.GetLocalManifestName(ManifestType.Windows, dl), Windows(md5));
            var installer = new InstallerInfo(new ProgramInfo("SarTests Agent", "5.1.0", "Torritix"),
                new FullFileInfo("windows\\agent\\setup.exe", md5, "win/setup.exe", null, size: 42), "/s", 90, 1, true);
            Assert.True(Deployment.Build(dl, "SOS\\", "SOS\\SOSWIM", "SOS\\WINREWIM", new List<InstallerInfo> { installer },
                new List<SOSCopyItem>(), new List<DeleteNodeInfo>(), new List<RegistryChangeInfo>()));
            return new DownloadInfo { listResources = new List<ResourceInfo> { new ResourceInfo { absolutePath = setup, resourceLocation = Backend + "/windows/win/setup.exe" } } };
        }

        /// <summary>The manifests as the host hands them over after downloading them into the folder.</summary>
        public static DownloadInfo Manifests(string downloadFiles, string sos, string windows)
        {
            var list = new List<ResourceInfo>();
            // The driver-set and base-SOS manifests name no base sos.wim: the installed one stays.
            foreach (var (type, content) in new[] { (ManifestType.SOS, sos), (ManifestType.Windows, windows), (ManifestType.Drivers, "<none/>"), (ManifestType.BaseSOS, "<none/>") })
            {
                if (content == null)
                    continue;
                string path = ManifestConfig.GetLocalManifestName(type, downloadFiles);
                Tests.Xmlhelper.Manifests.Write(path, content);
                list.Add(new ResourceInfo { absolutePath = path, resourceLocation = ManifestConfig.GetBackendManifestName(type) });
            }
            return new DownloadInfo { listResources = list };
        }
    }
}
