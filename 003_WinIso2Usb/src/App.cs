using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using EsupportServiceClientLib;
using TelemetryLib;
using TranslationExtensionAPI;
using utilities;
using WinIso2Usb.Models;
using WinIso2Usb.Utils;

namespace WinIso2Usb
{
    /// <summary>
    /// The program's shared state, read by its pages and jobs. The WPF application (App.xaml,
    /// <see cref="OSRecoveryToolApplication"/>) fills it at start; it holds no WPF type, so the jobs that need no
    /// window run without WPF.
    /// </summary>
    public static class App
    {
        /// <summary>The brand's theme (Torritix or Cyberel).</summary>
        public static AppTheme s_appTheme = AppTheme.Torritix;

        /// <summary>The user's answer on the privacy page: telemetry is sent only when true.</summary>
        public static bool privacyConstent;

        public static ManagePrivacyData managePrivacyData = Singleton<ManagePrivacyData>.Instance;

        /// <summary>The image (ISO, zip or Excalibur bundle) downloaded or chosen, that the USB key is made from.</summary>
        public static ImageInfo DownloadImage { get; set; }

        /// <summary>From the support API: for this computer?, the images of the service tag, the service tag.</summary>
        public static Tuple<bool, List<EsupportImageModel>, string> ProductImages { get; set; }

        /// <summary>Parallel connections of a download (1: a single stream).</summary>
        public static int MaxDownloadThreads { get; set; } = 4;

        /// <summary>The telemetry service; null when the program has no telemetry settings.</summary>
        public static PlatinumService PlatinumService { get; set; }

        /// <summary>Switches the texts to the language of the installed Windows (Ctrl+Alt+I on the update window).</summary>
        public static void SetCurrentLanguage()
        {
            CultureInfo language = CultureInfo.InstalledUICulture;
            Thread.CurrentThread.CurrentUICulture = language;
            Resx.Resources.Culture = language;
            TranslationManager.Instance.CurrentLanguage = language;
        }

        /// <summary>Shows the translation tags (!key!) in place of the translated texts (Ctrl+Alt+U on the update window).</summary>
        public static void ShowTranslationTagString()
        {
            TranslationManager.Instance.TranslationProvider = null;
        }
    }
}
