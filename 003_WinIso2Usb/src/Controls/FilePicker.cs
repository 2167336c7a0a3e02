/*
 * Shows an open-file dialog and returns the chosen path, or an empty string on cancel or a logged
 * error. The Microsoft.Win32 dialog is tried first, and a COM failure there falls back to the
 * Windows Forms dialog, which the right-to-left entry point calls directly.
 */
using System;
using System.Windows.Forms;
using utilities;

namespace utilities
{
    public static class FilePicker
    {
        public static string OpenSingleFileDialog(string filterFormat, string initialDirectory = null)
        {
            // The empty default is what callers get on cancel and on any logged failure, so they
            // test for an empty string rather than null.
            string result = string.Empty;
            try
            {
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                dialog.Filter = filterFormat;
                dialog.InitialDirectory = initialDirectory;

                // This ShowDialog returns a nullable bool, so comparing with true treats both
                // false and null as a cancel.
                if (dialog.ShowDialog() == true)
                {
                    result = dialog.FileName;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                // Only COM failures retry with the Windows Forms dialog, which logs its own
                // errors.
                result = OpenFileDialogByWindowsForms(filterFormat, initialDirectory);
            }
            catch (Exception Ex)
            {
                Utils.Log.Error("OpenSingleFileDialog catch a error: " + Ex.ToString());
            }

            return result;
        }

        /// <summary>The Windows Forms dialog, which lays itself out right to left in such languages.</summary>
        public static string OpenFormFileDialogWithRTL(string filterFormat, string initialDirectory = null)
        {
            return OpenFileDialogByWindowsForms(filterFormat, initialDirectory);
        }

        private static string OpenFileDialogByWindowsForms(string filterFormat, string initialDirectory)
        {
            string result = string.Empty;
            try
            {
                using (OpenFileDialog dialog = new OpenFileDialog())
                {
                    dialog.Filter = filterFormat;
                    dialog.InitialDirectory = initialDirectory;
                    // With auto-upgrade off, Windows Forms shows the older dialog style instead of
                    // the newer one.
                    dialog.AutoUpgradeEnabled = false;
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        result = dialog.FileName;
                    }
                }
            }
            catch (Exception Ex)
            {
                Utils.Log.Error("OpenFileDialogByWindowsForms catch a error: " + Ex.ToString());
            }

            return result;
        }
    }
}
