using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace utilities
{
    /// <summary>
    /// Checks the signature of the suite's signed XML files (manifests, settings): an enveloping XML signature whose
    /// Object holds the content (the shape that xmlhelper.SignatureHeader builds), verified against the production
    /// public keys (ProductionPublicKeys).
    /// </summary>
    public static class UpdateChecker
    {
        /// <summary>
        /// The Windows version: "10" on Windows 10 and 11 (CurrentMajorVersionNumber), else CurrentVersion ("6.3", ...).
        /// </summary>
        public static string getWindowsVersion()
        {
            const string currentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            object version;
            if (Utils.GetLocalMachineRegistryString(currentVersionKey, "CurrentMajorVersionNumber", out version, Microsoft.Win32.RegistryView.Registry64) ||
                Utils.GetLocalMachineRegistryString(currentVersionKey, "CurrentVersion", out version, Microsoft.Win32.RegistryView.Registry64))
            {
                return version.ToString();
            }
            return string.Empty;
        }

        /// <summary>True when the manifest file is there and its signature verifies (verifyManifest).</summary>
        public static bool VerifyManifest(string file)
        {
            return System.IO.File.Exists(file) && verifyManifest(file, false);
        }

        /// <summary>
        /// True when the file carries one valid signature made with the manifest key, or with the legacy plugin key
        /// when useLegacyKey is set.
        /// </summary>
        public static bool verifyManifest(string file, bool useLegacyKey)
        {
            XmlDocument verified;
            return verifyManifest(file, useLegacyKey, out verified);
        }

        /// <summary>verifyManifest, handing on the document that was read and checked.</summary>
        private static bool verifyManifest(string file, bool useLegacyKey, out XmlDocument doc)
        {
            doc = null;
            try
            {
                doc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (XmlReader reader = XmlReader.Create(file, settings))
                    doc.Load(reader);
                XmlNodeList signatures = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
                if (signatures.Count != 1)
                {
                    LogWrapper.Logger.Error("verifyManifest: expected one signature in " + file + ", found " + signatures.Count);
                    return false;
                }

                var signedXml = new SignedXml(doc);
                signedXml.LoadXml((XmlElement)signatures[0]);
                VerifyForFiletype keyType = useLegacyKey ? VerifyForFiletype.LegacyPluginPublickey : VerifyForFiletype.Manifest;
                foreach (string key in ProductionPublicKeys.VerifyWithKey(keyType))
                {
                    var cert = new X509Certificate2(Convert.FromBase64String(key));
                    if (signedXml.CheckSignature(cert.PublicKey.Key))
                        return true;
                }
                LogWrapper.Logger.Error("verifyManifest: the signature of " + file + " does not match the " + keyType + " key");
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("verifyManifest: " + file + " could not be checked: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// True when the BIOS supports the Service OS: its SMBIOS calling interface lists the Excalibur token 0x800F.
        /// </summary>
        public static bool isSupported()
        {
            return SMbios_utils.isExcaliburCapableBIOS(NativeWrapper.WinAPI.Provider.RSMB, 0);
        }

        /// <summary>
        /// The content of a signed manifest: the signature's Object element, which holds the manifest's root node
        /// (sos, windows, action) or, in the driver-set and base-SOS manifests (objectIsRoot), is their root itself.
        /// Null when the file can't be read or its signature does not verify (verifyManifest).
        /// </summary>
        public static XmlNode GetSignedManifestContentNode(string file, bool useLegacyKey, bool objectIsRoot)
        {
            XmlDocument verified;
            if (!verifyManifest(file, useLegacyKey, out verified))
                return null;
            try
            {
                var doc = new XmlDocument { XmlResolver = null };
                doc.LoadXml(verified.OuterXml); // the content that was verified, not the file read again
                XmlNode obj = doc.GetElementsByTagName("Object", SignedXml.XmlDsigNamespaceUrl)[0];
                if (obj == null)
                    LogWrapper.Logger.Error("GetSignedManifestContentNode: no signature Object in " + file);
                return obj;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("GetSignedManifestContentNode: " + file + " could not be read: " + ex.Message);
                return null;
            }
        }
    }
}
