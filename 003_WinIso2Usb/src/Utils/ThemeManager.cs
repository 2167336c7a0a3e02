/*
 * Switches the WPF application's look by mapping an AppTheme value to a XAML resource dictionary
 * and making it the only merged dictionary of the application's resources. Unknown themes leave
 * the current resources untouched.
 */
using System;
using System.Windows;

namespace WinIso2Usb.Utils
{
    public static class ThemeManager
    {
        /// <summary>
        /// Apply the specified theme to the current UI.
        /// </summary>
        /// <param name="app">The current application object.</param>
        /// <param name="theme">The new theme to apply.</param>
        public static void ApplyTheme(Application app, AppTheme theme)
        {
            try
            {
                var themeResource = GetThemeResourceDictionary(theme);
                // The null check covers the default case of GetThemeResourceDictionary, which
                // returns null for themes with no mapped file.
                if (themeResource?.Source != null)
                {
                    // Clearing removes every merged dictionary, not only the previous theme, so
                    // the theme file must hold all resources the UI expects.
                    app.Resources.MergedDictionaries.Clear();
                    app.Resources.MergedDictionaries.Add(themeResource);
                    LogWrapper.Logger.Info($"Succeeded to apply {theme} theme from the resource {themeResource.Source}.");
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Fatal($"Failed to apply theme {theme} to the application with exception {ex}.");
            }
        }

        public static ResourceDictionary GetThemeResourceDictionary(AppTheme theme)
        {
            var resourceDictionary = new ResourceDictionary();
            switch (theme)
            {
                case AppTheme.Cyberel:
                    // Setting Source loads the XAML at once; a missing file throws here, which
                    // ApplyTheme catches but other callers would receive.
                    resourceDictionary.Source = new Uri("Style\\Themes\\cyberelTheme.xaml", UriKind.Relative);
                    break;
                case AppTheme.Torritix:
                    resourceDictionary.Source = new Uri("Style\\Themes\\defaultTheme.xaml", UriKind.Relative);
                    break;
                default:
                    LogWrapper.Logger.Error($"Cannot find related resouce for the theme name {theme}!");
                    resourceDictionary = null;
                    break;
            }

            return resourceDictionary;
        }
    }
}
