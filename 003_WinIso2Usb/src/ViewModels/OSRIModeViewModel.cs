/*
 * Mirrors the running mode: any PropertyChangedMessage<RunningMode> on the default messenger, such
 * as the one NavigationService sends, copies its NewValue into RunningMode.
 */
using System.Windows.Input;
using WinIso2Usb.Constants;

using GalaSoft.MvvmLight.Messaging;

namespace WinIso2Usb.ViewModels
{
    public class OSRIModeViewModel : OSRIBaseViewModel
    {
        private RunningMode _runningMode;

        public OSRIModeViewModel()
        {
            Messenger.Default.Register<PropertyChangedMessage<RunningMode>>(
                this, e => { RunningMode = e.NewValue; });
        }

        public RunningMode RunningMode
        {
            get { return _runningMode; }
            set { Set(ref _runningMode, value); }
        }

        public ICommand ModeSwitchCommand { get; set; }
    }
}
