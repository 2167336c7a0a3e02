/*
 * Two one-way WPF value converters turn a RunningMode binding value into UI state.
 * BurningInformationVisibilityConverter picks a Visibility from the ConverterParameter string.
 * RunningModeToTextConverter picks a localized label: parameter "Paging" gives the name of the
 * current mode, and any other parameter gives the text for switching to the other mode. Both
 * ConvertBack methods throw, so they support only source-to-target bindings.
 */
using System;
using System.Windows;
using System.Windows.Data;
using WinIso2Usb.Constants;
using WinIso2Usb.Resx;

namespace WinIso2Usb.Converters
{
    public class BurningInformationVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The "Info" check runs before any cast, so it is Visible whatever the value is; a
            // parameter matching none of the four strings falls through to Collapsed at the end.
            if(parameter?.ToString() == "Info")
            {
                return Visibility.Visible;
            }else if(parameter?.ToString() == "OS")
            {
                // Unboxing cast: a null value throws here for "OS", "ISO" and "TIPS".
                if((RunningMode)value == RunningMode.Local)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }else if(parameter?.ToString() == "ISO")
            {
                // "ISO" is the exact inverse of "OS": Local shows the ISO area and hides the OS
                // one.
                if ((RunningMode)value == RunningMode.Local)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            else if (parameter?.ToString() == "TIPS")
            {
                // Visible only for modes other than Local and Advanced; for example, Auto gives
                // Visible.
                if ((RunningMode)value == RunningMode.Local || (RunningMode)value == RunningMode.Advanced)
                {
                    return Visibility.Collapsed ;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    public class RunningModeToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing cast, so a null value throws before the switch is reached.
            RunningMode runningMode = (RunningMode)value;
            string text = string.Empty;
            switch (runningMode)
            {
                case RunningMode.Auto:
                    if ((parameter?.ToString() == "Paging"))
                    {
                        text = Resources.STR_AUTOMATED_MODE;
                    }
                    else
                    {
                        text = Resources.STR_SWITCH_ADVANCED_MODE;
                    }
                    break;
                // Local shares Advanced's labels, so both modes show the advanced-mode text or the
                // offer to switch to automated mode.
                case RunningMode.Local:
                case RunningMode.Advanced:
                    if ((parameter?.ToString() == "Paging"))
                    {
                        text = Resources.STR_ADVANCED_MODE;
                    }
                    else
                    {
                        text = Resources.STR_SWITCH_AUTOMATED_MODE;
                    }
                    break;
                default:
                    // This fallback literal is not taken from the resources, so it is not
                    // localized.
                    text = "Unknown Mode";
                    break;
            }
            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
