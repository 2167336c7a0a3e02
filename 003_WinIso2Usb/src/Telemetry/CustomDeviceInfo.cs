/*
 * Keeps one optional device profile for the computer chosen on the device selection page. The
 * profile is filled for another computer and cleared when this computer or a local image is
 * chosen.
 */
using Torritix.Pla.P1.MessageClient;

namespace WinIso2Usb.Telemetry
{
    public class CustomDeviceInfo : utilities.Singleton<CustomDeviceInfo>
    {
        private DeviceProfile _deviceProfile;

        /// <summary>
        /// Builds a new profile only if at least one argument is non-empty; with all three empty,
        /// the earlier profile is kept rather than cleared.
        /// </summary>
        public void Init(string serviceTag = "", string manufacturer = "", string model = "")
        {
            if (!string.IsNullOrEmpty(serviceTag) || !string.IsNullOrEmpty(manufacturer) || !string.IsNullOrEmpty(model))
            {
                _deviceProfile = new DeviceProfile
                {
                    ServiceTag = serviceTag,
                    Manufacturer = manufacturer,
                    Model = model
                };
            }
        }

        public void Reset()
        {
            _deviceProfile = null;
        }
        public DeviceProfile CustomerDeviceProfile {
            get => _deviceProfile;
            set => _deviceProfile = value;
        }
    }
}
