/*
 * Holds one device's system information as a singleton that XmlSerializer writes under a
 * "systeminfo" root. UpdateAsync copies fields from an EsupportResponse and downloads the system
 * image to a local path keyed by ServiceTag. It sets IsAlienware from the line-of-business prefix.
 * It then decides IsExcaliburCapable, either with HEAD probes of a manifest URL or from the
 * response flag, depending on ExcaliburDownloadStyle. Last, it forces that flag to false when a
 * downloaded settings file excludes one of the shipped OS languages. Reset clears most of the
 * fields, and ToXml stamps CreationTime before serializing.
 */
using System;
using System.ComponentModel.Design;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using EsupportServiceClientLib;
using LogWrapper;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Xml;
using RestSharp;
using WinIso2Usb.Utils;
using WinIso2Usb.Utils.ExcaliburUtils;
using utilities;
using WinIso2Usb.Resx;
using RegistryHelper = WinIso2Usb.Utils.RegistryHelper;

namespace WinIso2Usb.Models
{
    [XmlRoot("systeminfo")]
    public class ExcalSystemInfo: Singleton<ExcalSystemInfo>
    {
        [XmlElement("BiosID")]
        public string BiosID { get; set; }

        [XmlElement("ServiceTag")]
        public string ServiceTag { get; set; }

        [XmlElement("Make")]
        public string Make { get; set; }

        [XmlElement("Model")]
        public string Model { get; set; }

        [XmlElement("ModelId")]
        public string ModelId { get; set; }

        [XmlElement("ImageUrl")]
        public string ImageUrl { get; set; }

        [XmlElement("CreationTime")]
        public string CreationTime { get; set; }

        /// <summary>
        /// Private, so XmlSerializer leaves it out of the XML. Inside this class it is read only to
        /// set IsAlienware.
        /// </summary>
        [XmlElement("lob")]
        private string Lob { get; set; }

        /// <summary>
        /// A public field without XmlIgnore, so XmlSerializer writes it as an element.
        /// </summary>
        public bool IsAlienware;

        public enum ExcalDownloadStyle { Manifest = 0, Esupport = 1 }

        /// <summary>
        /// Evaluated once when the singleton is constructed. Non-debug configurations always use
        /// Esupport. In debug, UseFullEAPI true gives Esupport and false gives Manifest.
        /// </summary>
        [XmlIgnore]
        public ExcalDownloadStyle ExcaliburDownloadStyle = Singleton<EApiConfiguration>.Instance.IsDebug
            ? Singleton<EApiConfiguration>.Instance.UseFullEAPI
                ? ExcalDownloadStyle.Esupport : ExcalDownloadStyle.Manifest
            : ExcalDownloadStyle.Esupport;
        
        [XmlIgnore]
        public const string EXCAL_CODE = "EXCAL";
        public const string EXCAL_CODE_WIN10 = "EXCAL10";
        public const string EXCAL_CODE_WIN11 = "EXCAL11";

        /// <summary>
        /// Stays null until UpdateAsync assigns it, and Reset does not touch it.
        /// </summary>
        [XmlIgnore]
        public bool? IsExcaliburCapable { get; private set; }

        [XmlIgnore]
        public bool IsExcalibur { get; set; }
        
        [XmlIgnore]
        public string SystemImageUrl { get; private set; }
        
        [XmlIgnore]
        public List<string> ShippedOSLang { get; private set; }

        /// <summary>
        /// BiosID is not blanked but recomputed from the registry or SMBIOS, because an empty
        /// response id is passed. ServiceTag, IsAlienware, IsExcaliburCapable, IsExcalibur and
        /// CreationTime keep their current values.
        /// </summary>
        public async Task Reset()
        {
            BiosID = UpdateBiosId(String.Empty);
            Make = String.Empty;
            Model = String.Empty;
            ModelId = String.Empty;
            SystemImageUrl = String.Empty;
            ShippedOSLang = new List<string>();
            Lob = String.Empty;
        }

