using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using PartitionManagement;
using utilities;
using Xunit;

namespace Tests.PartitionManagement
{
    // Shares the process-wide logger and settings with LoggerTests and SettingsTests.
    [Collection("Process-wide logger and settings")]
    public class HardDiskManagerTests
    {
        private const string McAfeeStatusKey = @"SOFTWARE\McAfee EndPoint Encryption\MfeEpePc\Status";
        private const string HdmLibKey = @"SOFTWARE\TORRITIX\SARemediation\SosHdmLib";
        private const string LastFailureValue = "SOS_HDM_LIB_OSP_SETUP_LAST_FAILURE_TIME";

        private static HardDiskManager Initialized()
        {
            string dir = TestDirs.Create();
            HardDiskManager.Instance.Initialize(new JalleroLogger(Path.Combine(dir, "SOSInstallerTool.log")), Path.Combine(dir, "config"));
            return HardDiskManager.Instance;
        }

        private static bool CallPrivate(string method)
        {
            return (bool)typeof(HardDiskManager).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(HardDiskManager.Instance, null);
        }

        [Fact]
        public void OSRecoveryPreSetup_FailsWithoutTheDiskEngine_AndRefusesUnderMcAfeeEncryption()
        {
            HardDiskManager manager = Initialized();

            Assert.Equal(OSRecoveryPreSetupStatusResult.PRESETUP_FAILED, manager.OSRecoveryPreSetup(null, true));

            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (RegistryKey key = hklm.CreateSubKey(McAfeeStatusKey))
                    key.SetValue("Activated", 1);
                try
                {
                    Assert.Equal(OSRecoveryPreSetupStatusResult.PRESETUP_UNSUPPORTED, manager.OSRecoveryPreSetup(null, true));
                }
                finally
                {
                    hklm.DeleteSubKeyTree(McAfeeStatusKey);
                }
            }
        }

        [Fact]
        public void FailureMarker_HoldsTheSetupBackForOneDay()
        {
            Initialized();
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                hklm.DeleteSubKeyTree(HdmLibKey, false);
                try
                {
                    Assert.False(CallPrivate("hasSeenFailureRecently"));

                    // The marker as saveLastFailureTime writes it on Windows (Mono's registry refuses a
                    // DateTimeOffset for a string value).
                    using (RegistryKey key = hklm.CreateSubKey(HdmLibKey))
                        key.SetValue(LastFailureValue, DateTimeOffset.UtcNow.AddHours(-23).ToString());
                    Assert.True(CallPrivate("hasSeenFailureRecently"));

                    using (RegistryKey key = hklm.CreateSubKey(HdmLibKey))
                        key.SetValue(LastFailureValue, DateTimeOffset.UtcNow.AddHours(-25).ToString());
                    Assert.False(CallPrivate("hasSeenFailureRecently"));
                }
                finally
                {
                    hklm.DeleteSubKeyTree(HdmLibKey, false);
                }
            }
        }

        [Fact]
        public void FeatureSwitch_IsReadFromTheWindowsSettingsFile()
        {
            TestMachine.EnsureSmbios();
            Initialized();
            string file = TestDirs.SysWinSettingsPath;
            TestDirs.WriteWindowsPath(file, TestDirs.SettingsFile(
                "<platform name=\"any\"><setting name=\"feature.plugin.presetup.disable\">true</setting></platform>"));
            try
            {
                SysWinSettingsParser.GetInstace().Reload();
                Assert.True(CallPrivate("isFeatureDisabledInSysWinSetting"));

                TestDirs.WriteWindowsPath(file, TestDirs.SettingsFile(
                    "<platform name=\"any\"><setting name=\"feature.plugin.presetup.disable\">false</setting></platform>"));
                SysWinSettingsParser.GetInstace().Reload();
                Assert.False(CallPrivate("isFeatureDisabledInSysWinSetting"));
            }
            finally
            {
                TestDirs.DeleteWindowsPath(file);
            }
        }
    }
}
