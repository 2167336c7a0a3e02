using System;
using System.Windows.Forms;
using utilities;

namespace WinIso2Usb.Controls
{
    public static class FilePicker
    {
        public static string OpenSingleFileDialog(string filterFormat)
        {
            string result = string.Empty;
            try
            {
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                dialog.Filter = filterFormat;

                if (dialog.ShowDialog() == true)
                {
                    result = dialog.FileName;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                result = OpenFileDialogByWindowsForms(filterFormat);
            }
            catch (Exception Ex)
            {
                Utils.Log.Error("OpenSingleFileDialog catch a error: " + Ex.ToString());
            }

            return result;
        }

        private static string OpenFileDialogByWindowsForms(string filterFormat)
        {
            string result = string.Empty;
            try
            {
                using (OpenFileDialog dialog = new OpenFileDialog())
                {
                    dialog.Filter = filterFormat;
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