        public async Task UpdateAsync(EsupportResponse response, CancellationToken token)
        {
            BiosID = UpdateBiosId(response.biosId);
            ServiceTag = response.serviceTag;
            Make = response.productCode;
            Model = response.model;
            // A null or empty modelId is replaced by the localized not-available text so the UI
            // never shows a blank.
            if (response.modelId == null || response.modelId == String.Empty)
            {
                ModelId = Resources.STR_NOT_AVALIABLE;
            }
            else
            {
                ModelId = response.modelId;
            }
            SystemImageUrl = response.systemImagePath;
            ShippedOSLang = response.shippedOSLang;
            Lob = response.lob;
            IsAlienware = false;
            // Must run after ServiceTag and SystemImageUrl are set above, because it builds its
            // target path and download source from them. It downloads synchronously.
            GetSystemImage();
            if (!string.IsNullOrEmpty(Lob))
            {
                if (Lob.StartsWith("Alienware", StringComparison.CurrentCultureIgnoreCase) ||
                         Lob.StartsWith("Alware", StringComparison.CurrentCultureIgnoreCase))
                {
                    IsAlienware = true;
                }
            }

            // Manifest style ignores the response flag and probes the server itself, while
            // Esupport takes the flag as given.
            switch (ExcaliburDownloadStyle)
            {
                case ExcalDownloadStyle.Manifest:
                    IsExcaliburCapable = await ManifestAvailableAsync(BiosID, token);
                    break;
                case ExcalDownloadStyle.Esupport:
                    IsExcaliburCapable = response.isExcaliburCapable;
                    break;
            }

            // The settings download happens only when the device is already marked capable.
            if (IsExcaliburCapable.GetValueOrDefault()&&await ShouldDisableCOSRI())
            {
                IsExcaliburCapable = false;
            }

            IsExcalibur = false;
            // Cancellation is checked only at the end, so a cancelled call still leaves every
            // field above updated.
            token.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Any existing image is deleted before downloading, so a failed download never leaves a
        /// stale image behind. A blank URL returns early and leaves any existing file untouched.
        /// Download errors are logged, not rethrown, and the partial file is removed.
        /// </summary>
        private void GetSystemImage()
        {
            string targetImagePath = Utility.GetSystemImageLocalPath(ServiceTag);
            if (String.IsNullOrWhiteSpace(SystemImageUrl))
            {
                return;
            }

            if(File.Exists(targetImagePath)) 
            {
                FileUtils.DeleteFileQuietly(targetImagePath);
            }

            try
            {
                string targetFolder = Path.GetDirectoryName(targetImagePath);
                if(!Directory.Exists(targetFolder))
                {
                    Directory.CreateDirectory(targetFolder);
                }
                using (WebClient webClient = new WebClient())
                {
                    webClient.DownloadFile(SystemImageUrl, targetImagePath);
                }
            }
            catch(Exception ex)
            {
                Logger.Error($"CacheSystemImage ex: {ex}");     
                FileUtils.DeleteFileQuietly(targetImagePath);
            }
        }

        public void ToXml(string xmlPath)
        {
			// UTC with a fixed 24-hour pattern and en-US culture keeps the stamp independent of
			// the machine's regional settings.
			CreationTime = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", new CultureInfo("en-US"));
            XMLHelper.Serialize<ExcalSystemInfo>(this, xmlPath, true);
        }
        /// <summary>
        /// Release builds, or builds with the full-EAPI registry flag, prefer the response id and
        /// fall back to SMBIOS when it is blank. Other builds ignore the response and prefer a
        /// registry override, then SMBIOS. Both the registry and SMBIOS are read on every call.
        /// </summary>
        private string UpdateBiosId(string resBiosId)
        {
            string biosIdFromReg = RegistryHelper.GetBIOSId();
            string biosIdFromSMbios = SMbios_utils.getPlatformID();
            if (utilities.Utils.IsReleaseBuild() || RegistryHelper.GetUseFullEAPIFlag())
            {
                if (string.IsNullOrWhiteSpace(resBiosId))
                {
                    return biosIdFromSMbios;
                }
                else
                {
                    return resBiosId;
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(biosIdFromReg))
                {
                    return biosIdFromReg;
                }
                return biosIdFromSMbios;
            } 
        }
        /// <summary>
        /// True when any image lists the EXCAL code, compared case-insensitively. A null or empty
        /// list gives false.
        /// </summary>
        private bool ContainsExcalCode(List<EsupportImageModel> images)
        {
            if (images == null || images.Count <= 0)
            {
                return false;
            }
            return (images.Find(img => img.osCodes.Exists(c => String.Equals(c, EXCAL_CODE, StringComparison.OrdinalIgnoreCase))) != null);
        }

        
        /// <summary>
        /// Sends HEAD requests until one returns 200 OK, up to maxRetry attempts of timeout
        /// milliseconds each, stopping early on cancellation. The counter is incremented before the
        /// comparison, so with maxRetry 3 the loop runs at counter 1, 2 and 3 and stops at 4, which
        /// is three attempts. Any other status, such as 404, counts as not found. A blank biosId
        /// returns false without any request.
        /// </summary>
        private async Task<bool> ManifestAvailableAsync(string biosId, CancellationToken token, int timeout = 5000, int maxRetry = 3)
        {
            Logger.Info("ManifestAvailable entry, bios id: " + biosId);
            if (string.IsNullOrWhiteSpace(biosId))
            {
                return false;
            }
            bool found = false;
            var counter = 0;
            string uri = ExcalDownloadSettings.GenManifestUrl(biosId);
            var client = new RestClient(uri);
            while (!found && ++counter <= maxRetry && !token.IsCancellationRequested)
            {
                var request = new RestRequest(Method.HEAD);
                request.Timeout = timeout;
                var response = await client.ExecuteTaskAsync(request, token);
                found = response.StatusCode == System.Net.HttpStatusCode.OK;
                Logger.Info($"ManifestAvailable result: {found}, counter: {counter}, {uri}");
            }

            return found;
        }

        private async Task<bool> ShouldDisableCOSRI()
        {
            using (var httpClient = new WebClient())
            {
                string settingUrl = ExcalDownloadSettings.GenerateDownloadUrl(ExcalFileType.SysSetting);

                string xmlpath = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(settingUrl).AbsolutePath));
                // Removes any leftover file, so a failed download cannot be mistaken for a fresh
                // one.
                CleanTempSettingXML(xmlpath);

                //download and read
                try
                {
                    await httpClient.DownloadFileTaskAsync(settingUrl, xmlpath);
                }
                catch (Exception ex)
                {
                    Logger.Error("ShouldDisableCOSRI()=>DownloadFile()=>{0}", ex.ToString());

                }
                // The parser reloads only when the download produced a file, so otherwise it
                // answers from whatever settings it already held.
                if (File.Exists(xmlpath))
                {
                    SysSosSettingsParser.ReSetFile(xmlpath);
                    SysSosSettingsParser.GetInstace().Reload();
                }
                string settingsstr = SysSosSettingsParser.GetInstace().GetValue("cosri.locales.excluded",string.Empty);
                // Turns the comma list into trimmed upper-case locales with blanks dropped. For
                // example, " en-us, ,FR-fr" becomes ["EN-US","FR-FR"], and ShippedOSLang ["fr-FR"]
                // then yields true.
                var excludeLocales = settingsstr?.ToUpper().Split(',').Select(l => l.Trim()).ToList().FindAll(l => !string.IsNullOrWhiteSpace(l));
                bool excluded;
                if (excludeLocales?.Count > 0)
                {
                    // When exclusions exist but ShippedOSLang is null, the result is true.
                    excluded = this.ShippedOSLang?.Exists(l => excludeLocales.Contains(l.ToUpper())) ?? true;
                }
                else
                {
                    excluded = false;
                }
                Logger.Info($"ShouldDisableCOSRI -> ShippedOSLang: {string.Join(",", this.ShippedOSLang ?? new List<string>())}, excludeLocales: {settingsstr}");
                CleanTempSettingXML(xmlpath);
                return excluded;
            }
        }

        /// <summary>
        /// Errors are logged and swallowed so that cleanup never interrupts the capability check.
        /// </summary>
        private void CleanTempSettingXML(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("CleanTempSettingXML()=>{0}", ex.ToString());
            }
        }
    }
}
