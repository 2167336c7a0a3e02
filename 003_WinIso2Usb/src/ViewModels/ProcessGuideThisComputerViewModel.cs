/*
 * Extends the process guide page with a restart button. Pressing it marks the guide as closing and
 * raises OnRestartEvent, which MainFrameViewModel handles by stopping telemetry and rebooting. The
 * logo is hidden for one theme name and shown for every other theme.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Windows;
using System.Windows.Input;


namespace WinIso2Usb.ViewModels
{
    public class ProcessGuideThisComputerViewModel : ProcessGuideViewModel
    {
        /// <summary>
        /// MainFrameViewModel subscribes RestartPC here. If no one has subscribed, pressing restart
        /// only sets IsClosing.
        /// </summary>
        public Action<bool> OnRestartEvent; // Restart PC event
        /// <summary>
        /// AppTheme in this class hides the base property of the same name, so the theme is stored
        /// once by the base constructor and again here.
        /// </summary>
        private string s_appTheme; //application theme
        private Visibility _imgLogoVisibility;

        public ProcessGuideThisComputerViewModel()
        {
            RestartBtnCommand = new RelayCommand(OnRestart, false);
            AppTheme = App.s_appTheme.ToString();
            // The comparison is case-insensitive because the theme is upper-cased first. The logo
            // setter raises no change notification, so only the value chosen here reaches a
            // binding.
            if (AppTheme.ToUpperInvariant().Equals("TORRITIX"))
            {
                _imgLogoVisibility = Visibility.Hidden;
            }
            else
            {
                _imgLogoVisibility = Visibility.Visible;
            }
        }      

        public ICommand RestartBtnCommand
        {
            get; private set;
        }

        private void OnRestart()
        {
            IsClosing = true;
            OnRestartEvent?.Invoke(true);
        }

        public string AppTheme
        {
            get
            {
                return s_appTheme;
            }
            set
            {
                Set<string>(ref s_appTheme, value);
            }
        }
        public Visibility LogoImgVisibility
        {
            get
            {
                return _imgLogoVisibility;
            }
            set
            {
                _imgLogoVisibility = value;
            }
        }

    }
}
