using System.Runtime.Serialization;

namespace WcfServiceHost
{
    /// <summary>
    /// Result of OSRecoveryPreSetup as the client knows it (022's OSRecoveryPreSetupStatusData, same names and values).
    /// UNKNOWN is the service's own "no result" and is not part of the contract.
    /// </summary>
    [DataContract(Name = "OSRecoveryPreSetupStatusData", Namespace = "Torritix/ServiceOS/V1")]
    public enum OSRecoveryPreSetupStatus
    {
        UNKNOWN = -1,
        [EnumMember]
        PRESETUP_UNSUPPORTED = 0,
        [EnumMember]
        PRESETUP_DONE = 1,
        [EnumMember]
        PRESETUP_FAILED = 2,
        [EnumMember(Value = "REBOOT_NEDEED")]
        REBOOT_NEEDED = 3,
        [EnumMember]
        PRESETUP_NEEDED = 4,
        [EnumMember]
        PRESETUP_INTERRUPTED = 5
    }
}
