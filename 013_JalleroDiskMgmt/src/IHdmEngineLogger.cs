/*
 * Declares the logging contract: a settable log path, a bluescreen log directory, and five levels.
 * Each level has a plain method and an If variant that takes a leading bool, and every message is
 * a format string with params arguments.
 */
namespace Jallero.DiskMgmt
{
    public interface IHdmEngineLogger
    {
        string LogPath { get; set; }

        string BluescreenLogDir { get; set; }

        void Debug(string format, params object[] args);

        void DebugIf(bool condition, string format, params object[] args);

        void Error(string format, params object[] args);

        void ErrorIf(bool condition, string format, params object[] args);

        void Fatal(string format, params object[] args);

        void FatalIf(bool condition, string format, params object[] args);

        void Info(string format, params object[] args);

        void InfoIf(bool condition, string format, params object[] args);

        void Warn(string format, params object[] args);

        void WarnIf(bool condition, string format, params object[] args);
    }
}
