using System.Globalization;
using System.Windows;
using utilities;

namespace Deployer
{
    /// <summary>The WPF application: its first window is MainWindow, which runs the deployment (Program.Main starts it).</summary>
    public partial class App : Application
    {
        /// <summary>The windows' direction: right to left for such a UI language.</summary>
        public static FlowDirection Direction { get; } =
            Utils.IsRightToLeft(CultureInfo.CurrentUICulture) ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Its constructor reads the command line and deploys; the program ends when the last window closes.
            new MainWindow();
        }
    }
}
