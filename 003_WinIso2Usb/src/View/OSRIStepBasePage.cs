/*
 * When a step page loads with a step view model that has a parent, it hides the host's help text
 * and records the page as the host's current node and page.
 */
using System.Windows;
using System.Windows.Controls;
using WinIso2Usb.ViewModels;

namespace WinIso2Usb.View
{
    public class OSRIStepBasePage: Page
    {
        public OSRIStepBasePage()
        {
            Loaded += OSRIStepBasePage_Loaded;
        }

        private void OSRIStepBasePage_Loaded(object sender, RoutedEventArgs e)
        {
            OSRIStepPageBaseViewModel vm = DataContext as OSRIStepPageBaseViewModel;
            // Pages without such a view model, or with no parent, leave the host unchanged.
            if (vm != null && vm.HasParent)
            {
                vm.Host.ModeText.IsShowHelp = false;
                vm.Host.NavigationService.CurrentNodeName = this.GetType().Name;
                vm.Host.CurrentPage = vm;
            }
        }
    }
}
