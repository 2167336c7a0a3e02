using System;
using System.Windows;
using System.Windows.Controls;

namespace WinIso2Usb.Controls
{
    /// <summary>
    /// Interaction logic for StartupLayer.xaml
    /// </summary>
    public partial class StartupLayer : UserControl
    {
        public StartupLayer()
        {
            InitializeComponent();
            tbVersion.Text = string.Format("Version {0}/Build {1}", AssemblyVersion.ToString(3), AssemblyVersion.Revision);
            tbCopyright.Text = string.Format(Resx.Resources.STR_COPYRIGHT_YEAR,DateTime.Now.Year);
        }

        public Version AssemblyVersion
        {
            get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version; }
        }
    }
}
