using System.Globalization;
using System.Windows;

namespace utilities
{
    /// <summary>Helpers for the programs' WPF views.</summary>
    public static class UIHelper
    {
        /// <summary>Lays the element out right to left when the UI language is written that way, else left to right.</summary>
        public static void UpdateLayoutFlowDirection(FrameworkElement element)
        {
            if (element != null)
            {
                element.FlowDirection = Utils.IsRightToLeft(CultureInfo.CurrentUICulture) ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            }
        }
    }
}
