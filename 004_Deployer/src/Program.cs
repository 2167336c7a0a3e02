using System;
using System.IO;
using System.Runtime.CompilerServices;
using xmlhelper.Result;

namespace Deployer
{
    /// <summary>
    /// Deployer.exe "downloadDir" [-ubs] [-m]: the WPF application (App, MainWindow) where WPF runs; where it can't (Mono),
    /// MainWindow's steps without its windows.
    /// </summary>
    static class Program
    {
        internal const string WpfApplicationType = "System.Windows.Application, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35";

        [STAThread]
        static int Main()
        {
            LogWrapper.Logger.Init(Path.Combine(DorviNor.MainOSContents.MainOSLogDir, @"plugin\deployer.log"), null, !utilities.Utils.IsReleaseBuild());
            if (Type.GetType(WpfApplicationType) != null)
                return RunApplication();
            LogWrapper.Logger.Info("Deployer: no WPF here, deploying without windows");
            return RunWithoutWindows(Environment.GetCommandLineArgs());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int RunApplication()
        {
            var app = new App();
            app.InitializeComponent();
            app.Run();
            return Environment.ExitCode;
        }

        /// <summary>MainWindow's start without windows: a wrong command line is logged and ends the program with an error.</summary>
        internal static int RunWithoutWindows(string[] args)
        {
            try
            {
                new Deploy(args).ExecuteDeploy();
            }
            catch (WrongParameterException ex)
            {
                LogWrapper.Logger.Error("Wrong parameter: " + ex.Message);
                Deploy.NotifyError(InstallResultCode.FAIL_UNKNOWN);
            }
            return Environment.ExitCode;
        }
    }
}
