/*
 * Backs the popup overlay: a message, an icon or spinner, up to three buttons with captions, an
 * about-box flag, a theme name and a privacy consent flag. Setting MessageBoxImage and
 * MessageBoxButton derives the dependent icon, spinner, caption and visibility properties, so
 * callers set those two and the view reads the rest. The Yes, No and about-close commands all
 * report through one Handler delegate, true for Yes and false for the other two. DialogService
 * fills that delegate before showing the layer. AppTheme and PrivacyConsent are copied from App
 * once, at construction.
 */
using System;
using GalaSoft.MvvmLight.CommandWpf;
using System.Windows;
using WinIso2Usb.Resx;
using System.Windows.Media;

namespace WinIso2Usb.ViewModels
{
    public class PopupLayerViewModel : OSRIBaseViewModel
    {
        
        private string _message;
        private bool _isAboutBoxShown;
        private bool _privacyConsent;

        public PopupLayerViewModel()
        {
            // Handler may still be null when a command fires, hence the null-conditional calls.
            YesCommand = new RelayCommand(() => { Handler?.Invoke(true); });
            NoCommand = new RelayCommand(() => { Handler?.Invoke(false); });
            AboutBoxCloseCommand = new RelayCommand(() => { Handler?.Invoke(false); });
            // Taken once at construction; later changes on App do not reach this instance.
            AppTheme=App.s_appTheme.ToString();
            PrivacyConsent = App.privacyConstent;
        }

        /// <summary> property YesCommand </summary>
        public RelayCommand YesCommand { get; private set; }

        /// <summary> property NoCommand </summary>
        public RelayCommand NoCommand { get; private set; }

        /// <summary>
        /// Receives the button result. DialogService sets it to close the layer first and then call
        /// the caller's handler.
        /// </summary>
        public Action<bool> Handler { get; set; }

        /// <summary> property AboutBoxCloseCommand </summary>
        public RelayCommand AboutBoxCloseCommand { get; private set; }

        /// <summary> property Message </summary>
        public string Message
        {
            get { return _message; }
            set { Set(ref _message, value); }
        }

        public bool IsAboutBoxShown
        {
            get { return _isAboutBoxShown; }
            set { Set(ref _isAboutBoxShown, value); }
        }

        public bool PrivacyConsent
        {
            get { return _privacyConsent; }
            // Unlike the other setters, this raises PropertyChanged on every set, even when the
            // value is unchanged.
            set { _privacyConsent = value; RaisePropertyChanged("PrivacyConsent"); }
        }

        #region Message Box

        /// <summary> property PopupIcon </summary>
        private ImageSource _popupIcon;

        public ImageSource PopupIcon
        {
            get { return _popupIcon; }
            private set { Set(ref _popupIcon, value); }
        }

        public enum MessageBoxUIIcon
        {
            Info,
            Error,
            Wait,
            OK,
            Null
        }

        /// <summary> property IsSpinnerShown </summary>
        private bool _isSpinnerShown;

        public bool IsSpinnerShown
        {
            get { return _isSpinnerShown; }
            private set { Set(ref _isSpinnerShown, value); }
        }

        private MessageBoxUIIcon messageBoxImage;

        public MessageBoxUIIcon MessageBoxImage
        {
            get { return messageBoxImage; }

            set
            {
                messageBoxImage = value;

                // OK, Info and Error hide the spinner and load an icon by resource key;
                // TryFindResource yields null for a missing key, leaving no icon. Wait shows the
                // spinner and keeps PopupIcon as it was. Null shows the spinner and clears the
                // icon.
                switch (value)
                {
                    case MessageBoxUIIcon.OK:
                        IsSpinnerShown = false;
                        PopupIcon = Application.Current.TryFindResource("imgPopupOKIconSource") as ImageSource;
                        break;
                    case MessageBoxUIIcon.Info:
                        IsSpinnerShown = false;
                        PopupIcon = Application.Current.TryFindResource("imgPopupInfoIconSource") as ImageSource;
                        break;
                    case MessageBoxUIIcon.Error:
                        IsSpinnerShown = false;
                        PopupIcon = Application.Current.TryFindResource("imgPopupErrorIconSource") as ImageSource;
                        break;
                    case MessageBoxUIIcon.Wait:
                        IsSpinnerShown = true;
                        break;
                    case MessageBoxUIIcon.Null:
                        IsSpinnerShown = true;
                        PopupIcon = null;
                        break;
                    // Values outside the enum are stored but change nothing else.
                    default:
                        break;
                }
            }
        }

        #region MsgBoxButton

        public enum MessageBoxUIButton
        {
            OK,
            Cancel,
            Restart,
            OKCancel,
            YesNo,
            Done,
            GoToLink,
            StartOver,
            YesCancel,
            Empty,
            Update
        }

        /// <summary> property YesBtnContent </summary>
        private string _yesBtnContent;

        public string YesBtnContent
        {
            get { return _yesBtnContent; }
            private set { Set(ref _yesBtnContent, value); }
        }

        /// <summary> property CancelBtnContent </summary>
        private string _cancelBtnContent;

        public string CancelBtnContent
        {
            get { return _cancelBtnContent; }
            private set { Set(ref _cancelBtnContent, value); }
        }

        /// <summary> property NoBtnContent </summary>
        private string _noBtnContent;

