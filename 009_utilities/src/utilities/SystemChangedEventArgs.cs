/*
 * Event data carrying one SystemStatus, set at construction and exposed read-only, telling
 * handlers whether the system shuts down or reboots.
 */
namespace utilities
{
    public class SystemChangedEventArgs : System.EventArgs
    {
        public enum SystemStatus : int
        {
            Shutdown = 1,
            Reboot = 2,
            Reboot2WinRecovery = 3,
        }

        private SystemStatus _st;

        public SystemChangedEventArgs(SystemStatus status)
        {
            _st = status;
        }

        public SystemStatus status
        {
            get
            {
                return _st;
            }
        }
    }
}
