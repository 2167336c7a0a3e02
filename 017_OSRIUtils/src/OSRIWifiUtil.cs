/*
 * Turns an encrypted Wi-Fi file into a readable WLAN profile. GenDecryptedWifiProfile parses the
 * file as JSON into WifiInfo, then passes its Data and a service tag to
 * Utils.DecryptedWifiProfile, which produces the profile XML. GenWlanProfileFromXml deserializes
 * such XML into the nested WLANProfile classes, which mirror the Windows WLAN profile element tree
 * from the profile name down to the shared key.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using utilities;

namespace OSRIUtils
{
    public class OSRIWifiUtil : Singleton<OSRIWifiUtil>
    {
        /// <summary>
        /// Returns false for a missing file, a null WifiInfo, or a failed decryption. Any
        /// exception, such as malformed JSON, is logged by its message only and swallowed, leaving
        /// the result false. A missing file returns before the final result line is logged.
        /// </summary>
        public bool GenDecryptedWifiProfile(string sourceFilePath, out string profileXML, string serviceTag)
        {
            bool result = false;
            profileXML = string.Empty;
            try
            {
                LogWrapper.Logger.Info("Start GenDecryptedWifiProfile: sourceFilePath=" + sourceFilePath);
                profileXML = string.Empty;

                if (!System.IO.File.Exists(sourceFilePath))
                {
                    return false;
                }
                //read file to stringbuilder
                StringBuilder sb = new StringBuilder();
                // Reading line by line rebuilds the text with Environment.NewLine endings, which
                // does not change how the JSON parses.
                using (StreamReader sr = new StreamReader(sourceFilePath))
                {
                    string oneLine = null;
                    while ((oneLine = sr.ReadLine()) != null)
                        sb.AppendLine(oneLine);
                }
                string fileContents = sb.ToString();
                sb.Clear();

                // WifiInfo has no parameterless constructor, so Json.NET builds it through
                // WifiInfo(string data), matching the JSON property to the parameter name
                // regardless of case. An empty file or the literal text null gives a null object
                // and leaves result false.
                WifiInfo wifiInfo = JsonConvert.DeserializeObject<WifiInfo>(fileContents, new JsonSerializerSettings
                {
                    ContractResolver = new DefaultContractResolver()
                });

                if (wifiInfo != null)
                {
                    result = Utils.DecryptedWifiProfile(wifiInfo.Data, serviceTag, out profileXML);
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(ex.Message);
            }
            LogWrapper.Logger.Info("GenDecryptedWifiProfile: result=" + result.ToString());

            return result;
        }

        /// <summary>
        /// Carries the encrypted payload read from the JSON file; Data is passed to the decryptor
        /// unchanged.
        /// </summary>
        public class WifiInfo
        {
            public string Data
            {
                get; set;
            }

            public WifiInfo(string data)
            {
                this.Data = data;
            }
        }

        /// <summary>
        /// Root of the profile XML. The namespace given here must match the document's root
        /// namespace, or Deserialize throws. Nested types get their element names from the
        /// XmlElement attribute on the parent property. An element absent from the XML leaves its
        /// property null.
        /// </summary>
        [XmlRoot("WLANProfile", Namespace = "http://www.microsoft.com/networking/WLAN/profile/v1", IsNullable = false)]
        [Serializable()]
        public class WLANProfile
        {
            [XmlElement("name")]
            public string Name
            {
                get; set;
            }

            [XmlElement("SSIDConfig")]
            public SSIDConfig SSIDConfig
            {
                get; set;
            }

            [XmlElement("connectionType")]
            public string ConnectionType
            {
                get; set;
            }

            [XmlElement("connectionMode")]
            public string ConnectionMode
            {
                get; set;
            }

            [XmlElement("MSM")]
            public MSM MSM
            {
                get; set;
            }
        }

        [XmlRoot("SSIDConfig")]
        public class SSIDConfig
        {

            [XmlElement("SSID")]
            public SSID SSID
            {
                get; set;
            }
        }

        [XmlRoot("SSID")]
        public class SSID
        {

            [XmlElement("hex")]
            public String Hex
            {
                get; set;
            }

            [XmlElement("name")]
            public String Name
            {
                get; set;
            }
        }

        [XmlRoot("MSM")]
        public class MSM
        {
            [XmlElement("security")]
            public Security Security
            {
                get; set;
            }
        }

        [XmlRoot("security")]
        public class Security
        {
            [XmlElement("authEncryption")]
            public AuthEncryption AuthEncryption
            {
                get; set;
            }

            [XmlElement("sharedKey")]
            public SharedKey SharedKey
            {
                get; set;
            }
        }

        [XmlRoot("authEncryption")]
        public class AuthEncryption
        {

            [XmlElement("authentication")]
            public String Authentication
            {
                get; set;
            }

            [XmlElement("encryption")]
            public String Encryption
            {
                get; set;
            }

            [XmlElement("useOneX")]
            public String UseOneX
            {
                get; set;
            }
        }

        /// <summary>
        /// All three values stay plain strings, so the text of the protected element is not
        /// converted to a bool.
        /// </summary>
        [XmlRoot("sharedKey")]
        public class SharedKey
        {
            [XmlElement("keyType")]
            public String KeyType
            {
                get; set;
            }
            [XmlElement("protected")]
            public String Protected
            {
                get; set;
            }

            [XmlElement("keyMaterial")]
            public String KeyMaterial
            {
                get; set;
            }
        }

        /// <summary>
        /// Never returns null. Any failure, including null or malformed XML, is logged, and a new
        /// WLANProfile with every property null is returned. An empty Name therefore signals that
        /// parsing did not succeed.
        /// </summary>
        public WLANProfile GenWlanProfileFromXml(string profileXml)
        {
            WLANProfile result = new WLANProfile();
            try
            {
                XmlSerializer xml = new XmlSerializer(typeof(WLANProfile));
                MemoryStream memorystream = new MemoryStream(Encoding.UTF8.GetBytes(profileXml));
                result = ((WLANProfile)xml.Deserialize(memorystream));
                memorystream.Dispose();
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("OSRIWifiUtil.GenWlanProfileFromXml():" + e.Message);
            }
            return result;
        }
    }
}
