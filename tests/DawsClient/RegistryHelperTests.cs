using System;
using DawsClient;
using Microsoft.Win32;
using Xunit;

namespace Tests.DawsClient
{
    public class RegistryHelperTests
    {
        [Fact]
        public void Settings_AreSavedAndReadBackWithDefaultsForMissingOnes()
        {
            RegistryHelper.SaveSetting("TestLastUpload", "daws-7");
            RegistryHelper.SaveSetting("TestUploadCount", 12);
            RegistryHelper.SaveSetting("TestLastRun", new DateTime(2026, 3, 9, 17, 45, 0));

            Assert.Equal("daws-7", RegistryHelper.GetSetting("TestLastUpload", "none"));
            Assert.Equal(12, RegistryHelper.GetSetting("TestUploadCount", 0));
            Assert.Equal(new DateTime(2026, 3, 9), RegistryHelper.GetSetting("TestLastRun", DateTime.MinValue));
            Assert.True(RegistryHelper.SettingExists("TestUploadCount"));
            Assert.Equal("none", RegistryHelper.GetSetting("TestMissing", "none"));
            Assert.Equal(DateTime.MinValue, RegistryHelper.GetSetting("TestMissing", DateTime.MinValue));
        }

        [Fact]
        public void SetupState_AuditModeAndOobeFollowTheWindowsSetupValues()
        {
            using (RegistryKey state = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Setup\State"))
            using (RegistryKey setup = Registry.LocalMachine.CreateSubKey(@"SYSTEM\Setup"))
            {
                state.SetValue("ImageState", "IMAGE_STATE_UNDEPLOYABLE");
                setup.SetValue("OOBEInProgress", 1, RegistryValueKind.DWord);
                Assert.True(RegistryHelper.SystemIsInAuditMode());
                Assert.True(RegistryHelper.SystemOobeIsInProgress());

                state.SetValue("ImageState", "IMAGE_STATE_COMPLETE");
                setup.SetValue("OOBEInProgress", 0, RegistryValueKind.DWord);
                Assert.False(RegistryHelper.SystemIsInAuditMode());
                Assert.False(RegistryHelper.SystemOobeIsInProgress());
            }
        }
    }
}
