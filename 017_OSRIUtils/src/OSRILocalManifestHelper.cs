/*
 * Reads and writes the local manifest file kept at localManifests/osri_local_manifest.xml under a
 * work directory, using ManifestUtil for the conversion between object and XML.
 * GetLocalManifestData builds the path with GetCurrentWorkManifestFile and parses it through the
 * singleton Instance. ParseDataToFileList flattens that result into one list of file entries. Dump
 * writes the model back as an XML file that starts with a declaration.
 */
using log = LogWrapper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Linq;
using utilities;

namespace OSRIUtils
{
    public class OSRILocalManifestHelper : Singleton<OSRILocalManifestHelper>
    {
        private const string CURRENT_CLASS_NAME = "OSRILocalManifestHelper";

        private const string ROOT_NAME = "system";

        private const string XML_VERSION = "1.0";

        private const string XML_ENCODING = "utf-8";

        public const string FILE_NAME = "osri_local_manifest.xml";

        public const string Local_Manifests = "localManifests";

        /// <summary>
        /// Parse local manifest xml to OSRILocalManifestData
        /// </summary>
        public OSRILocalManifestData ParseFileToManifestData(string filePath)
        {
            // Returns null when the file is missing or fails to load or deserialize; errors are
            // logged, not thrown.
            OSRILocalManifestData targetModel = null;
            try
            {
                log.Logger.Info("OSRILocalManifestHelper parse file: " + filePath);
                if (!File.Exists(filePath))
                {
                    log.Logger.Warn("OSRILocalManifestHelper file not existed: " + filePath);
                    return targetModel;
                }
                var xmlData = XDocument.Load(filePath);
                //Here,the xml nodes didn't have namespaces,and the Element names will be the same as class property names.
                //So we can use Element Name instead of NameSpace
                targetModel = ManifestUtil.DeserializeForXmlData<OSRILocalManifestData>(xmlData.Root, "");
            }
            catch (Exception ex)
            {
                log.Logger.Error($"OsriLocalManifestGen Parse, exception is {ex.Message}");
            }
            return targetModel;
        }

        /// <summary>
        /// Dump OSRILocalManifestData to xml file
        /// </summary>
        public bool Dump(string filePath, OSRILocalManifestData osriLocalManifestData)
        {
            // Returns false for a blank path, an empty serialization or any exception. Any
            // existing file is deleted before serializing, so a failed attempt leaves no file at
            // filePath.
            bool isSuccess = false;
            if (string.IsNullOrWhiteSpace(filePath))
            {
                log.Logger.Warn("OSRILocalManifestHelper dump, path is empty!");
                return false;
            }
            try
            {
                //If it already exists, delete the file and then created a new one.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                XmlSerializerNamespaces xmlNamespaces = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace keeps XmlSerializer from adding
                // its default xsi and xsd namespace declarations to the root.
                xmlNamespaces.Add("", "");
                //Here,the xml namespaces need to be deleted.
                string xmlData = ManifestUtil.SerializeToXmlData(osriLocalManifestData, xmlNamespaces);
                if (!string.IsNullOrEmpty(xmlData))
                {
                    var rootData = XDocument.Parse(xmlData)?.Root;
                    // Rebuilt around the parsed root so that the saved file starts with a version
                    // 1.0, utf-8 declaration.
                    XDocument xmlDocument = new XDocument(new XDeclaration(XML_VERSION, XML_ENCODING, null));
                    xmlDocument.Add(rootData);
                    // Each descendant in no namespace has any xmlns attribute dropped and is moved
                    // into its parent's namespace, so children inherit the root's namespace
                    // instead of carrying their own declarations.
                    foreach (var node in xmlDocument.Root.Descendants())
                    {
                        if (node.Name.NamespaceName == "")
                        {
                            node.Attributes("xmlns").Remove();
                            node.Name = node.Parent.Name.Namespace + node.Name.LocalName;
                        }
                    }
                    xmlDocument?.Save(filePath);
                    isSuccess = true;
                }
                else
                {
                    isSuccess = false;
                    log.Logger.Info($"OSRILocalManifestHelper dump {filePath} fail!");
                }
            }
            catch (Exception ex)
            {
                log.Logger.Error($"OSRILocalManifestHelper dump, exception is {ex.Message}");
                isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Parse OSRILocalManifestData to FileList
        /// </summary>
        public List<string> ParseDataToFileList(string workDir)
        {
            // May be null when the manifest file is missing or unreadable, in which case the
            // returned list is empty.
            OSRILocalManifestData osriLocalManifestData = GetLocalManifestData(workDir);
            List<string> fileList = new List<string>();
            if (osriLocalManifestData != null)
            {
                // Entries are added in the order apps, drivers, then OS sets; null lists are
                // skipped.
                osriLocalManifestData.LocalAppList?.ForEach(p => fileList.Add(p.APP));
                osriLocalManifestData.LocalDriverList?.ForEach(p => fileList.Add(p.Driver));
                osriLocalManifestData.LocalOSList?.ForEach(p => fileList.Add(p.OS));
            }

            log.Logger.Info($"{CURRENT_CLASS_NAME}.ParseDataToFileList: workDir={workDir},manifestFileName={osriLocalManifestData},file count={fileList?.Count}");
            return fileList;
        }

        /// <summary>
        /// Get OSRILocalManifestData from local file
        /// </summary>
        public OSRILocalManifestData GetLocalManifestData(string workDir)
        {

            // A missing workDir yields an empty model, whereas an existing workDir with a missing
            // or unreadable file yields null.
            OSRILocalManifestData targetModel = new OSRILocalManifestData();
            if (Directory.Exists(workDir))
            {
                string filePath = GetCurrentWorkManifestFile(workDir);
                targetModel = OSRILocalManifestHelper.Instance.ParseFileToManifestData(filePath);
            }
            return targetModel;
        }

        public string GetCurrentWorkManifestFile(string currentWorkRoot)
        {
            // Example: C:\work gives C:\work\localManifests\osri_local_manifest.xml.
            return Path.Combine(currentWorkRoot, Local_Manifests, FILE_NAME);
        }
    }
}
