/*
 * Collects install-outcome fields through setter calls and writes them out as an install result
 * through xmlhelper's InstallResultWrapper. Each add_ method replaces the earlier value rather
 * than appending to it, so the last call wins, and dump writes whatever values are set when it is
 * called.
 */
using System.IO;

namespace PrisaRix
{
    class InstallResultGenerator
    {
        xmlhelper.Result.InstallResultCode ResultCode;
        bool ShouldRestartSystem;
        utilities.ProgramInfo ProgInfo;
        string LogFullPath;
        string Fail_reason;
        string Warning_message;

        public void add_returncode(xmlhelper.Result.InstallResultCode msg)
        {
            ResultCode = msg;
        }

        public void add_need_restart(bool msg)
        {
            ShouldRestartSystem = msg;
        }

        public void add_warning_message(string msg)
        {
            Warning_message = msg;
        }

        public void add_fail_reason(string msg)
        {
            Fail_reason = msg;
        }

        public void add_log_full_path(string msg)
        {
            LogFullPath = msg;
        }

        public void add_program_info(string name, string version, string publisher)
        {
            ProgInfo = new utilities.ProgramInfo(name, version, publisher);
        }

        /// <summary>
        /// Does nothing for a null or empty path. Otherwise only the directory part of path goes to
        /// Build, so C:\logs\result.xml yields C:\logs. Fields never set are written with their
        /// default values.
        /// </summary>
        public void dump(string path)
        {
            if (path == null || path == string.Empty)
                return;

            string directoryName = Path.GetDirectoryName(path);
            xmlhelper.Result.InstallResultWrapper TorritixInstallResult = new xmlhelper.Result.InstallResultWrapper();
            TorritixInstallResult.Build(directoryName, new xmlhelper.Result.InstallResultInfo(ResultCode, ShouldRestartSystem, ProgInfo, LogFullPath, Fail_reason, Warning_message));
        }
    }
}
