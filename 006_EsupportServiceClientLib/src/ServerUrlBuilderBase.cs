/*
 * Joins a base URL with a resource prefix whose {0} is filled with "v" plus the version; for
 * example, prefix "/{0}/osri/" with version 1 appends "/v1/osri/".
 */
using System.Text;

namespace EsupportServiceClientLib
{
    public abstract class ServerUrlBuilderBase
    {
        public static string ServerUrlBuilder(string BaseUrl, string resourcePrefix, int restServerVersion)
        {
            return string.Empty;
        }
    }

    internal class ESupportServerURLBuilder : ServerUrlBuilderBase
    {
        /// <summary>
        /// Static methods hidden with new do not dispatch virtually, so a call through
        /// ServerUrlBuilderBase gets the empty string.
        /// </summary>
        public static new string ServerUrlBuilder(string BaseUrl, string resourcePrefix, int restServerVersion)
        {
            StringBuilder sbURL = new StringBuilder();
            sbURL.Append(BaseUrl).Append(string.Format(resourcePrefix, string.Format("v{0}", restServerVersion)));
            return sbURL.ToString();
        }
    }
}
