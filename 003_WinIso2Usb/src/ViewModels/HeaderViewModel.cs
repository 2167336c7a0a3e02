/*
 * Backs the window header with commands to switch between Auto and Advanced running modes, close,
 * minimize and show the about view. It picks the title text and logo visibility from the
 * application theme. A mode switch flips RunningMode, moves the host's page indicator to page 0
 * for Advanced or 1 for Auto, and asks the host to apply the new mode. Close and about are not
 * handled here: they go out through the OnCloseEvent delegate and the TriggerAbout event, which an
 * owner has to attach.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using WinIso2Usb.Constants;
using WinIso2Usb.Resx;

namespace WinIso2Usb.ViewModels
{
    public class HeaderViewModel : OSRIBaseViewModel
    {
        /// <summary>
        /// Invoked with true on a thread-pool task, so a handler cannot assume it is on the UI
        /// thread.
        /// </summary>
        public Action<bool> OnCloseEvent;

        public HeaderViewModel()
        {
            // In the designer the window commands stay null; the about command and the theme setup
            // run in both cases.
            if (!IsInDesignMode)
            {
               ModeSwitchCommand = new RelayCommand(SwitchMode);
               CloseBtnCommand = new RelayCommand(OnClose);
               MinimizeBtnCommand = new RelayCommand(OnMinimize);
            }

            AboutBtnCommand = new RelayCommand(OnAbout);

            AppTheme = App.s_appTheme.ToString();

            // The theme name is compared in upper case, so any casing matches. A match gets its
            // own title and hides the logo; any other theme shows the standard title and the logo.
            if (AppTheme.ToUpperInvariant().Equals("TORRITIX"))
            {
                s_titleText = Resources.STR_TORRITIX_OS_RECOVERY_TOOL;
                // Writes the field directly, so no change notification is raised during
                // construction.
                _imgLogoVisibility = Visibility.Hidden;
            }
            else
            {
                s_titleText = Resources.STR_OS_RECOVERY_TOOL;
                _imgLogoVisibility = Visibility.Visible;
            }
        }

        private Visibility _imgLogoVisibility;
        public Visibility ImgLogoVisibility
        {
            get { return _imgLogoVisibility; }
            set
            {
                _imgLogoVisibility = value;
            }
         }
        public RunningMode RunningMode
        {
            set { Set(() => RunningMode, ref _runningMode, value); }
            get { return _runningMode; }
        }

        public bool ShowModeSwitcher
        {
            get { return _showModeSwitcher; }
            set { Set(() => ShowModeSwitcher, ref _showModeSwitcher, value); }
        }

        private bool _showModeSwitcher = true;

        private RunningMode _runningMode;

        private MainFrameViewModel Host => Parent as MainFrameViewModel;

        public ICommand ModeSwitchCommand { get; private set; }

        public ICommand CloseBtnCommand { get; private set; }

        public ICommand MinimizeBtnCommand { get; private set; }
        public ICommand AboutBtnCommand { get; private set; }

        /// <summary>
        /// Toggles between the two modes. With no host attached, only RunningMode changes, because
        /// each host call is guarded.
        /// </summary>
        private void SwitchMode()
        {
            if (RunningMode == RunningMode.Auto)
            {
                RunningMode = RunningMode.Advanced;
                if (HasParent && Host.PageIndicator != null)
                {
                    Host.PageIndicator.CurrentPage = 0;
                }
            }
            else
            {
                RunningMode = RunningMode.Auto;
                if (HasParent && Host.PageIndicator != null)
                {
                    Host.PageIndicator.CurrentPage = 1;
                }
            }
            // ChangeRunningMode is called only when the host, its navigation service and its page
            // indicator all exist.
            if (HasParent && Host.NavigationService != null && Host.PageIndicator != null)
            {
                // Update page count when the running mode changed
                Host.ChangeRunningMode(RunningMode);
            }
        }

        private void OnClose()
        {
            // Runs the close callback on a background task so the button command returns at once.
            Task.Run(() => { OnCloseEvent?.Invoke(true); });
        }

        private void OnMinimize()
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }

        public event EventHandler<bool> TriggerAbout;

        protected virtual void OnAboutTriggered(bool e)
        {
            TriggerAbout?.Invoke(this, e);
        }
        private void OnAbout()
        {
            OnAboutTriggered(true);
        }

        public String AppTheme
        {
            get { return s_appTheme; }
            set { Set(() => AppTheme, ref s_appTheme, value); }
        }

        public String TitleText
        {
            get { return s_titleText; }
            set { Set(() => TitleText, ref s_titleText, value); }
            
        }
        private String s_appTheme;
        private String s_titleText;

      
    }   
}
