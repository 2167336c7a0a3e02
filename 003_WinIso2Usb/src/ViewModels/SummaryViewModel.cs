/*
 * View model for the final summary step. Loaded copies the chosen OS description, logo, Excalibur
 * flag and the selected USB or image info from Host, and in Local mode also the downloaded image
 * path, into bindable properties. It then rebuilds the QR code image for a fixed support address.
 * The QR code is also built lazily on first read of QRCodeImageSource, so the page can show it
 * before Loaded runs. Finish sends Host back to its start page. SetPageInfo fills the shared
 * header, showing the side image only outside Local mode.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using WinIso2Usb.Constants;

using TranslationExtensionAPI;
using WinIso2Usb.Models;
using System.Management;
using System.Windows.Controls;
using WinIso2Usb.Utils;

namespace WinIso2Usb.ViewModels
{
    public class SummaryViewModel : OSRIStepPageBaseViewModel
    {
        #region private Parameter
        private FlowDirection _flowDirection;

        /// <summary>
        /// QR code image of the support url
        /// </summary>
        protected ImageSource _qRCodeImageSource;
        private string _systemIconPath;
        private string _OSDescription;
        private bool _IsExcalibur;
        private string _SelectedUSBInfo;
        private ICommand _loadCommand;
        private ICommand _cmdFinish;
        /// <summary>
        /// Fixed address encoded into the QR code by GetQRCodeImageSource.
        /// </summary>
        private readonly string QRCodeUrl = "https://support.example/drivers/osiso/recoverytool/win";

        /// <summary>
        /// IsoFullPath is used for MUX 
        /// </summary>
        private string _IsoFullPath = string.Empty;

        public SummaryViewModel(MainFrameViewModel parent) : base(parent, null)
        {
            // Mirrors the page for right-to-left UI cultures. Otherwise FlowDirection keeps its
            // default left-to-right value.
            if (System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft == true)
            {
                FlowDirection = FlowDirection.RightToLeft;
            }
        }

        /// <summary>
        /// Set Window info, it will be called by summary page.
        /// </summary>
        public override void SetPageInfo()
        {
            // The header texts are the same in every mode. Only the note/image area depends on
            // CurrentRunningMode: Local mode hides it, and other modes show the image.
            Host.SetStepInfo(Resx.Resources.STR_STEP_4_SUMMARY, true);
            Host.SetPageDescription(string.Empty, Resx.Resources.STR_STEP_4_SUMMARY_CONTENT, string.Empty);
            if (Host.NavigationService.CurrentRunningMode == RunningMode.Local)
            {
                Host.HideNoteAndImage();
            }
            else
            {
                Host.DisplayImage();
            }
        }
        #endregion
        #region public parameters

        /// <summary>
        /// Right to left flow direction used in QRCode
        /// </summary>
        public FlowDirection FlowDirection
        {
            get { return _flowDirection; }
            set { Set(ref _flowDirection, value); }
        }

        public ImageSource QRCodeImageSource
        {
            get 
            {
                // Lazy build. A null field, either never built or left null because an earlier
                // build failed and returned null, makes each read try again.
                if (_qRCodeImageSource==null)
                {
                    _qRCodeImageSource = GetQRCodeImageSource();
                }
                return _qRCodeImageSource; 
            }
            // Set raises PropertyChanged, so a new image assigned in Loaded reaches the binding.
            set { Set(ref _qRCodeImageSource, value); }
        }

        public string SystemIconPath
        {
            get { return _systemIconPath; }
            set { Set(ref _systemIconPath, value); }
        }

        public string OSDescription
        {
            get { return _OSDescription; }
            set { Set(ref _OSDescription, value); }
        }

        public bool IsExcalibur
        {
            get { return _IsExcalibur; }
            set { Set(ref _IsExcalibur, value); }
        }

        public string SelectedUSBInfo
        {
            get { return _SelectedUSBInfo; }
            set { Set(ref _SelectedUSBInfo, value); }
        }

        public string IsoFullPath
        {
            get { return _IsoFullPath; }
            set { Set(ref _IsoFullPath, value); }
        }
        #endregion

        #region command
        public ICommand LoadedCommand
        {
            get
            {
                if (_loadCommand == null)
                {
                    _loadCommand = new RelayCommand(Loaded);
                }
                return _loadCommand;
            }
        }

        public ICommand CmdFinish
        {
            get
            {
                if (_cmdFinish == null)
                {
                    _cmdFinish = new RelayCommand(Finish);
                }
                return _cmdFinish;
            }
        }

        private void Loaded()
        {
            // The null-conditional reads leave these properties null when Host has no OS or USB
            // selection yet, instead of throwing.
            OSDescription = Host.SelectedOSInfo?.OSDescription;
            SystemIconPath = Host.SelectedOSInfo?.OSLogo;
            //get selected usb info || the image disk info
            SelectedUSBInfo = Host.SelectedUSBInfo?.ToSimpleString();
            // Defaults to false when no OS is selected, because the null-conditional yields a null
            // bool.
            IsExcalibur = Host.SelectedOSInfo?.IsExcaliburCapable ?? false;
            // The image path is only filled in Local mode, where App.DownloadImage is the source.
            // Every other mode, including a null NavigationService, gets an empty string.
            IsoFullPath = Host.NavigationService?.CurrentRunningMode == RunningMode.Local ? App.DownloadImage?.FullPath : string.Empty;

            // Rebuilds the QR code on each page load rather than relying on the cached copy from
            // the lazy getter.
            QRCodeImageSource = GetQRCodeImageSource();//refresh qrcode
        }

        protected void Finish()
        {
            // Returns to the start of the flow, passing no argument to MoveToStart.
            Host.MoveToStart(null);
        }

        public ImageSource GetQRCodeImageSource()
        {
            try
            {
                TranslationManager manager = new TranslationManager();
                manager.CurrentLanguage.Name.Split('-');
                // Renders a 250x250 GDI bitmap of the address and converts its HBITMAP into a WPF
                // BitmapSource the Image control can bind to.
                return Imaging.CreateBitmapSourceFromHBitmap(QRCodeHelper.GenerateQRCodeToImage(QRCodeUrl, 250, 250).GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            catch (Exception ex)
            {
                // Any failure is only logged. Returning null leaves the QR area empty and lets the
                // lazy getter try again on its next read.
                LogWrapper.Logger.Error("Set QRCodeImageSource error: " + ex.Message);
                return null;
            }
        }
        #endregion
    }
}
