/*
 * Maps an answer-file pass to a reseal mode: both audit passes give Audit, oobeSystem gives OOBE,
 * and every other value falls back to Audit.
 */
using System;
using UnattendUtils.Components;

namespace UnattendUtils
{
    public class Converter
    {
        public static ResealMode GetResealMode(SettingType settingType)
        {
            switch(settingType)
            {
                case SettingType.AuditSystem:
                    return ResealMode.Audit;
                case SettingType.AuditUser:
                    return ResealMode.Audit;
                case SettingType.OOBESystem:
                    return ResealMode.OOBE;
                // WindowsPE is grouped with UnKnown, so it also logs a warning and falls back to
                // Audit.
                case SettingType.UnKnown:
                case SettingType.WindowsPE:
                default:
                    LogWrapper.Logger.Warn($"Converter GetResealMode, settingType is UnKnown! set ResealMode to Audit in default.");
                    return ResealMode.Audit;
            }
        }
    }
}
