/*
 * Reads a signed update manifest into the install requirements that apply to this machine.
 * GetInstanceFromFile loads the XML and has UpdateChecker.verifyManifest check the file. It then
 * picks the biosid entry matching the platform ID, or an "any" entry, and reads the version and
 * exclusion properties grouped with it. Along the way it adds every build branch name and version
 * to the shared SystemBuildInfo instance and reads the optional silent-update agent version
 * window. A file that fails to load, fails verification or has no matching entry yields null
 * rather than a partial object.
 */
using System;
using System.Xml;
using System.Linq;
using LogWrapper;
using utilities;

namespace PrisaRix
{
    /// <summary>
    /// Instances come only from GetInstanceFromFile because the constructor is private; properties
    /// the manifest leaves out keep their defaults, so versions stay null and IsExcluded stays
    /// false.
    /// </summary>
    public class UpdateRequirement
    {
        /// <summary>
        /// Get the hardware configuration and update requirement from InstanceFiles.
        /// </summary>
        private UpdateRequirement()
        {
        }

        /// <summary>
        /// Element names and property key values looked up in the manifest; both the tag lookups
        /// and the switch compare exactly, so case matters.
        /// </summary>
        private const string biosTagName = "biosid";
        private const string propertyNodeName = "property";
        private const string iSexcludedAttributeName = "isexcluded";
        private const string requiredOSMinVersion = "requiredosversion.minversion";
        private const string requiredOSMaxVersion = "requiredosversion.maxversion";
        private const string requiredDUPMinVersion = "requireddupversion.minversion";
        private const string buildTagName = "buildbranch";
        private const string buildNameTag = "buildname";
        private const string buildVerTag = "buildversion";
        /// <summary>
        /// These two are whole element names, not property keys; ReadSilentAgentVersion finds them
        /// by tag name anywhere in the document.
        /// </summary>
        private const string SilentMinVersionKey = "silentupdate.if.agentminversion";
        private const string SilentMaxVersionKey = "silentupdate.if.agentmaxversion";
        //Property BISOID,means which machine this packages is supposed to run on
        public string BisoID { get; set; }

        //property DUPMinVersion, means which version of DUP is required
        public Version DUPMinVersion { get; set; }

        //property OSMinVersion,means what is the minimum OS version is required.
        public string OSMinVersion { get; set; }

        //property OSMaxVersion,means what is the maximum OS version is required.
        public string OSMaxVersion { get; set; }

        //property isexcluded,a boolean value suggesting exclude the DUP file use for update from sadu.config
        public bool IsExcluded { get; set; }

        // Silent Update may require the minimal version of Update Agent, 
        // we store required Agent Version from manifest file.
        public Version SilentAgentMinVersion { get; set; }
        public Version SilentAgentMaxVersion { get; set; }