        public string NoBtnContent
        {
            get { return _noBtnContent; }
            private set { Set(ref _noBtnContent, value); }
        }

        /// <summary> property IsYesBtnShown </summary>
        private bool _isYesBtnShown;

        public bool IsYesBtnShown
        {
            get { return _isYesBtnShown; }
            private set { Set(ref _isYesBtnShown, value); }
        }

        /// <summary> property IsCancelBtnShown </summary>
        private bool _isCancelBtnShown;

        public bool IsCancelBtnShown
        {
            get { return _isCancelBtnShown; }
            private set { Set(ref _isCancelBtnShown, value); }
        }

        /// <summary> property IsNoBtnShown </summary>
        private bool _isNoBtnShown;

        public bool IsNoBtnShown
        {
            get { return _isNoBtnShown; }
            private set { Set(ref _isNoBtnShown, value); }
        }

        private MessageBoxUIButton messageBoxButton;

        public MessageBoxUIButton MessageBoxButton
        {
            get { return messageBoxButton; }

            set
            {
                messageBoxButton = value;

                // Each case sets all three visibility flags but writes captions only for the
                // buttons it shows, so hidden buttons keep earlier captions. For example, YesNo
                // shows Yes and No with their captions and hides Cancel.
                switch (value)
                {
                    // Empty hides every button and is DialogService's default, so the popup then
                    // closes only through its timeout or a direct close call.
                    case MessageBoxUIButton.Empty:
                        IsYesBtnShown = false;
                        IsCancelBtnShown = false;
                        IsNoBtnShown = false;
                        break;
                    case MessageBoxUIButton.OK:
                        IsYesBtnShown = true;
                        IsCancelBtnShown = false;
                        IsNoBtnShown = false;
                        YesBtnContent = Resources.STR_BUTTON_OK;
                        break;
                    // The only case that shows the Cancel button.
                    case MessageBoxUIButton.Cancel:
                        IsYesBtnShown = false;
                        IsCancelBtnShown = true;
                        IsNoBtnShown = false;
                        CancelBtnContent = Resources.STR_BUTTON_OVERLAY_CANCEL;
                        break;
                    case MessageBoxUIButton.Restart:
                        IsYesBtnShown = true;
                        IsCancelBtnShown = false;
                        IsNoBtnShown = true;
                        YesBtnContent = Resources.STR_BUTTON_OVERLAY_RESTART_AND_LAUNCH;
                        NoBtnContent = Resources.STR_BUTTON_OVERLAY_NOT_NOW;
                        break;
                    // OKCancel, StartOver, YesCancel, Restart and Update all put their second
                    // choice on the No button rather than on the Cancel button.
                    case MessageBoxUIButton.OKCancel:
                        IsYesBtnShown = true;
                        IsCancelBtnShown = false;
                        IsNoBtnShown = true;
                        YesBtnContent = Resources.STR_BUTTON_OK;
                        NoBtnContent = Resources.STR_BUTTON_OVERLAY_CANCEL;
                        break;
                    case MessageBoxUIButton.YesNo:
                        IsYesBtnShown = true;
                        IsCancelBtnShown = false;
                        IsNoBtnShown = true;
                        YesBtnContent = Resources.STR_BUTTON_YES;
                        NoBtnContent = Resources.STR_BUTTON_NO;
                        break;
                    case MessageBoxUIButton.Done:
                        IsYesBtnShown = true;
                        IsCancelBtnShown = false;
                        IsNoBtnShown = false;
                        YesBtnContent = Resources.STR_BUTTON_DONE;
                        break;
                    case MessageBoxUIButton.StartOver:
                        IsYesBtnShown = true;
                        IsCancelBtnShown = false;
                        IsNoBtnShown = true;
                        YesBtnContent = Resources.STR_BUTTON_START_OVER;
                        NoBtnContent = Resources.STR_BUTTON_OVERLAY_CANCEL;
                        break;
                    case MessageBoxUIButton.GoToLink:
                        IsYesBtnShown = true;
                        IsCancelBtnShown = false;
                        IsNoBtnShown = false;
                        YesBtnContent = Resources.STR_BUTTON_GO_TO_LINK;
                        break;
                    case MessageBoxUIButton.YesCancel:
                        IsYesBtnShown = true;
                        IsCancelBtnShown = false;
                        IsNoBtnShown = true;
                        YesBtnContent = Resources.STR_YES_CANCEL;
                        NoBtnContent = Resources.STR_BUTTON_DO_NOT_CANCEL;
                        break;
                    case MessageBoxUIButton.Update:
                        IsYesBtnShown = true;
                        IsCancelBtnShown = false;
                        IsNoBtnShown = true;
                        YesBtnContent = Resources.STR_BUTTON_OVERLAY_UPDATE;
                        NoBtnContent = Resources.STR_BUTTON_OVERLAY_NOT_NOW;
                        break;
                    default:
                        // All eleven enum members have a case, so this is reached only by a value
                        // cast from an out-of-range number.
                        throw new NotSupportedException("This button type is not supported.");
                }
            }
        }

        #endregion

        #region PopupLayerViewModel

        /// <summary>
        /// Theme name as text, taken from App.s_appTheme in the constructor.
        /// </summary>
        private string s_appTheme;

        public string AppTheme
        {
            get { return s_appTheme; }
            set { Set(ref s_appTheme, value); }
        }

        #endregion
        #endregion
    }
}
