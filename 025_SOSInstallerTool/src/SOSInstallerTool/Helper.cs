/*
 * Translates pre-setup status values from the partition-management layer into the matching WCF
 * contract enum, so the service can return them to its clients. ToWcfResult is an extension method
 * that looks the value up in a static table, and any value not listed there becomes UNKNOWN.
 */
using NativeWrapper;
using PartitionManagement;
using System.Timers;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using OSRecoveryPreSetupResult = PartitionManagement.OSRecoveryPreSetupStatusResult;
using OSRecoveryPreSetupResultWCF = WcfServiceHost.OSRecoveryPreSetupStatus;
using utilities;
using DorviNor;
using WcfServiceHost;

namespace SOSInstallerTool
{
    internal static class Helper
    {
        public static OSRecoveryPreSetupResultWCF ToWcfResult(this OSRecoveryPreSetupResult result)
        {
            if (OSRECOVERYSETUPSTATUS_MAPPING.ContainsKey(result))
            {
                return OSRECOVERYSETUPSTATUS_MAPPING[result];
            }

            return OSRecoveryPreSetupResultWCF.UNKNOWN;
        }

        /// <summary>
        /// Static initializers run before ToWcfResult is first used, so the table is ready even
        /// though it is declared after the method; each of its six pairs maps a value to the member
        /// of the same name.
        /// </summary>
        private static readonly Dictionary<OSRecoveryPreSetupResult, OSRecoveryPreSetupResultWCF> OSRECOVERYSETUPSTATUS_MAPPING = new Dictionary<OSRecoveryPreSetupResult, OSRecoveryPreSetupResultWCF>() {
            { OSRecoveryPreSetupResult.PRESETUP_UNSUPPORTED, OSRecoveryPreSetupResultWCF.PRESETUP_UNSUPPORTED },
            { OSRecoveryPreSetupResult.PRESETUP_DONE, OSRecoveryPreSetupResultWCF.PRESETUP_DONE },
            { OSRecoveryPreSetupResult.PRESETUP_FAILED, OSRecoveryPreSetupResultWCF.PRESETUP_FAILED },
            { OSRecoveryPreSetupResult.REBOOT_NEEDED, OSRecoveryPreSetupResultWCF.REBOOT_NEEDED },
            { OSRecoveryPreSetupResult.PRESETUP_NEEDED, OSRecoveryPreSetupResultWCF.PRESETUP_NEEDED },
            { OSRecoveryPreSetupResult.PRESETUP_INTERRUPTED, OSRecoveryPreSetupResultWCF.PRESETUP_INTERRUPTED },
        };
    }
}
