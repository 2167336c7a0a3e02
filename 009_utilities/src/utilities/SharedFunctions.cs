using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Windows;
using System.Windows.Shell;

using Management = System.Management;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace utilities
{
    public interface IInitializable
    {
        void Initialize();
    }

    /// <summary>
    /// Both capture methods return Task, so callers can await the end of capturing. Activate is
    /// synchronous.
    /// </summary>
    public interface ICapturableWindow
    {
        /// <summary>
        /// Capture screens by given parameters.
        /// </summary>
        Task CaptureScreensByCultures(string viewName, List<string> cultures);

        /// <summary>
        /// Capture all culture screens.
        /// </summary>
        /// <param name="viewName"> View's unique name.<br/>
        /// the view descendent's class name if this is a <see cref="Window"/> view.<br/>
        /// the view descendent's <code>view.ViewName</code> value if this is a <see cref="CommonContentControl"/>.<br/>
        /// </param>
        Task CaptureAllCulturesScreens(string viewName);

        /// <summary>
        /// Activate the view widget.
        /// </summary>
        void Activate();
    }
}
