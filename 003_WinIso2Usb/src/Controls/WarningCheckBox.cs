/*
 * Check box with its own default style key and an IsHighlight flag that defaults to true; because
 * the flag is registered with AffectsRender, changing it triggers a redraw that a style or
 * template can react to.
 */
using System.Windows;
using System.Windows.Controls;

namespace WinIso2Usb.Controls
{
    public class WarningCheckBox : CheckBox
    {
        /// <summary>
        /// IsHighlightProperty
        /// </summary>
        public static readonly DependencyProperty IsHighlightProperty;

        /// <summary>
        /// Class constructor - initialize framework metadata and properties
        /// </summary>
        static WarningCheckBox()
        {
            IsHighlightProperty = DependencyProperty.Register("IsHighlight", typeof(bool), typeof(WarningCheckBox), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender), null);
            // Without this override the control would take the plain CheckBox theme style instead
            // of a style keyed to WarningCheckBox.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WarningCheckBox), new FrameworkPropertyMetadata(typeof(WarningCheckBox)));
        }

        public bool IsHighlight
        {
            get
            {
                return (bool)GetValue(IsHighlightProperty);
            }
            set
            {
                SetValue(IsHighlightProperty, value);

            }
        }
    }
}
