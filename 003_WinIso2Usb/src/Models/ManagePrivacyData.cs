/*
 * Singleton that reads the user's privacy consent through RegistryHelper and stores it as the
 * "PrivacyConsent" setting, writing 1 for true and 0 for false.
 */
using utilities;
using WinIso2Usb.Utils;
using RegistryHelper = WinIso2Usb.Utils.RegistryHelper;

namespace WinIso2Usb.Models
{
    public class ManagePrivacyData : Singleton<ManagePrivacyData>
    {
        public bool HasPrivacyConsent()
        {
            return RegistryHelper.GetPrivacyConsentFlag();
        }
        public void SetPrivacyConsentFlag(bool PrivacyConsent)
        {
            RegistryHelper.SaveSetting("PrivacyConsent", PrivacyConsent ? 1 : 0);
        }
    }
}
