/*
 * Writes and reads installer result files as XML. InstallResultInfo carries one installer's
 * outcome. GeneralInstallResultWrapper turns a list of them, plus an optional retry message, into
 * a "result" document, can parse that document back, and can delete it. Each subclass fixes the
 * file name under the given base folder: deploy_result.xml holds a whole list, while
 * install_result.xml wraps exactly one result. Each installer element holds the return code,
 * restart flag, failure reason, warning, log path, and a program node built and parsed by
 * Common.ProgramNodeConfig.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using utilities;

namespace xmlhelper.Result
{
    #region InstallResultInfo
    /// <summary>
    /// Immutable record of one installer run. The optional failure and warning texts default to
    /// null.
    /// </summary>
    public class InstallResultInfo
    {
        public InstallResultCode ResultCode { get; private set; }
        public bool ShouldRestartSystem { get; private set; }
        public ProgramInfo ProgInfo { get; private set; }
        public string LogFullPath { get; private set; }
        public string Fail_reason { get; private set; }
        public string Warning_message { get; private set; }

        public InstallResultInfo(
            InstallResultCode resultCode,
            bool shouldRestartSystem,
            ProgramInfo progInfo,
            string logFullPath,
            string fail_reason = null,
            string warning_message = null
            )
        {
            this.ResultCode = resultCode;
            this.ShouldRestartSystem = shouldRestartSystem;
            this.ProgInfo = progInfo;
            this.LogFullPath = logFullPath;
            this.Fail_reason = fail_reason;
            this.Warning_message = warning_message;
        }
    }
    #endregion

    #region GeneralInstallResultWrapper
    public abstract class GeneralInstallResultWrapper
    {
        private const string NodeTag_root = "result";
        private const string NodeTag_installers = "installers";
        private const string NodeTag_installers_installer = "installer";
        private const string NodeTag_RetryUpdate = "RetryUpdate";
        private const string NodeTag_log_log_full_path = "log_full_path";
        private const string NodeTag_log_log_returncode = "returncode";
        private const string NodeTag_returncode = "returncode";
        private const string NodeTag_need_restart = "need_restart";
        private const string NodeTag_fail_reason = "fail_reason";
        private const string NodeTag_warning_message = "warning_message";
        /// <summary>
        /// Name of the result file relative to the basePath given to Clean, Build and Parse; each
        /// subclass supplies it.
        /// </summary>
        private readonly string _fileName;

        public GeneralInstallResultWrapper(string fileName)
        {
            this._fileName = fileName;
        }
        /// <summary>
        /// Deletes the result file if present and ignores any deletion error. A null basePath does
        /// nothing.
        /// </summary>
        public void Clean(string basePath)
        {
            if (null != basePath)
            {
                string fullPath = Utils.UnifyFileFullName(basePath + "\\" + this._fileName);
                if (File.Exists(fullPath))
                {
                    try
                    {
                        File.Delete(fullPath);
                    }
                    catch (Exception)
                    { }
                }
            }
        }
        /// <summary>
        /// Writes the whole document in one save, overwriting any existing file. A false result
        /// means either the directory could not be created or saving threw. An empty or null retry
        /// string leaves out the RetryUpdate element, and an empty or null list still writes an
        /// empty installers element.
        /// </summary>
        public bool Build(string basePath, string strRetryUpdate, List<InstallResultInfo> resultList)
        {
            string fullPath = Utils.UnifyFileFullName(basePath + "\\" + this._fileName);
            bool isSuccessful = Utils.CreateFileDirectory(fullPath);
            if (isSuccessful)
            {
                XElement rootNode = new XElement(NodeTag_root);

                //Retry message
                if (!string.IsNullOrEmpty(strRetryUpdate))
                {
                    XElement retryNode = new XElement(NodeTag_RetryUpdate);
                    retryNode.Value = strRetryUpdate;
                    rootNode.Add(retryNode);
                }
                //installers
                XElement installersNode = new XElement(NodeTag_installers);
                if (resultList != null && 0 < resultList.Count)
                {
                    XElement installerNode, progNode;
                    foreach (InstallResultInfo info in resultList)
                    {
                        Common.ProgramNodeConfig.Build(info.ProgInfo, out progNode);
                        // The child order here does not matter to ParseInstallerNode, which looks
                        // children up by name. A null fail_reason or warning is written as an
                        // empty element, so after a round trip it reads back as an empty string,
                        // not null.
                        installerNode = new XElement(NodeTag_installers_installer,
                            new XElement(NodeTag_returncode, info.ResultCode),
                            new XElement(NodeTag_need_restart, info.ShouldRestartSystem),
                            new XElement(NodeTag_fail_reason, info.Fail_reason),
                            new XElement(NodeTag_warning_message, info.Warning_message),
                            new XElement(NodeTag_log_log_full_path, info.LogFullPath),
                            progNode
                        );
                        installersNode.Add(installerNode);
                    }
                }
                rootNode.Add(installersNode);

                //save to XML
                XDocument doc = new XDocument(rootNode);
                try
                {
                    doc.Save(fullPath);
                    isSuccessful = true;
                }
                catch (Exception e)
                {
                    LogWrapper.Logger.Fatal("doc.Save exception:" + e);
                    isSuccessful = false;
                }
            }
            else
            {
                LogWrapper.Logger.Fatal("Coding miss");
            }
            LogWrapper.Logger.Info("GeneralInstallResultWrapper.Build isSuccessful:" + isSuccessful);
            return isSuccessful;
        }
        /// <summary>
        /// The return code must parse as an InstallResultCode name or number, and need_restart must
        /// parse as a boolean ("true"/"false" in any case). The program node must also parse. If
        /// any of these fails, resultInfo is null. The three text fields are optional and become
        /// null only when their element is absent.
        /// </summary>
        public static bool ParseInstallerNode(XElement installerNode, out InstallResultInfo resultInfo)
        {
            InstallResultCode resultCode = InstallResultCode.FAIL_UNKNOWN;
            bool needRestart = false;
            string fail_reason = null;
            string warning_message = null;
            string full_log_path = null;
            ProgramInfo progInfo = null;

            XElement node = installerNode.Element(NodeTag_returncode);
            // Steps run in order and each one runs only if the one before succeeded, so the first
            // failure decides the outcome and later elements are not read.
            bool isSuccessful = ((node != null) && Enum.TryParse(node.Value, out resultCode));
            if (isSuccessful)
            {
                node = installerNode.Element(NodeTag_need_restart);
                isSuccessful = ((node != null) && Boolean.TryParse(node.Value, out needRestart));
            }
            if (isSuccessful)
            {
                isSuccessful = Common.ProgramNodeConfig.ParseByParentElement(installerNode, out progInfo);
            }
            if (isSuccessful)
            {
                node = installerNode.Element(NodeTag_fail_reason);
                fail_reason = node != null ? node.Value : null;
                node = installerNode.Element(NodeTag_warning_message);
                warning_message = node != null ? node.Value : null;
                node = installerNode.Element(NodeTag_log_log_full_path);
                full_log_path = node != null ? node.Value : null;
            }

            if (isSuccessful)
            {
                resultInfo = new InstallResultInfo(resultCode, needRestart, progInfo, full_log_path, fail_reason, warning_message);
            }
            else
            {
                resultInfo = null;
            }

            LogWrapper.Logger.Info("GeneralInstallResultWrapper.ParseInstallerNode isSuccessful:" + isSuccessful);
            return isSuccessful;
        }
        /// <summary>
        /// Returns true with a possibly empty list when the installers element exists and every
        /// installer parses. A missing file or installers element returns false with a null list. A
        /// malformed file makes XDocument.Load throw, and that exception reaches the caller.
        /// </summary>
        public bool Parse(string basePath, out string strRetryUpdate, out List<InstallResultInfo> resultList)
        {
            bool isSuccessful = false;
            string fullPath = Utils.UnifyFileFullName(basePath + "\\" + this._fileName);
            resultList = null;
            strRetryUpdate = null;
            if (!(new FileInfo(fullPath).Exists))
            {
                LogWrapper.Logger.Error("file (" + fullPath + ") doesn't exist");
            }
            else
            {
                XDocument doc = XDocument.Load(fullPath);
                if (doc == null || doc.Root == null)
                {
                    LogWrapper.Logger.Fatal("Load file failed");
                }
                else
                {

                    XElement rootNode = doc.Root;

                    //Retry message
                    XElement node = rootNode.Element(NodeTag_RetryUpdate);
                    if (node != null)
                    {
                        strRetryUpdate = node.Value;
                    }
                    //installers
                    XElement installersNode = rootNode.Element(NodeTag_installers);
                    if (null == installersNode)
                    {
                        LogWrapper.Logger.Fatal("installersNode can't be found");
                    }
                    else
                    {
                        IEnumerable<XElement> installerNodes = installersNode.Elements(NodeTag_installers_installer);
                        resultList = new List<InstallResultInfo>();
                        isSuccessful = true;
                        if (installerNodes != null)
                        {
                            List<XElement> lnodes = installerNodes.ToList();
                            if (lnodes != null && 0 < lnodes.Count)
                            {
                                InstallResultInfo resultInfo;
                                foreach (XElement installerNode in lnodes)
                                {
                                    if (ParseInstallerNode(installerNode, out resultInfo))
                                    {
                                        resultList.Add(resultInfo);
                                    }
                                    else
                                    {
                                        // The first bad installer stops the loop and returns
                                        // false, but resultList keeps the entries parsed before
                                        // it.
                                        isSuccessful = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            LogWrapper.Logger.Info("GeneralInstallResultWrapper.Parse isSuccessful:" + isSuccessful);
            return isSuccessful;
        }
    }
    #endregion

    #region DeployResultWrapper
    /// <summary>
    /// Result file for a deploy run that may cover several installers and carry a retry message; it
    /// adds nothing beyond the file name.
    /// </summary>
    public class DeployResultWrapper : GeneralInstallResultWrapper
    {
        private const string _fileName = "deploy_result.xml";
        public DeployResultWrapper() : base(DeployResultWrapper._fileName)

        { }

    }
    #endregion

    #region InstallResultWrapper
    /// <summary>
    /// Result file for a single installer run: Build writes one entry and Parse reads back only the
    /// first.
    /// </summary>
    public class InstallResultWrapper : GeneralInstallResultWrapper
    {
        private const string _fileName = "install_result.xml";
        public InstallResultWrapper() : base(InstallResultWrapper._fileName)
        {

        }
        public bool Build(string basePath, InstallResultInfo resultInfo)
        {
            List<InstallResultInfo> resultList = new List<InstallResultInfo>() { resultInfo };
            // An empty string makes the base Build leave out the RetryUpdate element.
            string retryUpdate = "";//use empty string if don't consider this field.
            return base.Build(basePath, retryUpdate, resultList);
        }
        public bool Parse(string basePath, out InstallResultInfo resultInfo)
        {
            List<InstallResultInfo> resultList;
            string retryUpdate;
            bool isSuccessful = base.Parse(basePath, out retryUpdate, out resultList);
            // A successful parse with no installer entries is treated as a failure here, because a
            // single result is required.
            if (isSuccessful && resultList != null && 0 < resultList.Count)
            {
                resultInfo = resultList[0];
            }
            else
            {
                isSuccessful = false;
                resultInfo = null;
            }
            return isSuccessful;
        }
    }
    #endregion
}
