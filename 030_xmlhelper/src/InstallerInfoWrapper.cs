/*
 * Converts a list of InstallerInfo to and from a windows_installers XML element. Build emits one
 * installer element per item, with a program node and a leaf-file node from Common's config
 * helpers plus priority, arguments, estimated seconds and the Windows-installer flag. Parse walks
 * the installer children under a given parent and reads the same parts back, using defaults for
 * missing or unparsable values. DeployConfig calls Build to embed the element under its root and
 * calls Parse with that root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using utilities;
using SUF = utilities.Utils;
using LogWrapper;
using xmlhelper.Win;

namespace xmlhelper
{
    public class InstallerInfoWrapper
    {
        private const string NodeTag_windows_installers = "windows_installers";
        private const string NodeTag_installer = "installer";
        private const string NodeTag_installer_priority = "priority";
        private const string NodeTag_installer_arguments = "arguments";
        private const string NodeTag_installer_estimated_seconds = "estimated_seconds";
        private const string NodeTag_installer_is_win_installer = "win_installer";
        /// <summary>
        /// When the list is null or empty, this gives an empty but non-null windows_installers
        /// element, so the caller can add it directly. Every path shown returns true.
        /// </summary>
        public static bool Build(List<InstallerInfo> installerInfos, out XElement installersNode)
        {
            bool bIsSuccessfull = true;
            installersNode = new XElement(NodeTag_windows_installers);
            if (installerInfos != null && 0 < installerInfos.Count)
            {
                XElement programNode;
                XElement leafFileNode;
                foreach (InstallerInfo installerInfo in installerInfos)
                {
                    Common.ProgramNodeConfig.Build(installerInfo.Program, out programNode);
                    Common.LeafFileNodeConfig.Build(installerInfo, out leafFileNode);

                    installersNode.Add(new XElement(NodeTag_installer,
                        programNode,
                        leafFileNode,
                        new XElement(NodeTag_installer_priority, installerInfo.Priority),
                        new XElement(NodeTag_installer_arguments, installerInfo.Arguments),
                        new XElement(NodeTag_installer_estimated_seconds, installerInfo.EstimatedSeconds),
                        new XElement(NodeTag_installer_is_win_installer, installerInfo.IsWinInstaller)
                    ));
                }
            }
            return bIsSuccessfull;
        }


        /// <summary>
        /// Expects the element that contains windows_installers, not that element itself. It
        /// returns true once windows_installers is found, even with no installer children. In that
        /// case installerInfos stays null instead of an empty list, so callers must handle null.
        /// </summary>
        public static bool Parse(XElement installersParentNode, out List<InstallerInfo> installerInfos)
        {
            bool bIsSuccessfull = false;
            installerInfos = null;
            if (installersParentNode == null)
            {
                LogWrapper.Logger.Fatal("installersParentNode is null");
            }
            else
            {
                XElement rootNode = installersParentNode.Element(NodeTag_windows_installers);
                if (rootNode == null)
                {
                    LogWrapper.Logger.Warn("windows installers node doesn't exit");
                }
                else
                {
                    bIsSuccessfull = true;
                    IEnumerable<XElement> installerNodes = rootNode.Elements(NodeTag_installer);
                    LogWrapper.Logger.InfoIf(installerNodes != null, "windows installerNodes is null");
                    if (installerNodes != null)
                    {
                        List<XElement> installerNodeList = installerNodes.ToList();
                        if (installerNodeList == null || 0 >= installerNodeList.Count)
                        {
                            LogWrapper.Logger.Info("installerNodeList is empty");
                        }                       
                        else
                        {
                            installerInfos = new List<InstallerInfo>();
                            XElement node;
                            ProgramInfo program;
                            FullFileInfo fileInfo;
                            foreach (XElement installerNode in installerNodeList)
                            {
                                Common.ProgramNodeConfig.ParseByParentElement(installerNode, out program);
                                Common.LeafFileNodeConfig.ParseByParentElement(installerNode, out fileInfo);
                                string args;
                                // A missing arguments element gives null, while an empty one gives
                                // an empty string.
                                node = installerNode.Element(NodeTag_installer_arguments);
                                if (node != null)
                                {
                                    args = node.Value;
                                }
                                else
                                {
                                    args = null;
                                }

                                int priority = 0;
                                node = installerNode.Element(NodeTag_installer_priority);
                                // A missing priority leaves 0. Text that fails to parse is logged,
                                // and priority is also 0, because TryParse sets its out value to 0
                                // on failure; for example, "high" yields 0.
                                if (node != null && !int.TryParse(node.Value, out priority))
                                {
                                    LogWrapper.Logger.Fatal("priority(" + node.Value + ") is illegal! ");
                                }

                                // Estimated seconds default to 60 and are replaced only by a valid
                                // integer. The value is parsed into a temporary so a failed parse
                                // cannot reset the default to 0.
                                int estimatedSeconds = 60;
                                node = installerNode.Element(NodeTag_installer_estimated_seconds);
                                int estimatedSeconds_temp;
                                if (node != null && int.TryParse(node.Value, out estimatedSeconds_temp))
                                {
                                    estimatedSeconds = estimatedSeconds_temp;
                                }

                                bool isWindowsInstaller = false;
                                node = installerNode.Element(NodeTag_installer_is_win_installer);
                                if (node != null)
                                {
                                    // This uses a temporary for the same reason. TryParse accepts
                                    // true or false in any letter case, and anything else keeps
                                    // false.
                                    bool isWindowsInstaller_temp = false;
                                    if (bool.TryParse(node.Value, out isWindowsInstaller_temp))
                                    {
                                        isWindowsInstaller = isWindowsInstaller_temp;
                                    }
                                }

                                // Installers are added in document order; priority is stored here
                                // but not used for sorting.
                                InstallerInfo installerInfo = new InstallerInfo(program, fileInfo, args,
                                    estimatedSeconds, priority, isWindowsInstaller);
                                LogWrapper.Logger.Debug("installer:" + installerInfo.ToString());
                                installerInfos.Add(installerInfo);
                            }
                        }
                        
                    }                 
                }
            }

            return bIsSuccessfull;
        }

    }
}
