using System;
using System.Windows;
using System.Windows.Input;

namespace WinIso2Usb.Utils
{
    /// <summary>Shows the wait cursor over the program's windows until disposed.</summary>
    public class WaitCursor : IDisposable
    {
        private readonly Cursor _previous;

        public WaitCursor()
        {
            _previous = OnUI(() =>
            {
                Cursor previous = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;
                return previous;
            });
        }

        public void Dispose()
        {
            OnUI(() => Mouse.OverrideCursor = _previous);
        }

        private static T OnUI<T>(Func<T> action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            return dispatcher == null || dispatcher.CheckAccess() ? action() : dispatcher.Invoke(action);
        }
    }
}
