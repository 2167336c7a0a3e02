/*
 * Drives two overlay layers over the main frame: a popup (message box or about box) and a startup
 * layer. It fills their view models and flips the main frame view model's visibility flags. Each
 * Show method hides the main frame, stores a handler that first closes its layer and then calls
 * the caller's handler, and signals the view through ShowPopUpEvent or ShowStartUpEvent with true.
 * The matching Close method signals false and shows the main frame again. The show and close
 * methods all reach the main frame through a locator looked up in application resources under
 * "mainViewModelLocator", so that resource must exist before they are called.
 */
using System;
using System.Windows;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using System.Threading;
using WinIso2Usb.ViewModels;
using WinIso2Usb.Resx;
using System.Windows.Controls;

namespace WinIso2Usb.Helpers
{
    public class DialogService : IDialogService
    {
        /// <summary>
        /// Static, so it is shared by all instances; each constructor call and each lazy Instance
        /// lookup overwrite it with a fresh lookup.
        /// </summary>
        private static ViewModelLocator vmLocator;
        private static IDialogService _instance;

        public DialogService()
        {
            vmLocator = Application.Current?.TryFindResource("mainViewModelLocator") as ViewModelLocator;
            this.PopupLayerViewModel = new PopupLayerViewModel();
            this.StartupLayerViewModel = new StartupLayerViewModel();
        }

        /// <summary>
        /// Resolved lazily from the locator's DialogService property. If the resource or that
        /// property is null, null is returned and the lookup is tried again on the next access.
        /// </summary>
        public static IDialogService Instance
        {
            get
            {
                if (_instance == null)
                {
                    vmLocator = Application.Current.TryFindResource("mainViewModelLocator") as ViewModelLocator;
                    _instance = vmLocator?.DialogService;
                }

                return _instance;
            }
        }

        public PopupLayerViewModel PopupLayerViewModel { get; private set; }

        public StartupLayerViewModel StartupLayerViewModel { get; private set; }

        /// <summary>
        /// Whatever is assigned here receives true when the popup is shown and false when it is
        /// closed.
        /// </summary>
        public Action<bool> ShowPopUpEvent { get; set; }
        public Action<bool> ShowStartUpEvent { get; set; }
        // Popup Layer
        public void ShowPopupLayer(string message, PopupLayerViewModel.MessageBoxUIIcon icon = PopupLayerViewModel.MessageBoxUIIcon.Wait, 
            PopupLayerViewModel.MessageBoxUIButton button = PopupLayerViewModel.MessageBoxUIButton.Empty, Action<bool> handler = null, int timeout = 0)
        {
            if (PopupLayerViewModel != null)
            {
                vmLocator.MainFrameViewModel.IsMainFrameShown = false;
                PopupLayerViewModel.Message = message;
                PopupLayerViewModel.MessageBoxImage = icon;
                PopupLayerViewModel.MessageBoxButton = button;
                // Multicast delegate: the close step is added first, so the layer is already
                // closed when the caller's handler receives the button result.
                Action<bool> defaultHandler = e => { ClosePopupLayer(); };
                if (handler != null)
                {
                    defaultHandler += handler;
                }

                PopupLayerViewModel.Handler = defaultHandler;

                ShowPopUpEvent?.Invoke(true);
            }

            // Timeout is in milliseconds, and 0 means the popup stays until a handler closes it.
            // For example, 3000 sleeps a thread-pool thread for three seconds and then calls
            // ClosePopupLayer from that thread.
            if (timeout != 0)
            {
                var vvv = Task.Run(() =>
                {
                    Thread.Sleep(timeout);
                    ClosePopupLayer();
                });
            }
        }

        public void ShowPopupAboutBox(Action<bool> handler = null, int timeout = 0)
        {
            if (PopupLayerViewModel != null)
            {
                vmLocator.MainFrameViewModel.IsMainFrameShown = false;
                PopupLayerViewModel.Message = null;

                PopupLayerViewModel.MessageBoxImage = PopupLayerViewModel.MessageBoxUIIcon.Null;
                PopupLayerViewModel.MessageBoxButton = PopupLayerViewModel.MessageBoxUIButton.Empty;

                // Switches the popup to its about-box content; ClosePopupLayer clears it again.
                PopupLayerViewModel.IsAboutBoxShown = true;

                Action<bool> defaultHandler = e => { ClosePopupLayer(); };
                if (handler != null)
                {
                    defaultHandler += handler;
                }

                PopupLayerViewModel.Handler = defaultHandler;

                ShowPopUpEvent?.Invoke(true);
            }

            if (timeout != 0)
            {
                var vvv = Task.Run(() =>
                {
                    Thread.Sleep(timeout);
                    ClosePopupLayer();
                });
            }
        }

        public void ClosePopupLayer()
        {
            ShowPopUpEvent?.Invoke(false);
            // Resetting the flag here means a later ShowPopupLayer shows the plain message box
            // rather than the about box.
            PopupLayerViewModel.IsAboutBoxShown = false;
            vmLocator.MainFrameViewModel.IsMainFrameShown = true;
        }

        public void ShowStartupLayer(Action<bool> handler = null)
        {
            if (StartupLayerViewModel != null)
            {
                // These two flags are set together here and reversed together in
                // CloseStartupLayer.
                vmLocator.MainFrameViewModel.IsStartupShown = true;
                vmLocator.MainFrameViewModel.IsMainFrameShown = false;

                Action<bool> defaultHandler = e => { CloseStartupLayer(); };
                if (handler != null)
                {
                    defaultHandler += handler;
                }

                StartupLayerViewModel.Handler = defaultHandler;

                ShowStartUpEvent?.Invoke(true);

                // Start a task to close layer in 5 seconds.
                Task.Run(() =>
                {
                    // This timer starts on every show and is independent of the handler.
                    // CloseStartupLayer therefore runs after 5000 ms even if the handler already
                    // closed the layer.
                    Thread.Sleep(5000);
                    CloseStartupLayer();
                });
            }
        }

        public void CloseStartupLayer()
        {
            ShowStartUpEvent?.Invoke(false);
            vmLocator.MainFrameViewModel.IsStartupShown = false;
            vmLocator.MainFrameViewModel.IsMainFrameShown = true;
        }
    }
}
