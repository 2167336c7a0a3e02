/*
 * Reports the installer's pre-setup outcome as a status event named APP_SUMMARY_SOS_INSTALLER,
 * with one enum value taken from the constructor.
 */
using SOSDataContract.BusinessData;
using TelemetryWrapper.CoreData;

namespace SOSDataContract.CommonEvent
{
    public class SOSInstallerEvent : SOSBaseEvent
    {
        private const string _evtName = "APP_SUMMARY_SOS_INSTALLER";

        /// <summary>
        /// No explicit values are given, so the members are numbered from 0 in the order listed.
        /// </summary>
        public enum OSRecoveryPreSetupStatus
        {
            PRESETUP_UNSUPPORTED,
            PRESETUP_DONE,
            PRESETUP_FAILED,
            REBOOT_NEEDED,
            PRESETUP_NEEDED,
            PRESETUP_INTERRUPTED
        }

        /// <summary>
        /// The setter is private, so only the constructor and GenerateDummyData can change the
        /// reported value.
        /// </summary>
        [TelemetryEvent(Name = "SOSInstall", IsEventData = true)]
        public OSRecoveryPreSetupStatus SOSInstall { get; private set; }

        public SOSInstallerEvent(SOSInstallerEvent.OSRecoveryPreSetupStatus status) : base()
        {
            EventName = _evtName;
            EventType = EventTypeEnum.Status;
            SOSInstall = status;
        }

        public override void GenerateDummyData()
        {
            SOSInstall = OSRecoveryPreSetupStatus.PRESETUP_DONE;
        }
    }
}
