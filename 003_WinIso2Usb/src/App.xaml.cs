using System;
using System.Configuration;
using System.Windows;
using System.Windows.Navigation;
using GalaSoft.MvvmLight.Threading;
using SystemHelper;
using TelemetryLib;
using Torritix.Pla.P1.MessageClient;
using WinIso2Usb.Utils;
using WinIso2Usb.View;

namespace WinIso2Usb
{
    /// <summary>
    /// The WPF application of the OS Recovery Tool: fills the shared state (<see cref="App"/>), applies the brand's
    /// theme, shows the splash screen (and, when they are enabled, the debug server settings), then the main window:
    /// a NavigationWindow on View/MainFramePage.xaml.
    /// </summary>
    public partial class OSRecoveryToolApplication : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            DispatcherHelper.Initialize();
            try
            {
                SystemHelperFactory.Instance.Initializer(true);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("SystemHelperFactory.Initializer failed: " + ex.Message);
            }

            App.s_appTheme = utilities.Utils.IsCyberel() ? AppTheme.Cyberel : AppTheme.Torritix;
            ThemeManager.ApplyTheme(this, App.s_appTheme);
            App.privacyConstent = App.managePrivacyData.HasPrivacyConsent();
            App.PlatinumService = CreatePlatinumService();

            var splash = new SplashScreenWindow();
            splash.Show();
            if (EApiConfiguration.Instance.IsDebug)
            {
                new AppServerWindow().ShowDialog();
            }

            MainWindow = new NavigationWindow
            {
                Title = Resx.Resources.STR_OS_RECOVERY_TOOL,
                ShowsNavigationUI = false,
                Width = 1000,
                Height = 700,
                Source = new Uri("View/MainFramePage.xaml", UriKind.Relative)
            };
            MainWindow.Show();
            splash.Close();
        }

        /// <summary>The telemetry service from the settings Platinum.ApiKey, Platinum.SecretKey and Platinum.WebSvcEndPoint (JalreLor.exe.config); null without them.</summary>
        private static PlatinumService CreatePlatinumService()
        {
            try
            {
                return new PlatinumService(new MessageClientConfiguration
                {
                    ApiKey = ConfigurationManager.AppSettings["Platinum.ApiKey"],
                    SecretKey = ConfigurationManager.AppSettings["Platinum.SecretKey"],
                    WebSvcEndPoint = ConfigurationManager.AppSettings["Platinum.WebSvcEndPoint"],
                    ApplicationVersion = typeof(App).Assembly.GetName().Version.ToString()
                });
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Warn("No telemetry: " + ex.Message);
                return null;
            }
        }
    }
}
