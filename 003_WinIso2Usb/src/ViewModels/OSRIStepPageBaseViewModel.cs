/*
 * Base class for step pages. It holds the parent frame, an optional mode view model and a
 * parameter handed over during navigation. Host is Parent cast to MainFrameViewModel, so the
 * frame-wide commands and mode are reached through it.
 */
using GalaSoft.MvvmLight.Command;

namespace WinIso2Usb.ViewModels
{
    /// <summary>
    /// This view model is the base viewmodel for a page view..
    /// </summary>
    public class OSRIStepPageBaseViewModel : OSRIBaseViewModel
    {
        public OSRIModeViewModel OSRIMode { get; set; }

        /// <summary>
        /// When modeVM is given, parent must be a MainFrameViewModel. Otherwise Host is null and
        /// the mode setup throws.
        /// </summary>
        public OSRIStepPageBaseViewModel(OSRIBaseViewModel parent, OSRIModeViewModel modeVM = null)
        {
            Parent = parent;

            if (modeVM != null)
            {
                modeVM.Parent = this;
                OSRIMode = modeVM;
                OSRIMode.ModeSwitchCommand = new RelayCommand(Host.SwitchMode);
                OSRIMode.RunningMode = Host.NavigationService.CurrentRunningMode;
            }
        }

        public MainFrameViewModel Host
        {
            get { return this.Parent as MainFrameViewModel; }
        }

        /// <summary>
        /// MainFrameViewModel calls this from its CurrentPage setter each time the page becomes
        /// current, after the page indicator is updated. The base version does nothing.
        /// </summary>
        public virtual void SetPageInfo()
        {
        }

        public object PassInParameter
        {
            get;
            set;
        }
    }
}
