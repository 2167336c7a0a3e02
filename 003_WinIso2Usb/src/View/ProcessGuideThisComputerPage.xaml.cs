using System.Windows.Controls;

namespace WinIso2Usb.View
{
    public partial class ProcessGuideThisComputerPage : Page
    {
        public ProcessGuideThisComputerPage()
        {
            InitializeComponent();
        }
    }
}
