/*
 * Asks the user to connect power before continuing, and returns the choice through DialogResult:
 * Continue sets true, Cancel sets false, and both close the window. Continue starts disabled and
 * is switched on or off each time the system reports a power-mode change, according to the battery
 * status read at that moment. That notification may come on a thread other than the UI thread, so
 * the check runs inside Dispatcher.Invoke. WindowHelper places the window and records where the
 * user drags it.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Input;
using utilities;
using Microsoft.Win32;
using Deployer.Resx;
using System.Windows.Controls;

namespace Deployer
{
    /// <summary>
    /// Interaction logic for PowerCheckNotifyUI.xaml
    /// </summary>
    public partial class PowerCheckNotifyUI : Window
    {
        private WindowHelper _windowHelper;
        public PowerCheckNotifyUI()
        {
            InitializeComponent();
            LoadLocalResouce();
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(this.onPowerModeChanged);
            _windowHelper = new WindowHelper(this);
            this.FlowDirection = App.Direction;
        }

        private void LoadLocalResouce()
        {
            btnContinue.Content = Resx.Resources.PowerCheck_Continue;
            // Continue stays disabled until a power-mode change reports a charging or unknown
            // status, so at first only Cancel can end the dialog.
            btnContinue.IsEnabled = false;
            btnCancel.Content = Resx.Resources.PowerCheck_Cancel;
            lblPWInfo.Text = Resx.Resources.PowerCheck_PwInfo;
        }

        protected void onPowerModeChanged(Object sender, PowerModeChangedEventArgs ev)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                OSUtilities.BatteryStatus status = OSUtilities.GetBatteryStatus();

                // Unknown is treated like charging, so a machine whose battery state cannot be
                // read is not blocked. Any other status, such as after unplugging again, disables
                // Continue.
                if ((status == OSUtilities.BatteryStatus.Unknown) || (status == OSUtilities.BatteryStatus.Charging) ||
                    (status == OSUtilities.BatteryStatus.ChargingAndHigh) ||
                    (status == OSUtilities.BatteryStatus.ChargingAndCritical) ||
                    (status == OSUtilities.BatteryStatus.ChargingAndLow) ||
                    (status == OSUtilities.BatteryStatus.ChargingAndNormal))
                {
                    btnContinue.IsEnabled = true;
                }
                else
                {
                    btnContinue.IsEnabled = false;
                }
            }));
        }

        protected void onPowerCharging()
        {
            btnContinue.IsEnabled = true;
        }

        protected void onContinueClicked(object sender, EventArgs ev)
        {
            DialogResult = true;
            this.Close();
        }

        protected void onCancelClicked(object sender, EventArgs ev)
        {
            DialogResult = false;
            this.Close();
        }
        
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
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
