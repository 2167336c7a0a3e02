/*
 * Backs the startup layer's close and minimize buttons. Close raises OnCloseEvent(true), which
 * MainFrameViewModel routes to CloseApp, and minimize minimizes the main window. Handler is only a
 * settable callback and is not invoked in this class.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Windows;
using System.Windows.Input;

namespace WinIso2Usb.ViewModels
{
    public class StartupLayerViewModel : OSRIBaseViewModel
    {
        #region [public]
        public Action<bool> OnCloseEvent;
        public StartupLayerViewModel()
        {
            CloseBtnCommand = new RelayCommand(OnClose, false);

            MinimizeBtnCommand = new RelayCommand(OnMinimize, false);
        }

        public ICommand CloseBtnCommand
        {
            get;
            private set;
        }

        public ICommand MinimizeBtnCommand
        {
            get;
            private set;
        }

        #endregion

        #region [PPPC]

        public Action<bool> Handler
        {
            get; set;
        }

        #endregion

        #region [private Func]
        /// <summary>
        /// This layer has no IsClosing flag. CloseApp checks the process guide's flag instead, so
        /// the closing wait popup is shown when this button closes the app.
        /// </summary>
        private void OnClose()
        {
            OnCloseEvent?.Invoke(true);
        }
        private void OnMinimize()
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }
        #endregion
    }
}
