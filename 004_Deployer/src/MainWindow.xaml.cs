/*
 * Builds the deployment window from the command-line arguments and fills its labels and postpone
 * choices from resource strings. It then runs the deployment straight from the constructor through
 * executeDeploy, which hides the window first. The Deploy object created from the arguments does
 * all the work: ExecuteDeploy for an immediate run, CreateRetryUpdateConfigResult when the user
 * postpones, and OnCancel when the window closes while the Closing hook is attached. executeDeploy
 * and the postpone handler unhook that handler before calling Close. Constructor failures report
 * FAIL_UNKNOWN and close the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Timers;

using xmlhelper.Result;

namespace Deployer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// How long the wrong-parameter message box stays up, 10000 ms or ten seconds, before it
        /// closes itself.
        /// </summary>
        const int WRONG_PARAMETER_MESSAGE_TIMEOUT_MS = 10000;
        private object _lock = new object();

        private Dictionary<string, int> _postponePeriods;
        private Timer _postponeDeployTimer;

        private WindowHelper _windowHelper;
        private Deploy _deploy;

        private const string _period30min = "Welcom_period_30mins";
        private const string _period60min = "Welcom_period_1hour";
        private const string _period2hour = "Welcom_period_2hours";

        public MainWindow()
        {
            // Configures the deployer according to the arguments
            string[] args = Environment.GetCommandLineArgs();

            try
            {
                InitializeComponent();

                ActionExplainLabel.IsReadOnly = true;

                this._windowHelper = new WindowHelper(this);
                this._deploy = new Deploy(args);

                LoadLocalResouce();

                this.FlowDirection = App.Direction;
                // Closing is hooked only after _deploy exists, so a failure in the Deploy
                // constructor closes the window without OnUserCancel reaching a null _deploy.
                Closing += OnUserCancel;

                // Runs the deployment at once; executeDeploy hides the window first, so the
                // controls filled above are not shown on this path.
                executeDeploy();
            }
            catch (WrongParameterException ex)
            {
                // Notify DeployManager of the Wrong Parameter error.
                WindowHelper.NotifyError(InstallResultCode.FAIL_UNKNOWN);
                WindowHelper.ShowAutoCloseMessageBox(ex.Message, "Wrong parameter", WRONG_PARAMETER_MESSAGE_TIMEOUT_MS, NativeWrapper.WinAPI.MsgBoxStyle.MB_ICONERROR);
                this.Close();
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(String.Format("MainWindow failed {0}", ex));
                WindowHelper.NotifyError(InstallResultCode.FAIL_UNKNOWN);
                this.Close();
            }
        }

        /// <summary>
        /// Attached to Closing only from construction until a deploy or postpone starts; a close in
        /// that span is passed on to _deploy.OnCancel.
        /// </summary>
        private void OnUserCancel(object sender, CancelEventArgs e)
        {
            _deploy.OnCancel();
        }

        private void executeDeploy()
        {
            this.Hide();
            // Unhooked before the deploy, so the Close that follows once ExecuteDeploy returns is
            // not reported as a cancel.
            Closing -= OnUserCancel; //remove event hook
            _deploy.ExecuteDeploy();
            this.Close();
        }

        private void OnStartDeploy(object sender, RoutedEventArgs e)
        {
            // Execute immediately
            executeDeploy();
        }

        private void OnPostponeDeployment(object sender, RoutedEventArgs e)
        {
            string strSelectedPeriod = PostponePeriodCombo.SelectedItem as string;
            // Two hours is the fallback; the selected label is matched against the same resource
            // strings that filled the combo, and any other value logs a fatal entry and keeps this
            // default.
            InstallResultCode retryCode = InstallResultCode.RETRY_AFTER_120M;

            LogWrapper.Logger.Info("user delay :" + strSelectedPeriod);
            Closing -= OnUserCancel; //remove event hook

            if (strSelectedPeriod == Deployer.Resx.Resources.Welcom_period_30mins)
            {
                retryCode = InstallResultCode.RETRY_AFTER_30M;
            }
            else if (strSelectedPeriod == Deployer.Resx.Resources.Welcom_period_1hour)
            {
                retryCode = InstallResultCode.RETRY_AFTER_60M;
            }
            else if (strSelectedPeriod == Deployer.Resx.Resources.Welcom_period_2hours)
            {
                retryCode = InstallResultCode.RETRY_AFTER_120M;
            }
            else
            {
                LogWrapper.Logger.Fatal("invalide retryCode.");
            }

            // The enum name, such as RETRY_AFTER_30M, is passed as text; a failure is only logged
            // and the window closes either way.
            if (!_deploy.CreateRetryUpdateConfigResult(retryCode.ToString())) {
                LogWrapper.Logger.Info("build deploy result for retry update fail.");
            }

            this.Close();
        }

        private void LoadLocalResouce()
        {
            string updateNowBtnLabel = Deployer.Resx.Resources.Welcom_UpdateNowBtnLabel;
            string orUpdateLaterLableContent = Deployer.Resx.Resources.Welcom_OrUpdateLaterLableContent;
            string postponeUpdateBtnLabel = Deployer.Resx.Resources.Welcom_PostponeUpdateBtnLabel;
            string tmpDialogueTitleLabel = WindowHelper.GetWindowTitleString();

            this.UpdateNowBtn.Content = updateNowBtnLabel;
            this.OrUpdateLaterLable.Content = orUpdateLaterLableContent;
            this.PostponeUpdateBtn.Content = postponeUpdateBtnLabel;
            this.TitleLabel.Content = tmpDialogueTitleLabel;

            int deploymentSeconds;
            _deploy.GetWholeDeploymentTimeSeconds(out deploymentSeconds);
            // Rounds up to whole minutes: 61 s gives (61+59)/60 = 2, 60 s gives 1, and 0 s gives
            // 0.
            int deploymentMinutes = (deploymentSeconds + 59) / 60;
            string actionExplain = string.Format(Deployer.Resx.Resources.Welcom_ActionExplainLabelContent, deploymentMinutes);
            this.ActionExplainLabel.Text = actionExplain;

            string period30mins = Deployer.Resx.Resources.Welcom_period_30mins;
            string period1hour = Deployer.Resx.Resources.Welcom_period_1hour;
            string period2hours = Deployer.Resx.Resources.Welcom_period_2hours;
            // Keys are the display labels and values are the period in milliseconds (1800000 ms =
            // 30 min). If two labels were identical, the initializer would throw on the duplicate
            // key and the constructor's general catch would close the window.
            _postponePeriods = new Dictionary<string, int>()
            {
                { period30mins, 1800000 },
                { period1hour, 3600000 },
                { period2hours, 7200000 }
            };

            foreach (var element in _postponePeriods)
            {
                PostponePeriodCombo.Items.Add(element.Key);
            }
            // Preselects the first entry so SelectedItem is not null when postpone is pressed.
            PostponePeriodCombo.SelectedIndex = 0;
        }

        private void OnTitleMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void OnTitleMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Lets the helper react once the title-bar drag started in OnTitleMouseDown has ended.
            this._windowHelper.OnDragMoveEnd();
        }
    }
}
