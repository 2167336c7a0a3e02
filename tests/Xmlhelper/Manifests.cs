using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Linq;
using xmlhelper;
using Xunit;

namespace Tests.Xmlhelper
{
    /// <summary>Backend manifests as the backend ships them: the content in the Object of a signature envelope.</summary>
    internal static class Manifests
    {
        public const string Sos =
            "<sos><ReqiredDUPVer MinVersion='3.0.0'/><app_version>4.2.0.1</app_version><build>57</build><date>20240506_1345</date>" +
            "<filenode partition='TorritixSupport'><target_path>apps\\bin\\mainui.exe</target_path><md5>AA01</md5><url>sos/mainui.exe</url><size>10</size></filenode>" +
            "<filenode partition='TorritixSupport' container='/sources/sos.wim'><target_path>windows\\x.sys</target_path><md5>BB02</md5><url>sos/x.sys</url></filenode>" +
            "<filenode partition='TorritixSupport' use2023bootloader='true'><target_path>EFI\\boot\\bootx64.efi</target_path><md5>CC03</md5><url>sos/b.efi</url></filenode>" +
            "<filenode partition='TorritixSupport' use2023bootloader='false'><target_path>EFI\\boot\\old.efi</target_path><md5>DD04</md5><url>sos/o.efi</url></filenode>" +
            "<deletenode partition='TorritixSupport' shouldmirror='true'><target_path>apps\\old.dll</target_path><newdata/></deletenode>" +
            "<registryChange partition='TorritixSupport'><target hive='HKLM' path='SOFTWARE\\Torritix'><action name='add'>" +
            "<object><name>Mode</name><kind>String</kind><value>1</value></object></action></target></registryChange></sos>";

        private static XDocument Envelope(string content)
        {
            XDocument doc = SignatureHeader.Build();
            XNamespace ds = doc.Root.Name.Namespace;
            doc.Root.Element(ds + "Object").Add(XElement.Parse("<w xmlns='" + ds + "'>" + content + "</w>").Elements());
            return doc;
        }

        /// <summary>
        /// Writes the manifest unsigned (SignatureHeader's envelope; the content in its namespace, as in a signed file):
        /// only the production key signs manifests, so the suite refuses it.
        /// </summary>
        public static string Write(string path, string content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            Envelope(content).Save(path);
            return path;
        }

        /// <summary>The content node that UpdateChecker.GetSignedManifestContentNode hands on for a signed manifest: its Object.</summary>
        public static XmlNode Content(string content)
        {
            var doc = new XmlDocument();
            using (XmlReader reader = Envelope(content).CreateReader())
                doc.Load(reader);
            return doc.GetElementsByTagName("Object", SignedXml.XmlDsigNamespaceUrl)[0];
        }

        /// <summary>Writes the manifest in an enveloping signature made with the key of a test certificate.</summary>
        public static string WriteSignedWith(X509Certificate2 certificate, string path, string content)
        {
            var data = new XmlDocument();
            data.LoadXml("<w>" + content + "</w>");
            var signed = new SignedXml { SigningKey = certificate.PrivateKey };
            signed.AddObject(new DataObject { Id = "WindowsManifest", Data = data.DocumentElement.ChildNodes });
            signed.AddReference(new Reference("#WindowsManifest"));
            signed.ComputeSignature();
            File.WriteAllText(path, signed.GetXml().OuterXml);
            return path;
        }
    }

    /// <summary>Tests that change Backend.ManifestConfig's statics (platform id, base URL) run one at a time.</summary>
    [CollectionDefinition(Name)]
    public class BackendState
    {
        public const string Name = "Backend manifest settings";
    }
}
