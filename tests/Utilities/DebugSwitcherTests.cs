using utilities;
using Xunit;

namespace Tests.Utilities
{
    public class DebugSwitcherTests
    {
        private const string Agent = ExcalDebugSwitcher.Agent_Debug_HKLM_Regsitry_Entry;

        [Fact]
        public void DebugSwitches_AreReadBackFromTheRegistryOrFallBackToDefaults()
        {
            Assert.True(ExcalDebugSwitcher.setKeyAsString(Agent, "TestInterval", "42"));
            Assert.True(ExcalDebugSwitcher.setKeyAsBoolean(Agent, "TestFlag", true));
            Assert.True(ExcalDebugSwitcher.setKeyAsString(Agent, "TestBad", "forty"));
            Assert.True(ExcalDebugSwitcher.SetDawsBackendType(true));

            Assert.Equal(42, ExcalDebugSwitcher.getKeyAsInt(Agent, "TestInterval", 5));
            Assert.True(ExcalDebugSwitcher.getKeyAsBoolean(Agent, "TestFlag", false));
            Assert.True(ExcalDebugSwitcher.GetDawsBackendType());
            Assert.Equal(5, ExcalDebugSwitcher.getKeyAsInt(Agent, "TestBad", 5));
            Assert.Equal(5, ExcalDebugSwitcher.getKeyAsInt(Agent, "TestMissing", 5));
            Assert.Equal("none", ExcalDebugSwitcher.getKeyAsString(Agent, "TestMissing", "none"));
        }
    }
}
