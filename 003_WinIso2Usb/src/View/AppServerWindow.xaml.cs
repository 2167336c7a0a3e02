/*
 * Hosts a dialog for choosing the server the app talks to, and scales its content to the window
 * size. The constructor shows the saved URL by checking the matching radio button, then wires the
 * handlers. After that, radio and dropdown changes write the URL into the shared EApiConfiguration
 * singleton and the service environment kind into ExcalDownloadSettings. OK saves the
 * configuration to the registry and, only if that succeeds, pushes the staging settings to the
 * download layer and resets the service client. A separate button picks a local zip file and
 * stores its path in the same configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using WinIso2Usb.Models;
using WinIso2Usb.Utils;
using WinIso2Usb.Utils.ExcaliburUtils;
using System.CodeDom;
using utilities;
using System.Windows.Forms;
using EsupportServiceClientLib;
using RegistryHelper = WinIso2Usb.Utils.RegistryHelper;

namespace WinIso2Usb.View
{
    /// <summary>
    /// Interaction logic for AppServerWindow.xaml
    /// </summary>
    public partial class AppServerWindow
    {
        /// <summary>
        /// Identifies the ScaleValue dependency property.
        /// </summary>
        public static readonly DependencyProperty ScaleValueProperty = DependencyProperty.Register("ScaleValue", typeof(double), typeof(AppServerWindow), new UIPropertyMetadata(1.0, OnScaleValueChanged, OnCoerceScaleValue));

        /// <summary>
        /// Only coerces when the target is an AppServerWindow and the value is non-null; any other
        /// object gets the value back unchanged.
        /// </summary>
        private static object OnCoerceScaleValue(DependencyObject o, object value)
        {
            AppServerWindow appServerWindow = o as AppServerWindow;
            if (appServerWindow != null && value != null)
                return appServerWindow.OnCoerceScaleValue((double)value);
            else
                return value;
        }

        private static void OnScaleValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AppServerWindow appServerWindow = o as AppServerWindow;
            if (appServerWindow != null && e.OldValue != null && e.NewValue != null)
                appServerWindow.OnScaleValueChanged((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// A NaN value becomes 1.0 and anything below 0.1 is raised to 0.1, so 0.05 becomes 0.1
        /// while 2.5 stays 2.5.
        /// </summary>
        protected virtual double OnCoerceScaleValue(double value)
        {
            if (double.IsNaN(value))
                return 1.0f;

            value = Math.Max(0.1, value);
            return value;
        }

        /// <summary>
        /// Left empty so a derived window can react to scale changes.
        /// </summary>
        protected virtual void OnScaleValueChanged(double oldValue, double newValue)
        {
        }

        public double ScaleValue
        {
            get { return (double)GetValue(ScaleValueProperty); }
            set { SetValue(ScaleValueProperty, value); }
        }
        /// <summary>
        /// Treats 450x300 as the base size and takes the smaller ratio so content fits both ways:
        /// at 900x450, x is 2 and y is 1.5, so the scale is 1.5.
        /// </summary>
        private void CalculateScale()
        {
            double yScale = ActualHeight / 300f;
            double xScale = ActualWidth / 450f;
            double value = Math.Min(xScale, yScale);
            // Goes through the static coercion, which clamps only when ParentWindow is an
            // AppServerWindow.
            ScaleValue = (double)OnCoerceScaleValue(ParentWindow, value);
        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CalculateScale();
            // Every resize that leaves the window maximized puts it back to Normal, so this window
            // never stays maximized.
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = System.Windows.WindowState.Normal;
            }
        }

        public AppServerWindow()
        {
            this.InitializeComponent();

            this.DataContext = EApiConfiguration.Instance;
            // Runs before the Checked handlers are attached, so setting the initial radio does not
            // trigger RB_Checked and does not reload the custom URL from the registry.
            SetRadio(EApiConfiguration.Instance.ServerUrl);
            this.rbCUSTOM.Checked += this.RB_Checked;
            this.rbPROD.Checked += this.RB_Checked;
            this.rbSIT.Checked += this.RB_Checked;
            this.rbSTAGING.Checked += this.RB_Checked;
            // Only the staging radio has an Unchecked handler, which clears the staging fields
            // when the user leaves it.
            this.rbSTAGING.Unchecked += this.RB_UnChecked;
            this.cbSTAGING.SelectionChanged += this.CB_SelectionChanged;
            this.rbARCHER.Checked += this.RB_Checked;
        }

        /// <summary>
        /// Shared by every radio button; it tests each one in turn instead of using the sender, and
        /// later blocks can override visibility set by earlier ones.
        /// </summary>
        private void RB_Checked(object sender, RoutedEventArgs e)
        {
            if (this.rbSIT.IsChecked.GetValueOrDefault())
            {
                EApiConfiguration.Instance.ServerUrl = "https://sit.service.example/";
                this.ServerURL.IsEnabled = false;
                ExcalDownloadSettings.esupportServiceEnvironmentKind = EsupportServiceClientFactory.EsupportServiceEnvironmentKind.SIT;
            }
            if (this.rbSTAGING.IsChecked.GetValueOrDefault())
            {
                EApiConfiguration.Instance.ServerUrl = "https://staging.gateway.example";
                // Staging is the only choice that fills in a staging version here; RB_UnChecked
                // clears it again.
                EApiConfiguration.Instance.StagingVerison = "4.0.0.0";
                this.ServerURL.IsEnabled = false;
                ExcalDownloadSettings.esupportServiceEnvironmentKind = EsupportServiceClientFactory.EsupportServiceEnvironmentKind.STAGING;
            }
            if (this.rbPROD.IsChecked.GetValueOrDefault())
            {
                EApiConfiguration.Instance.ServerUrl = "https://service.example/";
                this.ServerURL.IsEnabled = false;
                this.IsUseFullEAPI.Visibility = Visibility.Visible;
                this.IsEnableStaging.Visibility = Visibility.Hidden;
                ExcalDownloadSettings.esupportServiceEnvironmentKind = EsupportServiceClientFactory.EsupportServiceEnvironmentKind.Production;
            }
            else
            {
                this.IsUseFullEAPI.Visibility = Visibility.Hidden;
                this.IsEnableStaging.Visibility = Visibility.Visible;
            }

            if (this.rbARCHER.IsChecked.GetValueOrDefault())
            {
                EApiConfiguration.Instance.ServerUrl = "https://gateway.example";

                this.ServerURL.IsEnabled = false;
                this.IsUseFullEAPI.Visibility = Visibility.Visible;
                this.IsEnableStaging.Visibility = Visibility.Hidden;
                ExcalDownloadSettings.esupportServiceEnvironmentKind = EsupportServiceClientFactory.EsupportServiceEnvironmentKind.ARCHER;
            }

            // Custom enables the URL box and leaves the environment kind as it was.
            if (this.rbCUSTOM.IsChecked.GetValueOrDefault())
            {
                this.ServerURL.IsEnabled = true;
                string cusUrl = RegistryHelper.GetServerURL();
                // A blank registry value, or one equal to any of the four preset URLs, falls back
                // to the production URL, so custom mode never starts on a preset address.
                if (string.IsNullOrWhiteSpace(cusUrl))
                    EApiConfiguration.Instance.ServerUrl = "https://service.example/";
                else if (cusUrl == "https://sit.service.example/" || cusUrl == "https://staging.gateway.example" || cusUrl == "https://service.example/" || cusUrl == "https://gateway.example")
                    EApiConfiguration.Instance.ServerUrl = "https://service.example/";
                else
                    EApiConfiguration.Instance.ServerUrl = cusUrl;
            }
        }

        private void RB_UnChecked(object sender, RoutedEventArgs e)
        {
            // Acts only if staging is now unchecked; IsStaging goes false and the version becomes
            // empty.
            if (this.rbSTAGING.IsChecked == false)
            {
                EApiConfiguration.Instance.IsStaging = false;
                EApiConfiguration.Instance.StagingVerison = string.Empty;
            }
        }

        // event handler for dropdown
        private void CB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection is ignored, so clearing the dropdown leaves the environment kind
            // unchanged.
            if (cbSTAGING.SelectedItem != null)
                Select_StagingType();
        }

        // for esuppport server
        private void Select_StagingType()
        {
            // Index 0 maps to STAGING and index 1 to UATArcher; any other index, including -1 for
            // no selection, keeps the current kind.
            if (cbSTAGING.SelectedIndex == 0)
                ExcalDownloadSettings.esupportServiceEnvironmentKind = EsupportServiceClientFactory.EsupportServiceEnvironmentKind.STAGING;
            if (cbSTAGING.SelectedIndex == 1)
                ExcalDownloadSettings.esupportServiceEnvironmentKind = EsupportServiceClientFactory.EsupportServiceEnvironmentKind.UATArcher;
        }

        /// <summary>
        /// Maps a stored URL to its radio button by exact string match. A trailing slash counts, so
        /// any near-match goes to the custom branch.
        /// </summary>
        private void SetRadio(string url)
        {
            switch (url)
            {
                case "https://sit.service.example/":
                    this.rbSIT.IsChecked = true;
                    this.ServerURL.IsEnabled = false;
                    this.IsUseFullEAPI.Visibility = Visibility.Hidden;
                    ExcalDownloadSettings.esupportServiceEnvironmentKind = EsupportServiceClientFactory.EsupportServiceEnvironmentKind.SIT;
                    break;
                case "https://staging.gateway.example":
                    this.rbSTAGING.IsChecked = true;
                    this.ServerURL.IsEnabled = false;
                    this.IsUseFullEAPI.Visibility = Visibility.Hidden;
                    // Staging takes its environment kind from the dropdown's current index instead
                    // of a fixed value.
                    Select_StagingType();
                    break;
                case "https://service.example/":
                    this.rbPROD.IsChecked = true;
                    this.ServerURL.IsEnabled = false;
                    this.IsUseFullEAPI.Visibility = Visibility.Visible;
                    this.IsEnableStaging.Visibility = Visibility.Hidden;
                    ExcalDownloadSettings.esupportServiceEnvironmentKind = EsupportServiceClientFactory.EsupportServiceEnvironmentKind.Production;
                    break;
                case "https://gateway.example":
                    this.rbARCHER.IsChecked = true;
                    this.ServerURL.IsEnabled = false;
                    this.IsUseFullEAPI.Visibility = Visibility.Visible;
                    this.IsEnableStaging.Visibility = Visibility.Hidden;
                    ExcalDownloadSettings.esupportServiceEnvironmentKind = EsupportServiceClientFactory.EsupportServiceEnvironmentKind.ARCHER;
                    break;
                // Any URL that is not a preset, including null or empty, selects custom and leaves
                // the environment kind unchanged.
                default:
                    this.rbCUSTOM.IsChecked = true;
                    this.ServerURL.IsEnabled = true;
                    this.IsUseFullEAPI.Visibility = Visibility.Hidden;
                    break;
            }
        }
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // If saving fails, nothing is pushed to the download settings and the dialog stays
            // open.
            if (EApiConfiguration.Instance.SaveRegistry())
            {
                // Copies the staging flag and version here, after a successful save, rather than
                // when the radio changes.
                ExcalDownloadSettings.IsStagingEnabled = EApiConfiguration.Instance.IsStaging;
                ExcalDownloadSettings.StagingVersion = EApiConfiguration.Instance.StagingVerison;

                ExcalSystemInfo.Instance.ExcaliburDownloadStyle = ExcalSystemInfo.ExcalDownloadStyle.Esupport;
                // Resets the service client after the environment kind and style are set, so its
                // next use picks up the new settings.
                EsupportServiceClient.Instance.Reset();

                this.Close();
            }
        }

        private void Browse_local_USBKEY_Click(object sender, RoutedEventArgs e)
        {
            string filter = @"USBKEY (.zip)|*.zip";
            string t;
            // A right-to-left UI culture uses the RTL dialog; otherwise the normal single-file
            // picker is used. Both use the zip filter.
            if (utilities.Utils.IsRightToLeft(System.Threading.Thread.CurrentThread.CurrentUICulture))
                t = FilePicker.OpenFormFileDialogWithRTL(filter);
            else
                t = FilePicker.OpenSingleFileDialog(filter);

            // File.Exists returns false for null or empty paths, so a cancelled dialog lands in
            // the else branch.
            if (File.Exists(t))
            {
                this.Txt_Local_USBKEY_Path.Text = EApiConfiguration.Instance.LocalUSBKeyPath = t;
        }
            else
            {
                // Keeps the text box and the configuration in step by clearing both when no
                // existing file was chosen.
                this.Txt_Local_USBKEY_Path.Text = EApiConfiguration.Instance.LocalUSBKeyPath = string.Empty;
            }
        }
    }
}
