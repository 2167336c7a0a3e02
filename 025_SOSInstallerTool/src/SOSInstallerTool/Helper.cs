using log;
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

        private static readonly Dictionary<OSRecoveryPreSetupResult, OSRecoveryPreSetupResultWCF> OSRECOVERYSETUPSTATUS_MAPPING = new Dictionary<OSRecoveryPreSetupResult, OSRecoveryPreSetupResultWCF>() {
            { OSRecoveryPreSetupResult.LEGACY_UNSUPPORTED, OSRecoveryPreSetupResultWCF.LEGACY_UNSUPPORTED },
            { OSRecoveryPreSetupResult.ADVANCED_DEVICE, OSRecoveryPreSetupResultWCF.ADVANCED_DEVICE },
            { OSRecoveryPreSetupResult.INVALID_PARTITION_LAYOUT, OSRecoveryPreSetupResultWCF.INVALID_PARTITION_LAYOUT },
            { OSRecoveryPreSetupResult.TOOL_NOT_AVAILABLE, OSRecoveryPreSetupResultWCF.TOOL_NOT_AVAILABLE },
            { OSRecoveryPreSetupResult.SUCCEEDED, OSRecoveryPreSetupResultWCF.SUCCEEDED },
            { OSRecoveryPreSetupResult.SKIPPED, OSRecoveryPreSetupResultWCF.SKIPPED },
        };
    }
}