        public static UpdateRequirement GetInstanceFromFile(string propertyFile)
        {
            UpdateRequirement updateRequirement = new UpdateRequirement();

            updateRequirement.BisoID = SMbios_utils.getPlatformID();
            Logger.Debug("Get PlatformID:" + updateRequirement.BisoID);
            XmlDocument doc = new XmlDocument();
            // With no resolver, Load does not fetch external resources such as DTDs or entities
            // that the file refers to.
            doc.XmlResolver = null;
            var nsmgr = new XmlNamespaceManager(doc.NameTable);
            // Property elements are queried through the "ns" prefix bound here to the XML
            // digital-signature namespace; in XPath an unprefixed name would only match elements
            // that have no namespace.
            nsmgr.AddNamespace("ns", "http://www.w3.org/2000/09/xmldsig#");

            try
            {
                doc.Load(propertyFile);
                Logger.Debug("Load " + propertyFile + " successfully");
            }
            catch
            {
                Logger.Error("Load " + propertyFile + " failed.");
                return null;
            }

            // Parsing runs first, so an unreadable file fails before verification; a file that
            // parses but fails verification also returns null.
            if (!UpdateChecker.verifyManifest(propertyFile, false))
            {
                Logger.Error("UpdateRequirement Signature error for property_overrides.xml");
                return null;
            }

            XmlNodeList biosIDXmlNodeList = doc.GetElementsByTagName(biosTagName);
            XmlNode firstNodeBiosID = null;
            XmlNode anyNodeBiosId = null;
            //GetBIOSID

            foreach (XmlNode node in biosIDXmlNodeList)
            {
                // An entry whose text equals the platform ID wins outright and ends the scan, even
                // when "any" entries came before it.
                if (node.InnerText == updateRequirement.BisoID)
                {
                    firstNodeBiosID = node;
                    break;
                }
                else if (node.InnerText == "any")
                {
                    // The first "any" entry becomes the fallback; a later "any" entry replaces it
                    // only when its group (the grandparent element) holds a property keyed
                    // isexcluded. Example: any(A), any(B with isexcluded), any(C with isexcluded)
                    // leaves C, while any(A), any(B without it) keeps A.
                    if (anyNodeBiosId == null)
                    {
                        anyNodeBiosId = node;
                    }
                    else
                    {
                        XmlNodeList propertiesInAnyNode =
                            node.ParentNode.ParentNode.SelectNodes("ns:property", nsmgr);
                        foreach (var prop in
                            propertiesInAnyNode)
                        {
                            if(((XmlNode)prop).Attributes["key"] != null && ((XmlNode)prop).Attributes["key"].Value == iSexcludedAttributeName)
                            {
                                anyNodeBiosId = node;
                                break;
                            }
                        }
                    }
                }
            }

            // With neither an exact nor an "any" entry, the manifest does not target this machine
            // and the result is null.
            if(firstNodeBiosID == null && anyNodeBiosId == null)
            {
                return null;
            }
            else if(firstNodeBiosID == null)
            {
                firstNodeBiosID = anyNodeBiosId;
            }

            // Requirement properties are children of the biosid element's grandparent. Unknown
            // keys are skipped, and a repeated key overwrites the earlier value.
            XmlNodeList requireProperties =
                firstNodeBiosID.ParentNode.ParentNode.SelectNodes("ns:property", nsmgr);
            foreach (XmlNode node in requireProperties)
            {
                if (node.Attributes["key"] != null)
                {
                    switch (node.Attributes["key"].Value)
                    {
                        case requiredDUPMinVersion:
                            updateRequirement.DUPMinVersion = ConvertStrToVersion(node.InnerText.Trim());
                            break;
                        case requiredOSMinVersion:
                            updateRequirement.OSMinVersion = node.InnerText.Trim();
                            break;
                        case requiredOSMaxVersion:
                            updateRequirement.OSMaxVersion = node.InnerText.Trim();
                            break;
                        case iSexcludedAttributeName:
                            // Any casing of "true", with or without surrounding spaces, counts as
                            // true; every other text, such as "yes" or "1", means false.
                            updateRequirement.IsExcluded = node.InnerText.ToUpper().Trim() == "TRUE";
                            break;
                    }
                }
            }

            //read all build info from manifest
            XmlNodeList buildBranchNodes = doc.GetElementsByTagName(buildTagName);
            if (buildBranchNodes != null)
            { 
                // Build info goes into the SystemBuildInfo singleton, so it outlives this object,
                // and each call adds its branches to it.
                SystemBuildInfo instance = SystemBuildInfo.GetInstace();
                foreach (XmlNode node in buildBranchNodes)
                {
                    XmlNode nameNode = Utils.SelectSingleNode(node, buildNameTag);
                    // A branch that lacks a buildname or buildversion child ends the loop, so any
                    // branches after it are not read.
                    if (nameNode == null)
                        break;
                    string name = nameNode.InnerText.Trim();
                    nameNode = Utils.SelectSingleNode(node, buildVerTag);
                    if (nameNode == null)
                        break;
                    string ver = nameNode.InnerText.Trim();
                    // A version text that Version cannot parse, such as "1" or "a.b", throws and
                    // is not caught here, so the exception leaves GetInstanceFromFile.
                    instance.AddBuildInfo(name, new Version(ver));
                }
            }

            ReadSilentAgentVersion(doc, ref updateRequirement);

            return updateRequirement;
        }

        private static void ReadSilentAgentVersion(XmlDocument doc, ref UpdateRequirement ur)
        {
            string verStr = null;
            // Both bounds start as null, so a missing, repeated or empty element leaves that bound
            // unset.
            ur.SilentAgentMinVersion = null;
            ur.SilentAgentMaxVersion = null;

            try
            {
                XmlNodeList xmlnl = doc.GetElementsByTagName(SilentMinVersionKey);
                // Only a single occurrence is used; zero elements, or two or more, leave the bound
                // null.
                if (xmlnl != null && xmlnl.Count == 1)
                {
                    verStr = xmlnl[0].InnerText.Trim();
                    if(verStr.Length > 0)
                    {
                        ur.SilentAgentMinVersion = new Version(verStr);
                        Logger.Info("ReadSilentAgentVersion min version: " + verStr);
                    }
                }

                xmlnl = doc.GetElementsByTagName(SilentMaxVersionKey);
                if (xmlnl != null && xmlnl.Count == 1)
                {
                    verStr = xmlnl[0].InnerText.Trim();
                    if (verStr.Length > 0)
                    {
                        ur.SilentAgentMaxVersion = new Version(verStr);
                        Logger.Info("ReadSilentAgentVersion max version: " + verStr);
                    }
                }
            }
            catch (Exception e)
            {
                // A parse error in either value clears both bounds, even when the minimum was
                // already read, so the window is never left half set.
                Logger.Error("read silent update version failed: " + e);
                ur.SilentAgentMinVersion = null;
                ur.SilentAgentMaxVersion = null;
            }
        }

        private static Version ConvertStrToVersion(string verStr)
        {
            Version ver = null;
            if (string.IsNullOrWhiteSpace(verStr))
            {
                ver = new Version("0.0.0.0");
            }
            else
            {
                verStr = verStr.Trim();
                if ("*".Equals(verStr))
                {
                    ver = new Version("0.0.0.0");
                }
                else
                {
                    try
                    {
                        ver = new Version(verStr);
                    }
                    catch (Exception)
                    {
                        Logger.Error("Wrong version : " + verStr);
                    }
                }
            }

            return ver;
        }
    }
}
