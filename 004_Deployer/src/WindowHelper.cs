/*
 * Places this program's windows near a bottom corner of the work area. It keeps that position in
 * static margins, updated after each drag, so every later window opens where the user left the
 * last one. It also suppresses F4 key presses. Static helpers record a failing install result as
 * the process exit code and show a timed message box.
 */
using System;
using System.Windows;
using System.Windows.Input;
using NativeWrapper;
using xmlhelper;
using Result = xmlhelper.Result;
using LogWrapper;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Deployer
{
    class WindowHelper
    {
        private Window _targetWindow;

        private static int _windowMarginRight = 40;
        private static int _windowMarginBottom = 20;
                
        public WindowHelper(Window targetWindow)
        {
            _targetWindow = targetWindow;
            targetWindow.KeyDown += Window_KeyDown;
            targetWindow.KeyUp += Window_KeyUp;


            if (App.Direction == FlowDirection.LeftToRight)
            {
                // Left-to-right layouts sit at the right edge and right-to-left ones at the left;
                // both use the right margin.
                targetWindow.Left = SystemParameters.WorkArea.Width - targetWindow.Width - _windowMarginRight;
            }
            else
            {
                targetWindow.Left = _windowMarginRight;
            }

            targetWindow.Top = SystemParameters.WorkArea.Height - targetWindow.Height - _windowMarginBottom;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.SystemKey != Key.LeftAlt && e.SystemKey != Key.RightAlt &&
                e.Key != Key.LeftAlt && e.Key != Key.RightAlt)
            {
                // Alt+F4 arrives with Key set to System and SystemKey set to F4, so it passes the
                // Alt test and is marked handled, which keeps it from closing the window.
                if (e.SystemKey == Key.F4 || e.Key == Key.F4)
                {
                    e.Handled = true;
                }
            }
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
        }

        public void OnDragMoveEnd()
        {
            // For example, a work area width of 1920, a window width of 400 and a Left of 1480
            // give a right margin of 40.
            _windowMarginRight = (int) (SystemParameters.WorkArea.Width - _targetWindow.Width - _targetWindow.Left);
            _windowMarginBottom = (int)(SystemParameters.WorkArea.Height - _targetWindow.Height - _targetWindow.Top);
        }

        public static void NotifyError(Result.InstallResultCode resultCode)
        {
            if (resultCode != Result.InstallResultCode.SUCCESS)
            {
                Logger.Info("WindowHelper.NotifyError() resultCode:" + resultCode.ToString());
                // An exit code that already holds a failure is left alone, so the first reported
                // error wins.
                Result.InstallResultCode installResultCode = (Result.InstallResultCode) Environment.ExitCode;
                if (installResultCode == Result.InstallResultCode.SUCCESS)
                {
                    Environment.ExitCode = (int) resultCode;
                }
            }
        }

        public static int ShowAutoCloseMessageBox(string bodyContent, string caption, int milliseconds,
            WinAPI.MsgBoxStyle style = WinAPI.MsgBoxStyle.MB_ICONERROR | WinAPI.MsgBoxStyle.MB_OK)
        {
            return WinAPI.MessageBoxTimeout(System.IntPtr.Zero, bodyContent, caption, (int)style,
                0, milliseconds);
        }

        public static string GetWindowTitleString()
        {
            return " " + Resx.Resources.TitleLabelContent;
        }
    }
}
