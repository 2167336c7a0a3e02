/*
 * Shows progress for one installer at a time, with a countdown of the estimated remaining time. A
 * caller sets silent mode first, then calls InstallationStart for each installer. That call shows
 * the window with the installer name and starts a one-second timer that counts from a start offset
 * down to an end offset. Each value is shown as minutes and seconds and as progress against the
 * total. InstallationEnd stops the timer, opens UpdateResultWindow unless in silent mode, and
 * closes this window. UI work goes through Dispatcher.Invoke, and any exception from it is logged
 * rather than thrown.
 */
using System;
using System.Windows;
using System.Windows.Input;
using utilities;
using Deployer.Resx;
using System.Windows.Controls;
using System.Windows.Threading;
using LogWrapper;

namespace Deployer
{
    /// <summary>
    /// Interaction logic for UpdatingWindow.xaml
    /// </summary>
    public partial class UpdatingWindow : Window
    {
        const int Remaind_Time_Update_Frequency_Second = 1;
        
        private WindowHelper _windowHelper;
        /// <summary>
        /// This is the denominator of the progress bar; InstallationStart stores only values
        /// greater than zero.
        /// </summary>
        private int _totalSecsRemaining;
        private int _secondsStartOffset;
        /// <summary>
        /// The countdown stops decrementing at this value, so if the installer takes longer the
        /// display holds here.
        /// </summary>
        private int _secondsEndOffset;
        private DispatcherTimer _remaindTimeUpdaterTimer;
        private Boolean _isSilentMode;

        private int _countNum;
        public UpdatingWindow()
        {
            InitializeComponent();
            LoadLocalResouce();
            _windowHelper = new WindowHelper(this);
            this.FlowDirection = App.Direction;
            _remaindTimeUpdaterTimer = new DispatcherTimer();
            _remaindTimeUpdaterTimer.Tick += UpdateRemaindTimeTimerCallback;
            _remaindTimeUpdaterTimer.Interval = TimeSpan.FromSeconds(Remaind_Time_Update_Frequency_Second);
        }

        private void LoadLocalResouce()
        {
            String strNoticeUpdatingTBText = Resx.Resources.Updating_NoticeUpdatingTBText;
            String strUpdatingProgramLabelContent = Resx.Resources.Updating_UpdatingProgramLabelContent;
            String strRemainedTimeTipLabelContent = Resx.Resources.Updating_RemainedTimeTipLabelContent;
            String strRemainedTimeTipMinLabelContent = Resx.Resources.Updating_RemainedTimeTipMinLabelContent;
            String strRemainedTimeTipSecondLabelContent = Resx.Resources.Updating_RemainedTimeTipSecondLabelContent;
            this.NoticeUpdatingTB.Text = strNoticeUpdatingTBText;
            this.UpdatingProgramLabel.Content = strUpdatingProgramLabelContent;
            this.RemainedTimeTipLabel.Content = strRemainedTimeTipLabelContent;
            this.RemainedTimeTipMinLabel.Content = strRemainedTimeTipMinLabelContent;
            this.RemainedTimeTipSecondLabel.Content = strRemainedTimeTipSecondLabelContent;
        }

        public void RunInSilentMode(Boolean isSilentMode)
        {
            Logger.Info("RunInSilentMode(): " + isSilentMode);
            // Must be set before InstallationStart, which checks it to skip showing the window and
            // starting the timer.
            _isSilentMode = isSilentMode;
        }


        public void InstallationStart(string currentInstallerDisplayName, int totalSecsRemaining, int secondsStartOffset, int secondsEndOffset)
        {
            if (_isSilentMode || totalSecsRemaining <= 0)
            {
                return;
            }

            _totalSecsRemaining = totalSecsRemaining;
            // Stopping first and resetting the tick count restarts the countdown when a further
            // installer starts while the timer is still running.
            _remaindTimeUpdaterTimer.Stop();
            _countNum = 0;
            // Shows the starting value at once instead of waiting a second for the first tick; for
            // example, 125 shows 2 minutes 5 seconds.
            UpdateRemaindTimeLabel(secondsStartOffset);

            try
            {
                // Invoke runs the block synchronously on the window's thread, so callers may come
                // from a worker thread.
                this.Dispatcher.Invoke(() =>
                {
                    this.UpdatingProgramLabel.Content = currentInstallerDisplayName;
                    this.Show();
                });
            }
            catch (Exception e)
            {
                Logger.Error("InstallationStart failed: " + e.Message);
            }

            _secondsEndOffset = secondsEndOffset;
            _secondsStartOffset = secondsStartOffset;
            _remaindTimeUpdaterTimer.Start();
        }

        public void InstallationEnd(bool isSuccessful)
        {
            if (!_isSilentMode)
            {
                _remaindTimeUpdaterTimer.Stop();
                if (_totalSecsRemaining == 0)
                {
                    UpdateRemaindTimeLabel(0);
                }
            }

            try
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    if (!_isSilentMode)
                    {
                        // The result window is created on the UI thread inside the same block and
                        // is shown before this window closes.
                        UpdateResultWindow updateResultWindow = new UpdateResultWindow();
                        updateResultWindow.SetUpdateResult(isSuccessful, _isSilentMode);
                        updateResultWindow.Show();
                    }
                    this.Close();
                }));
            }
            catch (Exception e)
            {
                Logger.Error("Error updating UI in InstallationEnd: " + e.Message);
            }
        }

        public void UpdateProgramLabelContent(string programLabelText)
        {
            try
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    this.UpdatingProgramLabel.Content = programLabelText;
                }));
            }
            catch (Exception e)
            {
                Logger.Error("Error updating UI in UpdateProgramLabelContent: " + e.Message);
            }
        }

        private void UpdateRemaindTimeTimerCallback(object sender, EventArgs e)
        {
            if (_secondsStartOffset > _secondsEndOffset)
            {
                // For example, with start 120 and end 30, the shown value drops by one per tick
                // until it reaches 30 and then stays there.
                _secondsStartOffset--;
            }

            ++_countNum;
            UpdateRemaindTimeLabel(_secondsStartOffset);
        }

        private void UpdateRemaindTimeLabel(int remaindSeconds)
        {
            int minute = remaindSeconds / 60;
            int seconds = remaindSeconds % 60;
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.RemainingTimeMinuteLable.Content = minute;
                    this.RemainingTimeSecondLable.Content = seconds;
                    // Progress is the elapsed share of the total, mapped onto the bar's range.
                    // With Minimum 0, Maximum 100, total 200 and 150 remaining, the value is 100 *
                    // 50 / 200 + 0 = 25. Maximum is a double, so the arithmetic is not integer
                    // division.
                    this.RemainedTimeProgressBar.Value = (this.RemainedTimeProgressBar.Maximum - this.RemainedTimeProgressBar.Minimum) * (_totalSecsRemaining - remaindSeconds) / _totalSecsRemaining + this.RemainedTimeProgressBar.Minimum;

                });
            }
            catch (Exception e)
            {
                Logger.Error("Error updating UI in UpdateRemaindTimeLabel: " + e.Message);
            }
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
