using System;
using System.Runtime.CompilerServices;

namespace Deployer
{
    // Deploy's windows, used only where the WPF program runs (Mono has no WPF: the methods that name WPF types, WindowHelper's
    // too, are never compiled there).
    partial class Deploy
    {
        private static bool WindowsRun => Type.GetType(Program.WpfApplicationType)?.GetProperty("Current")?.GetValue(null) != null;

        /// <summary>The program's exit code becomes the first failure (the rule of WindowHelper.NotifyError).</summary>
        internal static void NotifyError(xmlhelper.Result.InstallResultCode code)
        {
            if (code != xmlhelper.Result.InstallResultCode.SUCCESS && Environment.ExitCode == 0)
                Environment.ExitCode = (int)code;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool AskToContinueOnBattery() => new PowerCheckNotifyUI().ShowDialog() == true;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OpenProgressWindow()
        {
            var window = new UpdatingWindow();
            window.RunInSilentMode(_silentMode);
            _window = window;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowStep(string step, int secondsLeftBefore, int secondsLeftAfter)
        {
            int total;
            GetWholeDeploymentTimeSeconds(out total);
            ((UpdatingWindow)_window).InstallationStart(step, total, secondsLeftBefore, secondsLeftAfter);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CloseProgressWindow(bool isSuccessful) => ((UpdatingWindow)_window).InstallationEnd(isSuccessful);
    }
}
