using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace DawsClient
{
    /// <summary>
    /// Sends events to the DAWS backend: a POST of the event as JSON to the address that the setting SAR_DAWS_URL
    /// (or, with UseTestBackend, SAR_DAWS_TEST_URL; environment variables) names, with the event's API key and an
    /// HMAC-SHA256 signature of the body made with its secret key.
    /// </summary>
    public static class DawsLogger
    {
        public const string EndPointSetting = "SAR_DAWS_URL";
        public const string TestEndPointSetting = "SAR_DAWS_TEST_URL";

        /// <summary>Send to the test backend instead of the production one.</summary>
        public static bool UseTestBackend { get; set; }

        /// <summary>
        /// True when the backend took the event; false when no backend is named, it can't be reached or it fails
        /// (the event is for a later send). Throws WebException when the backend refuses the event itself (4xx).
        /// </summary>
        public static bool LogEvent(Event dawsEvent)
        {
            string setting = UseTestBackend ? TestEndPointSetting : EndPointSetting;
            string endPoint = Environment.GetEnvironmentVariable(setting);
            if (string.IsNullOrWhiteSpace(endPoint))
            {
                LogWrapper.Logger.Warn("DawsLogger: no backend named (" + setting + ")");
                return false;
            }

            byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new
            {
                EventType = dawsEvent.EventType.ToString(),
                EventDateTime = dawsEvent.EventDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
                dawsEvent.AppVersion,
                dawsEvent.Url,
                dawsEvent.Filename,
                dawsEvent.FileVersion,
                dawsEvent.FileSize,
                dawsEvent.ExitCode,
                dawsEvent.ItemName,
                dawsEvent.AdditionalData1,
                dawsEvent.AdditionalData2,
                dawsEvent.EventTrackingCode,
            }));
            var request = (HttpWebRequest)WebRequest.Create(endPoint);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Headers["ApiKey"] = dawsEvent.ApiKey ?? string.Empty;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(dawsEvent.SecretKey ?? string.Empty)))
            {
                request.Headers["Signature"] = Convert.ToBase64String(hmac.ComputeHash(body));
            }

            try
            {
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }

                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException ex)
            {
                var status = (int?)(ex.Response as HttpWebResponse)?.StatusCode;
                ex.Response?.Close();
                if (status >= 400 && status < 500)
                {
                    throw;
                }

                LogWrapper.Logger.Warn("DawsLogger: " + dawsEvent.EventType + " not sent to " + endPoint + ": " + ex.Message);
                return false;
            }
        }
    }
}
