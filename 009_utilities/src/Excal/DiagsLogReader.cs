/*
 * Finds the current and previous diagnostic XML logs under a base directory and loads each one
 * into its own DiagsLog. The constructor builds both paths and calls Load right away. Load always
 * loads the current log, and loads the previous one only when its file exists. _Load finds the
 * root element by name and hands it to DiagsLog.Parse. ReadESPAversion wraps all of this to pull
 * out one version string, falling back to "unknown".
 */
using System;
using System.IO;
using System.Xml;

namespace Excal
{
    public class DiagsLogReader
    {
        const string _curlog_relpath = @"EFI\Torritix\logs\diags_current.xml";
        const string _prevlog_relpath = @"EFI\Torritix\logs\diags_previous.xml";
        /// <summary>
        /// The field initializer runs before the constructor body, so this captures the working
        /// directory at construction time. It is used when pathBase is null or blank.
        /// </summary>
        string _path_base = Directory.GetCurrentDirectory();
        string _curlog_path = String.Empty;
        string _prevlog_path = String.Empty;

        public DiagsLog Current;
        public DiagsLog Previous;

        public DiagsLogReader(string pathBase = null) {
            // A whitespace-only pathBase is treated as absent.
            if(!string.IsNullOrEmpty(pathBase) && !string.IsNullOrWhiteSpace(pathBase)) {
                _path_base = pathBase;
            }
            _curlog_path = Path.Combine(_path_base, _curlog_relpath);
            _prevlog_path = Path.Combine(_path_base, _prevlog_relpath);

            Current = new DiagsLog();
            Previous = new DiagsLog();
            
            // If the current log file is missing, Load throws FileNotFoundException, so
            // construction itself fails.
            Load();
        }

        ///<summary>
        /// Deserialize a log file into DiagsLog object
        ///</summary>
        protected void _Load(ref DiagsLog log, string path) {
            LogWrapper.Logger.Debug("DiagsLog._Load()");

            // These checks sit outside the try, so their exceptions reach the caller. XML load and
            // parse errors inside the try are logged and swallowed, which can leave the log only
            // partly filled.
            if (log == null || string.IsNullOrEmpty(path))
                throw new ArgumentNullException();

            if (!File.Exists(path))
                throw new FileNotFoundException("Path: " + path);

            try {
                XmlDocument diagsXml = new XmlDocument();
                diagsXml.Load(path);

                // The document-level children include the XML declaration, named "xml", which goes
                // to the unknown branch.
                foreach (XmlNode node in diagsXml.ChildNodes) {
                    LogWrapper.Logger.Debug(node.Name);
                    if (node.Name == DiagsLog.N_ROOT) {
                        log.Parse(node);
                    } else {
                        LogWrapper.Logger.Debug("Unknown node: " + node.Name);
                    }
                }
            } catch (Exception ex) {
                LogWrapper.Logger.Error(string.Format("DiagsLog._Load() {0} error:{1} ", path, ex.ToString()));
            }
        }

        public static string ReadESPAversion(string espRoot) {
            string espa_ver = "unknown";
            LogWrapper.Logger.Info($"ReadEpsaVersion()");

            try {
                if (!String.IsNullOrEmpty(espRoot) && Directory.Exists(espRoot)) {
                    // Any exception from the constructor, including a missing current log, is
                    // caught below, and the result then stays "unknown".
                    string temp = new DiagsLogReader(espRoot).Current.epsaData.EpsaFullVersion;
                    if (!String.IsNullOrEmpty(temp))
                        espa_ver = temp;
                }
            } catch (Exception ex) {
                LogWrapper.Logger.Error($"ReadEpsaVersion() Exception: {ex}");
            }

            return espa_ver;
        }

        protected void Load() {
            LogWrapper.Logger.Debug("DiagsReader.Load()");
            _Load(ref Current, _curlog_path);

            // The previous log is optional; without it, Previous stays an empty DiagsLog.
            if (File.Exists(_prevlog_path))
                _Load(ref Previous, _prevlog_path);
        }
    }
}
