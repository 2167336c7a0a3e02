/*
 * Holds the platform record stored as systeminfo.xml and decides whether a platform ID belongs to
 * it. Support checks an ID first against BiosID, split on '_', and then against
 * AdditionalSupportedPlatforms, split on '_', commas and whitespace. Both checks go through the
 * private IsSupportedPlatform, which normalises every ID with BIOS_ID_PATTERN and then compares
 * ordinally ignoring case. RegisterSupportForPlatform appends an ID to the additional list only
 * when Support rejects it, and SaveToFile writes the object back through ManifestUtil.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using utilities;

namespace OSRIUtils
{
    /// <summary>
    /// XmlSerializer maps the class to a systeminfo root element, and each property below to a
    /// child element named by its XmlElement attribute.
    /// </summary>
    [XmlRoot("systeminfo")]
    public class OSRISysInfo
    {
        #region Properties
        /// <summary>
        /// String that uniquely identify platform, has format: hxxxx(x). Example: h0c8e
        /// </summary>
        [XmlElement("BiosID")]
        public string BiosID { get; set; }

        [XmlElement("ServiceTag")]
        public string ServiceTag { get; set; }

        [XmlElement("Make")]
        public string Make { get; set; }

        [XmlElement("Model")]
        public string Model { get; set; }

        [XmlElement("ImageUrl")]
        public string ImageUrl { get; set; }

        [XmlElement("CreationTime")]
        public string CreationTime { get; set; }

        /// <summary>
        /// Comma seperated string of additional supported platform IDs. Example: h0c8e,h0f63
        /// </summary>
        [XmlElement("AdditionalSupportedPlatforms")]
        public string AdditionalSupportedPlatforms { get; set; }
        #endregion

        #region Class methods
        static readonly char[] USB_KEY_CREATION_PLATFORMS_SEPARATORS = { '_' };
        static readonly char[] USB_KEY_SUPPORTED_PLATFORMS_SEPARATORS = { '_', ',', ' ', '\t', '\r', '\n' };
        /// <summary>
        /// Lowercased IDs are rewritten to the biosId group, which drops any leading '0x' repeats
        /// and trailing 'h' characters: '0x0c8e' and '0c8eh' both become '0c8e'. An ID with an 'h'
        /// elsewhere, such as 'h0c8e', does not match the pattern and stays unchanged.
        /// </summary>
        static readonly string BIOS_ID_PATTERN = @"^(0x)*(?<biosId>[^h]*)(h*)$";

        /// <summary>
        /// When platformID is null, each inner check asks SystemInfo.GetPlatformID for the running
        /// platform.
        /// </summary>
        public bool Support(string platformID = null)
        {
            return IsSameTo(platformID) || IsSupportedPlatform(AdditionalSupportedPlatforms, platformID);
        }

        public bool IsSameTo(string platformID = null)
        {
            return IsSupportedPlatform(BiosID, USB_KEY_CREATION_PLATFORMS_SEPARATORS, platformID);
        }

        public bool IsSupportedPlatform(string supportedPlatformIds, string platformID = null)
        {
            return IsSupportedPlatform(supportedPlatformIds, USB_KEY_SUPPORTED_PLATFORMS_SEPARATORS, platformID);
        }

        /// <summary>
        /// An empty separator array is rejected with ArgumentNullException, and a blank list
        /// returns false before any platform lookup. Example: the list '0c8e, 0x0F63' splits into
        /// '0c8e' and '0x0F63', and the second normalises to '0f63', so a platformID of '0F63h'
        /// matches it.
        /// </summary>
        private bool IsSupportedPlatform(string supportedPlatformIds, char[] separtors, string platformID = null)
        {
            if (separtors == null || separtors.Length == 0)
            {
                throw new ArgumentNullException("separtors");
            }

            if (string.IsNullOrWhiteSpace(supportedPlatformIds))
            {
                return false;
            }

            if(platformID == null)
            {
                platformID = SystemInfo.GetPlatformID();
            }
            platformID = Regex.Replace(platformID.ToLower(), BIOS_ID_PATTERN, "${biosId}");

            if(!string.IsNullOrWhiteSpace(supportedPlatformIds))
            {
                supportedPlatformIds = supportedPlatformIds.Trim();
                return supportedPlatformIds.Split(separtors, StringSplitOptions.RemoveEmptyEntries)
                    .ToList()
                    .Exists(biosId => string.Equals(platformID,
                                                    Regex.Replace(biosId.ToLower(), BIOS_ID_PATTERN, "${biosId}"),
                                                    StringComparison.OrdinalIgnoreCase));
            }
            return false;
        }

        /// <summary>
        /// A blank ID throws ArgumentException. When the list is blank, the first ID is stored as
        /// given without logging. Later IDs are skipped when Support already accepts them, which
        /// includes a match on BiosID. Otherwise ',id' is appended, so '0c8e' plus '0f63' gives
        /// '0c8e,0f63'.
        /// </summary>
        public void RegisterSupportForPlatform(string platformId)
        {
            if (string.IsNullOrWhiteSpace(platformId))
            {
                throw new ArgumentException("platformId");
            }

            if (string.IsNullOrWhiteSpace(AdditionalSupportedPlatforms))
            {
                AdditionalSupportedPlatforms = platformId;
                return;
            }

            if (Support(platformId))
            {
                return;
            }

            var original = AdditionalSupportedPlatforms;
            AdditionalSupportedPlatforms += "," + platformId;
            LogWrapper.Logger.Info("Addtional supported platform list is updated from '" + original + "' to '" + AdditionalSupportedPlatforms + "'.");
        }

        /// <summary>
        /// A blank path logs an error and returns false without writing. Otherwise the result is
        /// whatever ManifestUtil.Serialize reports.
        /// </summary>
        public bool SaveToFile(string sysInfoPath)
        {
            if(string.IsNullOrWhiteSpace(sysInfoPath))
            {
                LogWrapper.Logger.Error("Destination path of OSRI system info xml file cannot be null or empty.");
                return false;
            }

            var result = ManifestUtil.Serialize<OSRISysInfo>(this, sysInfoPath, true);
            if (result)
            {
                LogWrapper.Logger.Info("Updated OSRI system info file is saved to '" + sysInfoPath + "' successfully.");
                return result;
            }
            else
            {
                LogWrapper.Logger.Error("Failed to save OSRI system info xml file.");
                return result;
            }
        }
        #endregion
    }
}
