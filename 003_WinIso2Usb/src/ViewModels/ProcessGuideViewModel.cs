/*
 * Backs the final guide page. Close sets IsClosing and raises OnCloseEvent, which
 * MainFrameViewModel turns into an app shutdown. Minimize shrinks the main window. The page also
 * picks its logo visibility from the app theme and one group label from a system info flag.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Windows;
using System.Windows.Input;
using utilities;
using WinIso2Usb.Models;
using WinIso2Usb.Resx;


namespace WinIso2Usb.ViewModels
{
    public class ProcessGuideViewModel : OSRIBaseViewModel
    {
        private Visibility _imgLogoVisibility;
        /// <summary>
        /// MainFrameViewModel.CloseApp reads this flag: when it is true, the closing wait popup is
        /// not shown.
        /// </summary>
        private bool _isClosing;
        public Action<bool> OnCloseEvent;
        private string s_appTheme; //application theme

        public ProcessGuideViewModel()
        {
            CloseBtnCommand = new RelayCommand(OnClose, false);
            MinimizeBtnCommand = new RelayCommand(OnMinimize, false);
            AppTheme = App.s_appTheme.ToString();
            if (AppTheme.ToUpperInvariant().Equals("TORRITIX"))
            {
                _imgLogoVisibility = Visibility.Hidden;
            }
            else
            {
                _imgLogoVisibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// The setter raises no change notification, so later changes are not pushed to bound
        /// views.
        /// </summary>
        public Visibility ImgLogoVisibility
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

        public bool IsClosing
        {
            get
            {
                return _isClosing;
            }
            set
            {
                Set(ref _isClosing, value);
            }
        }

        /// <summary>
        /// Resolved from the application's locator resource on each access, and null when that
        /// resource is not found.
        /// </summary>
        public MainFrameViewModel Host
        {
            get
            {
                return (Application.Current.TryFindResource("mainViewModelLocator") as ViewModelLocator)?.MainFrameViewModel;
            }
        }
        /// <summary>
        /// Returns the variant label when the system info singleton's flag is true, and the default
        /// label otherwise.
        /// </summary>
        public string STR_GUIDE_GROUP_LABEL_2_3
        {
            get
            {
                if (Singleton<ExcalSystemInfo>.Instance.IsAlienware == true)
                {
                    return Resources.STR_GUIDE_GROUP_LABEL_2_3_CYBEREL;
                }
                else
                {
                    return Resources.STR_GUIDE_GROUP_LABEL_2_3;
                }
            }
        }

        public void DoProcessEndAction()
        {
        }

        public ICommand CloseBtnCommand {
            get; private set;
        }
        public ICommand MinimizeBtnCommand {
            get; private set;
        }
        /// <summary>
        /// IsClosing is set before the event is raised, so CloseApp sees it and skips the closing
        /// wait popup.
        /// </summary>
        private void OnClose()
        {
            IsClosing = true;
            OnCloseEvent?.Invoke(true);
        }
        private void OnMinimize()
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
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

    }
}
