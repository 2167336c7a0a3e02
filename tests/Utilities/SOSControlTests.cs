using Microsoft.Win32;
using utilities;
using Xunit;

namespace Tests.Utilities
{
    public class SOSControlTests
    {
        private static string Counter(string name)
        {
            using (RegistryKey agent = Registry.LocalMachine.OpenSubKey(DorviNor.RegistryContents.Agent_HKLM_Regsitry_Entry))
                return (string)agent.GetValue(name);
        }

        [Fact]
        public void SosCounters_ReachTheMaximumAndADisableByCodeSkipsOneCount()
        {
            SOSControl.ConfigSOSStatus(false); // the support partition can't be mounted here: logged, nothing thrown
            SOSControl.ResetSosEnableTimes();
            SOSControl.UpdateSosEnableTimes();
            SOSControl.UpdateSosEnableTimes();
            Assert.False(SOSControl.GetSosEnableMaxTimes());

            SOSControl.CountSosDisableTimes(1);
            SOSControl.UpdateSosEnableTimes();
            Assert.Equal("2", Counter(DorviNor.RegistryContents.EnableSosCount));
            Assert.Equal("0", Counter(DorviNor.RegistryContents.DisableSosCount));

            SOSControl.UpdateSosEnableTimes();
            Assert.True(SOSControl.GetSosEnableMaxTimes());
        }
    }
}
