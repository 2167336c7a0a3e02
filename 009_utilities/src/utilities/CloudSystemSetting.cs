namespace utilities
{
    /// <summary>
    /// The settings that the cloud OS recovery reads. It runs in the Service OS, so they are the Service OS's
    /// settings (sys_settings_sos.xml): CloudSystemSetting.GetInstace() is SysSosSettingsParser's instance.
    /// </summary>
    public class CloudSystemSetting : SysSosSettingsParser
    {
        protected CloudSystemSetting()
        {
        }
    }
}
