/*
 * Reads the supported-locale list from a signed backend manifest into a caller-supplied
 * SupportedLangFilter. Whether every locale is supported is recorded in the static
 * IsSupportAllLocale, which each call resets and LocaleInfoWrapper.Parse fills in through a ref,
 * so callers should read it after the call returns.
 */
using System;
using System.Linq;
using System.Xml;



namespace PrisaRix
{
    class SupportedLocalesParser
    {
        /// <summary>
        /// Holds the result of the most recent ParseBackendLocaleList call only, because every call
        /// resets it to false before parsing.
        /// </summary>
        public static bool IsSupportAllLocale = false;
        //parse locale list from backend catelogspackage manifest
        public static bool ParseBackendLocaleList(string backendManifestFilePath, ref xmlhelper.SupportedLangFilter langFilter)
        {
            bool flag = false;
            IsSupportAllLocale = false;
            if (string.IsNullOrEmpty(backendManifestFilePath))
            {
                LogWrapper.Logger.Fatal("backendManifestFilePath in empty!");
                flag = false;
            }
            else
            {
                try
                {
                    // A missing file is logged and gives false without throwing.
                    if (!(new System.IO.FileInfo(backendManifestFilePath)).Exists)
                    {
                        LogWrapper.Logger.Fatal("backendManifestFilePath not exist! " + backendManifestFilePath);
                        flag = false;
                    }
                    else
                    {
                        XmlNode signedManifestContentNode = utilities.UpdateChecker.GetSignedManifestContentNode(backendManifestFilePath, false, false);
                        if (signedManifestContentNode == null)
                        {
                            LogWrapper.Logger.Error("ResolveLocale get root node failed");
                            flag = false;
                        }
                        else
                        {
                            // The known manifest types are tried in order. The first one whose
                            // root tag matches exactly once decides the result, and the loop
                            // breaks there even if no locale node is found, which leaves flag
                            // false.
                            foreach (var manifest in xmlhelper.Backend.Manifests)
                            {
                                XmlNodeList nodelist = utilities.Utils.SelectNodes(signedManifestContentNode, manifest.XmlRootNodeTag);
                                if (nodelist != null && nodelist.Count == 1)
                                {
                                    XmlNodeList nodelist_tmp = utilities.Utils.SelectNodes(nodelist[0], xmlhelper.Common.LocaleInfoWrapper.NodeTag_supported_locale);
                                    // Exactly one supported-locale node is required; zero or
                                    // several nodes leave flag false and the filter untouched.
                                    if (nodelist_tmp != null && nodelist_tmp.Count == 1)
                                    {
                                        LogWrapper.Logger.Info("Found node for windows manifest.");
                                        flag = xmlhelper.Common.LocaleInfoWrapper.Parse(nodelist[0], xmlhelper.Common.LocaleInfoWrapper.NodeTag_supported_locale, ref langFilter, ref IsSupportAllLocale);
                                    }
                                    LogWrapper.Logger.FatalIf(flag, "ParseBackendLocaleList failed!");
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from file access or XML selection are logged and turned into a
                    // false result.
                    LogWrapper.Logger.Fatal("ParseFiles exception:" + ex);
                    flag = false;
                }
            }

            LogWrapper.Logger.Info("ParseBackendLocaleList isSuccessful:" + flag);
            return flag;
        }

    }

}
