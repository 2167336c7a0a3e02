/*
 * Keeps a map from application name to session ID in memory and saves it as an XML file: an
 * Applications root holding Application elements with Name and SessionId attributes. Initialize or
 * SetSessionFileFolder sets the folder and loads any existing file into the map.
 * GetApplicationSessionId and ResetSessionId add or change entries, mark the map dirty and call
 * SaveSessionData, which rewrites the whole file only when the map is dirty or a save is forced.
 * The folder field drives the path property, saving, loading and deleting, and a folder that is
 * null or missing makes the path empty, which turns saves into no-ops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Xml.Linq;

namespace utilities
{
    public class AppSessionManager : Singleton<AppSessionManager>
    {
        #region Constants
        public const string SESSION_FILE_NAME = "app_session_info.xml";
        /// <summary>
        /// Default folder under the machine-wide common application data directory;
        /// SessionFileExists looks for the file here rather than in the current folder.
        /// </summary>
        public static readonly string SessionXMLPath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Torritix\OS Recovery Tool\data\session\");
        private const string XML_ROOT_NAME = "Applications";
        private const string APP_NODE_NAME = "Application";
        private const string APP_NAME_ATTR = "Name";
        private const string APP_SESSION_ID_ATTR = "SessionId";
        #endregion

        #region Fields
        /// <summary>
        /// Application name to session ID; entries with an empty name or ID are skipped on both
        /// load and save.
        /// </summary>
        private Dictionary<string, string> _sessions;
        private bool _isSavingSessionData = false; // skips saving from GetApplicationSessionId while session data is being saved
        /// <summary>
        /// Static lock that guards the file write in SaveSessionData and the delete in
        /// RemoveSessionFile.
        /// </summary>
        private static object _syncLocker = new object();
        private bool _initialized = false;
        /// <summary>
        /// Set whenever the map changes; SaveSessionData writes only while this is set unless
        /// forced, and clears it after a successful write.
        /// </summary>
        private bool _isFileDirty = false;
        /// <summary>
        /// Folder holding the session file; it is null after a successful RemoveSessionFile, so
        /// CurrentSessionFileFullPath returns empty until a folder is set again.
        /// </summary>
        private string _currentSessionFolder;
        #endregion

        #region Constructor
        public AppSessionManager()
        {
            _sessions = new Dictionary<string, string>();
        }

        #endregion

        #region Public methods
        public void SetSessionFileFolder(string sessionFileFolder)
        {
            // The folder is normalized before loading; entries read from the file are merged into
            // the existing map, overwriting same-named apps, and do not set the dirty flag.
            _currentSessionFolder = FileUtils.GetValidFullPath(sessionFileFolder);
            loadSessionData();
            return;
        }

        public void Initialize(string saveSessionFileFolder)
        {
            try
            {
                // Runs once; later calls do nothing, even with a different folder, and an
                // exception leaves the flag unset so a later call tries again.
                if (!_initialized)
                {
                    // GetSessionFileFullPath falls back to the application base directory and
                    // creates the folder, but the argument as given is what gets stored as the
                    // current folder.
                    string fileFullPath = GetSessionFileFullPath(saveSessionFileFolder);
                    _currentSessionFolder = saveSessionFileFolder;
                    if (File.Exists(fileFullPath))
                    {
                        loadSessionData(fileFullPath);
                    }
                    else
                    {
                        // With no file yet, this writes one only if entries were added before
                        // initialization, because SaveSessionData skips a clean map without
                        // forceSave.
                        SaveSessionData();
                    }
                    _initialized = true;
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(string.Format("AppSessionManager initialize failed with exception: {0}", ex.ToString()));
            }
        }

        public string CurrentSessionFileFullPath
        {
            get
            {
                // Returns empty when the folder is null or does not exist; SaveSessionData and
                // ClearSessionFiles treat empty as nothing to write or delete.
                if (Directory.Exists(_currentSessionFolder))
                {
                    return Path.Combine(_currentSessionFolder, SESSION_FILE_NAME);
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                // The setter stores a folder, not a file path; null or blank values are ignored.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    _currentSessionFolder = value;
                }
            }
        }


        public bool SessionFileExists()
        {
            try
            {
                return File.Exists(GetSessionFileFullPath(SessionXMLPath));
            }
            catch (System.Exception ex)
            {
                LogWrapper.Logger.Error("AppSessionManager IsExistSessionFile failed with exception: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns empty for a null or empty name; otherwise it returns the stored ID, or a newly
        /// generated one when the name is missing or forceCreateNewId is true.
        /// </summary>
        public string GetApplicationSessionId(string applicationName, bool forceCreateNewId = false)
        {
            string sessionId = String.Empty;

            if (!String.IsNullOrEmpty(applicationName))
            {
                sessionId = getApplicationSessionIdInternal(applicationName, forceCreateNewId);
            }

            LogWrapper.Logger.Info("[AppSessionManager.GetApplicationSessionId] returned app session id is: " + sessionId);

            // The existence check uses the default folder, and the save writes only if the map is
            // dirty; it is skipped while another save is in progress.
            if (!_isSavingSessionData && !SessionFileExists())
            {
                LogWrapper.Logger.Info("[AppSessionManager.GetApplicationSessionId] try to save current session data into file: " + CurrentSessionFileFullPath);
                SaveSessionData();
            }
            return sessionId;
        }

        /// <summary>
        /// Adds or overwrites the entry and saves at once; returns false for empty arguments or an
        /// exception. SaveSessionData catches its own errors, so a true result reflects only the
        /// checks and the map update.
        /// </summary>
        public bool ResetSessionId(string applicationName, string sessionId)
        {
            bool result = false;
            try
            {
                if (!String.IsNullOrEmpty(applicationName) && !string.IsNullOrEmpty(sessionId))
                {
                    _sessions[applicationName] = sessionId;
                    _isFileDirty = true;
                    SaveSessionData();
                    result = true;
                }
            }
            catch(Exception ex)
            {
                result = false;
                LogWrapper.Logger.Error("Exception occurred when ResetSessionId : " + ex.ToString());
            }
            LogWrapper.Logger.Info(String.Format("ResetSessionId: applicationName={0} sessionId={1} result={2}", applicationName, sessionId, result));
            return result;
        }

        public bool ExportCurrentSessionFile(string destFileFullPath)
        {
            // Saves pending changes first so the copied file matches the current map.
            SaveSessionData();
            bool result = FileUtils.CopyFileQuietly(CurrentSessionFileFullPath, destFileFullPath);
            LogWrapper.Logger.Info(string.Format("Export current app session xml file to {0}, result is: {1}", destFileFullPath, result));
            return result;
        }

        public bool RemoveSessionFile()
        {
            bool result = false;
            // Holding the lock and checking the saving flag keeps the delete from running during a
            // write.
            lock (_syncLocker)
            {
                if (!_isSavingSessionData)
                {
                    result = FileUtils.DeleteFileQuietly(CurrentSessionFileFullPath);
                }
            }
            if(result)
            {
                // Clearing the folder stops further saves, since CurrentSessionFileFullPath then
                // returns empty.
                _currentSessionFolder = null;
            }
            LogWrapper.Logger.Info("Delete current app session xml file result is: " + result.ToString());
            return result;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The ID is the MD5 of the ASCII bytes of a fresh GUID string, computed by Utils.GetMD5.
        /// </summary>
        private string generateNewSessionId()
        {
            string oneTimeGuidString = Guid.NewGuid().ToString();
            return Utils.GetMD5(Encoding.ASCII.GetBytes(oneTimeGuidString));
        }

        private string getApplicationSessionIdInternal(string applicationName, bool forceCreateNewId)
        {
            // Replaces an existing ID when forced; either branch marks the map dirty so the next
            // save writes it.
            if (forceCreateNewId || !_sessions.ContainsKey(applicationName))
            {
                _sessions[applicationName] = generateNewSessionId();
                _isFileDirty = true;
            }

            string applicationSessionId = null;
            _sessions.TryGetValue(applicationName, out applicationSessionId);
            return applicationSessionId;
        }

        /// <summary>
        /// Rebuilds the whole document from the map and overwrites the file, since File.Create
        /// truncates it, writing UTF-8 without a byte order mark. Does nothing when the path is
        /// empty, or when the map is clean and forceSave is false.
        /// </summary>
        public void SaveSessionData(bool forceSave = false)
        {
            try
            {
                lock (_syncLocker)
                {
                    if (!String.IsNullOrEmpty(CurrentSessionFileFullPath) && (_isFileDirty || forceSave))
                    {
                        // Raised while writing so that GetApplicationSessionId and
                        // RemoveSessionFile skip their file actions; the finally block clears it
                        // even on failure.
                        _isSavingSessionData = true;
                        XElement rootElement = new XElement(XML_ROOT_NAME);

                        appendSessionData(rootElement);

                        XDocument xDocument = new XDocument();
                        xDocument.Add(rootElement);

                        FileUtils.CreateDirQuietly(_currentSessionFolder, false);
                        using (FileStream fs = File.Create(CurrentSessionFileFullPath))
                        {
                            using (StreamWriter sw = new StreamWriter(fs, new UTF8Encoding(false)))
                            {
                                xDocument.Save(sw);
                            }
                        }
                        // Cleared only after a successful write, so a failed save leaves the
                        // changes pending for the next call.
                        _isFileDirty = false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("AppSessionManager saveSessionData failed with exception: " + ex.ToString());
            }
            finally
            {
                _isSavingSessionData = false;
            }
        }

        public bool ClearSessionFiles()
        {
            bool result = false;
            try
            {
                // Deletes the folder that holds the session file through
                // FileUtils.DeleteDirQuietly, only when the file exists; the in-memory map and the
                // folder field stay as they are.
                string sessionFilePath = CurrentSessionFileFullPath;
                if (!String.IsNullOrEmpty(sessionFilePath) && File.Exists(sessionFilePath))
                {
                    result = FileUtils.DeleteDirQuietly(Path.GetDirectoryName(sessionFilePath),true);
                    LogWrapper.Logger.Info("Delete current app session xml directory and files ,result" + result.ToString());
                }
            }
            catch (Exception ex)
            {
                result = false;
                LogWrapper.Logger.Error("Exception occurred when delete current app session xml directory and files : " + ex.ToString());
            }
            return result;
        }

        public bool ClearAppSessionFile()
        {
            bool result = false;
            try
            {
                // Unlike RemoveSessionFile, this keeps the folder set, so the next dirty save
                // recreates the file; returns false when no file exists.
                string sessionFilePath = CurrentSessionFileFullPath;
                if (File.Exists(sessionFilePath))
                {
                    File.Delete(sessionFilePath);
                    result = true;
                    LogWrapper.Logger.Info("Delete current app session xml file ,result" + result.ToString());
                }
            }
            catch (Exception ex)
            {
                result = false;
                LogWrapper.Logger.Error("Exception occurred when delete current app session xml file : " + ex.ToString());
            }
            return result;
        }

        private void appendSessionData(XElement rootElement)
        {
            if(_sessions?.Count > 0)
            {
                foreach(var pair in _sessions)
                {
                    // Entries with an empty name or ID are dropped; for example, {"A":"x","B":""}
                    // writes a single Application element.
                    if (!string.IsNullOrEmpty(pair.Key) && !string.IsNullOrEmpty(pair.Value))
                    {
                        XElement appElement = new XElement(APP_NODE_NAME);
                        appElement.SetAttributeValue(APP_NAME_ATTR, pair.Key);
                        appElement.SetAttributeValue(APP_SESSION_ID_ATTR, pair.Value);
                        rootElement.Add(appElement);
                    }
                }
            }
        }

        private void loadSessionData(string sessionFileName = null)
        {
            try
            {
                // Reads the file at CurrentSessionFileFullPath and merges each Application
                // element's Name and SessionId into the map.
                if (File.Exists(CurrentSessionFileFullPath))
                {
                    var appNodes = XDocument.Parse(
                        File.ReadAllText(CurrentSessionFileFullPath, Encoding.UTF8)).Root.Elements(APP_NODE_NAME);
                    if (appNodes != null && appNodes.Count() > 0)
                    {
                        foreach (var node in appNodes)
                        {
                            // A node missing either attribute throws here; the catch logs it and
                            // stops loading, keeping the entries already merged.
                            string key = node.Attribute(APP_NAME_ATTR).Value;
                            string value = node.Attribute(APP_SESSION_ID_ATTR).Value;
                            if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                            {
                                _sessions[key] = value;
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                LogWrapper.Logger.Error(string.Format("Exception on loadSessionData:{0}", ex));
            }
        }


        /// <summary>
        /// To return the string of session file's full path with file name.
        /// </summary>
        /// <returns>A string of session file full path</returns>
        private string GetSessionFileFullPath(string sessionFileFolder)
        {
            // Falls back to the application base directory when the folder cannot be resolved, and
            // creates the folder if it is absent, before appending the session file name.
            string validFolder = FileUtils.GetValidFullPath(sessionFileFolder);
            if (string.IsNullOrEmpty(validFolder))
            {
                validFolder = AppDomain.CurrentDomain.BaseDirectory;
            }
            if (!Directory.Exists(validFolder))
            {
                FileUtils.CreateDirQuietly(validFolder, false);
            }
            return System.IO.Path.Combine(validFolder, AppSessionManager.SESSION_FILE_NAME);
        }



        #endregion
    }
}
