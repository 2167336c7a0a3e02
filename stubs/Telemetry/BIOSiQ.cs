// BIOSiQ: the maker's library that reads the BIOS's own telemetry (BIOS iQ info and alert records, kept by the
// firmware) and hands each record as name/value pairs to the application's IBIOSiQTelemetryEventPosting.
// CBIQJSONParser is a working replacement (JSON through Newtonsoft.Json); CBIOSiQTelemetryEventPosting is a plain
// stand-in: there is no BIOS iQ firmware here, so it hands on no record. Compiled into SARemediation.dll beside
// 023, which also names the library's namespace BIOSiQUtils.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BIOSiQ
{
    /// <summary>The application's side: receives the BIOS iQ records.</summary>
    public interface IBIOSiQTelemetryEventPosting
    {
        void handleBIOSiQInfoEvent(List<KeyValuePair<string, string>> keyValuePairs);

        void handleBIOSiQAlertEvent(List<KeyValuePair<string, string>> keyValuePairs);

        void handleGameOver();
    }

    public class CBIOSiQTelemetryEventPosting
    {
        public CBIOSiQTelemetryEventPosting(IBIOSiQTelemetryEventPosting sink, bool shouldSendEvents)
        {
        }
    }

    public static class CBIQJSONParser
    {
        /// <summary>The leaf values of a JSON document, each named by its path ("a.b[0].c").</summary>
        public static List<KeyValuePair<string, string>> JsonStringToNameValuePairs(string json)
        {
            return JToken.Parse(json).SelectTokens("$..*")
                .Where(token => !token.HasValues)
                .Select(token => new KeyValuePair<string, string>(token.Path, token.ToString()))
                .ToList();
        }
    }
}

namespace BIOSiQUtils
{
}
