using System;
using WinIso2Usb.Constants;
using WinIso2Usb.ViewModels;

namespace WinIso2Usb.Helpers
{
    /// <summary>Moves through the pages of the current mode (the lists that ViewModelLocator builds).</summary>
    public interface INavigationService
    {
        RunningMode CurrentRunningMode { get; set; }

        string CurrentNodeName { get; set; }

        NavigationNode CurrentNavigationNode { get; }

        uint CalculateCurrentModeSteps();

        void MoveBySteps(int steps, object para = null);

        void ReturnToStart(NavigationType startPageNavigationType, object para = null);
    }

    /// <summary>The popup and startup layers over the main frame.</summary>
    public interface IDialogService
    {
        PopupLayerViewModel PopupLayerViewModel { get; }

        StartupLayerViewModel StartupLayerViewModel { get; }

        Action<bool> ShowPopUpEvent { get; set; }

        Action<bool> ShowStartUpEvent { get; set; }

        void ShowPopupLayer(string message, PopupLayerViewModel.MessageBoxUIIcon icon = PopupLayerViewModel.MessageBoxUIIcon.Wait,
            PopupLayerViewModel.MessageBoxUIButton button = PopupLayerViewModel.MessageBoxUIButton.Empty, Action<bool> handler = null, int timeout = 0);

        void ShowPopupAboutBox(Action<bool> handler = null, int timeout = 0);

        void ClosePopupLayer();

        void ShowStartupLayer(Action<bool> handler = null);

        void CloseStartupLayer();
    }

    /// <summary>What moves the wizard from page to page.</summary>
    public interface IOSRINavigatable
    {
        void MoveForward(object parameter = null);

        void MovePrevious(object parameter = null);

        void MoveToStart(object parameter = null);
    }
}
