using System.Drawing;
using System.Windows.Forms;

namespace SOSInstallerTool
{
    /// <summary>
    /// The tool's main window. It shows nothing to the user (borderless, transparent, off screen, out of the taskbar)
    /// and only carries the message loop that keeps the tool and its service host alive until InstallerMonitor ends it.
    /// </summary>
    public class MessageForm : Form
    {
        public MessageForm()
        {
            Text = Program.toolName;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(-32000, -32000);
            Size = new Size(1, 1);
            Opacity = 0;
        }
    }
}
