using System.Windows.Controls;

namespace WinIso2Usb.View
{
    public partial class ProcessGuidePage : Page
    {
        public ProcessGuidePage()
        {
            InitializeComponent();
        }
    }
}
