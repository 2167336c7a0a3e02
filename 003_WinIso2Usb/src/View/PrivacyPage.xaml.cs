using System.Windows;
using System.Windows.Controls;

namespace WinIso2Usb.View
{
    /// <summary>The privacy statement (PrivacyDocs) and the user's consent, which PrivacyViewModel stores on Next.</summary>
    public partial class PrivacyPage : Page
    {
        public PrivacyPage()
        {
            InitializeComponent();
            ConsentBox.IsChecked = App.privacyConstent;
        }

        private void ConsentBox_Changed(object sender, RoutedEventArgs e)
        {
            App.privacyConstent = ConsentBox.IsChecked == true;
        }
    }
}
