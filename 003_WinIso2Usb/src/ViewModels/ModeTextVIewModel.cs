/*
 * Holds the step number, step title, step details and help text that the mode text area binds to.
 * It also exposes a command that opens the help document through Utility.OpenHelpDoc. All setters
 * go through the base class Set so that bindings are notified.
 */
using GalaSoft.MvvmLight.Command;
using System.Windows;
using WinIso2Usb.Constants;
using WinIso2Usb.Resx;
using WinIso2Usb.Utils;
using GalaSoft.MvvmLight.Threading;

namespace WinIso2Usb.ViewModels
{
    public class ModeTextViewModel : OSRIBaseViewModel
    {
        private bool _isShowHelp;

        private string _stepNumberText = string.Empty;

        /// <summary> property StepText </summary>
        private string _stepText = string.Empty;

        private string _stepInfoText = string.Empty;
        private string _helpText = string.Empty;

        public ModeTextViewModel()
        {
            // In the designer HelpCommand stays null, so help buttons bound to it have no command
            // there.
            if (!IsInDesignMode)
            {
                HelpCommand = new RelayCommand(OpenExcalHelpDoc);
            }
        }

        /// <summary>
        /// Null when Parent is not set or is not a MainFrameViewModel.
        /// </summary>
        private MainFrameViewModel Host => Parent as MainFrameViewModel;

        public string StepNumberText
        {
            get { return _stepNumberText; }
            set { Set(ref _stepNumberText, value); }
        }

        /// <summary> property StepText </summary>
        public string StepText
        {
            get { return _stepText; }
            set { Set(ref _stepText, value); }
        }

        public string StepInfoText
        {
            get { return _stepInfoText; }
            set { Set(ref _stepInfoText, value); }
        }

        public bool IsShowHelp
        {
            get { return _isShowHelp; }
            set { Set(ref _isShowHelp, value); }
        }

        /// <summary> property HelpText </summary>
        public string HelpText
        {
            get { return _helpText; }
            set { Set(ref _helpText, value); }
        }

        /// <summary> property HelpCommand </summary>
        public RelayCommand HelpCommand { get; private set; }

        private void OpenExcalHelpDoc()
        {
            WinIso2Usb.Utils.Utility.OpenHelpDoc();
        }
    }
}
