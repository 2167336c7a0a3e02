/*
 * Shows the outcome of an update with matching text and icon, then closes when OK is clicked or
 * when a timer fires. SetUpdateResult must be called after construction to fill in the result and
 * start that timer; without it the window stays open until OK. UpdatingWindow.InstallationEnd
 * creates this window only outside silent mode, so that caller always gets the longer delay.
 */
using System;
using System.Windows;
using System.Windows.Input;
using utilities;
using Deployer.Resx;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using LogWrapper;
using xmlhelper;

namespace Deployer
{
    /// <summary>
    /// Interaction logic for UpdateResultWindow.xaml
    /// </summary>
    public partial class UpdateResultWindow
    {
        private const int AUTO_DISAPPEAR_SECONDS_SILENT_MODE = 3;

        private const int AUTO_DISAPPEAR_SECONDS_NORMAL_MODE = 10;

        private const string ICON_PATH_SUCCEEDED = "res/update_succeeded.png";

        private const string ICON_PATH_FAILED = "res/update_failed.png";

        private WindowHelper _windowHelper;

        public UpdateResultWindow()
        {
            InitializeComponent();
            _windowHelper = new WindowHelper(this);
            LoadLocalResouce();
            this.FlowDirection = App.Direction;
        }

        private void LoadLocalResouce()
        {
            String strUpdateResultNoticeOKBtnContent = Resx.Resources.Result_UpdateResultNoticeOKBtnContent;
            this.UpdateResultNoticeOKBtn.Content = strUpdateResultNoticeOKBtnContent;
        }

        public void SetUpdateResult(bool isSuccessful, bool isSilentMode)
        {
            string resultTextLabelText;
            Uri iconPath;
            if (isSuccessful)
            {
                resultTextLabelText = Resx.Resources.Result_ResultTextLabelTextSucceeded;
                iconPath = new Uri(ICON_PATH_SUCCEEDED, UriKind.Relative);
            }
            else
            {
                // A failure shows the general update error text rather than a result-specific one.
                resultTextLabelText = Resx.Resources.Update_Error;
                iconPath = new Uri(ICON_PATH_FAILED, UriKind.Relative);
            }

            ResultTextLabel.Text = resultTextLabelText;
            UpdateResultImage.Source = new BitmapImage(iconPath);

            // Silent mode closes after 3 seconds and normal mode after 10. The timer runs on this
            // window's dispatcher, so its tick can close the window directly.
            int autoCloseSeconds = isSilentMode ? AUTO_DISAPPEAR_SECONDS_SILENT_MODE : AUTO_DISAPPEAR_SECONDS_NORMAL_MODE;
            DispatcherTimer autoCloseTimer = new DispatcherTimer();
            autoCloseTimer.Tick += AutoCloseTimerCallback;
            autoCloseTimer.Interval = TimeSpan.FromSeconds(autoCloseSeconds);
            autoCloseTimer.Start();
        }

        private void AutoCloseTimerCallback(object sender, EventArgs e)
        {
            ExitProgram();
        }

        private void UpdateResultNoticeOKBtn_Click(object sender, RoutedEventArgs e)
        {
            ExitProgram();
        }

        /// <summary>
        /// Both the timer and the OK button end here, and this closes only the window itself.
        /// </summary>
        private void ExitProgram()
        {
            this.Close();
        }

        private void OnTitleMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void OnTitleMouseUp(object sender, MouseButtonEventArgs e)
        {
            _windowHelper.OnDragMoveEnd();
        }
    }
}
