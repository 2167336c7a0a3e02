using System;

namespace EsupportServiceClientLib
{
    public enum WebApiAuthorizationType
    {
        oAuth2
        , NoAuth
        , BasicAuth
    }

    /// <summary>
    /// One server of the support API: its base address, the resources of each call (relative to it), how a call
    /// is authorized and where an OAuth2 access token is asked for. The setting SAR_ESUPPORT_BASE_URI (an
    /// environment variable), when set, replaces every environment's base address, e.g. with a server on this machine.
    /// </summary>
    public class EsupportServiceEnvironment
    {
        public const string BASE_URI_SETTING = "SAR_ESUPPORT_BASE_URI";

        public string BaseUri { get; private set; }
        public string AccessnTokenUri { get; private set; }
        public string ImagesUri { get; private set; }
        public string SosImagesUri { get; private set; }
        public string OsImagePartsUri { get; private set; }
        public string SosInfoUri { get; private set; }
        public string TokenType { get; private set; }
        public WebApiAuthorizationType AuthorizationType { get; private set; }

        public EsupportServiceEnvironment(string baseUri, string imagesUri, string sosImagesUri, string osImagePartsUri
            , string tokenType, WebApiAuthorizationType authorizationType, string accessTokenUri)
            : this(baseUri, imagesUri, sosImagesUri, osImagePartsUri, null, tokenType, authorizationType, accessTokenUri, null)
        {
        }

        /// <param name="sosInfoBaseUri">not used (every caller passes null)</param>
        public EsupportServiceEnvironment(string baseUri, string imagesUri, string sosImagesUri, string osImagePartsUri
            , string sosInfoUri, string tokenType, WebApiAuthorizationType authorizationType, string accessTokenUri
            , string sosInfoBaseUri)
        {
            string setting = Environment.GetEnvironmentVariable(BASE_URI_SETTING);
            this.BaseUri = (string.IsNullOrWhiteSpace(setting) ? baseUri : setting).TrimEnd('/');
            this.ImagesUri = imagesUri;
            this.SosImagesUri = sosImagesUri;
            this.OsImagePartsUri = osImagePartsUri;
            this.SosInfoUri = sosInfoUri;
            this.TokenType = tokenType;
            this.AuthorizationType = authorizationType;
            if (!string.IsNullOrEmpty(accessTokenUri))
                this.AccessnTokenUri = this.BaseUri + "/" + accessTokenUri;
        }

        public EsupportServiceEnvironment(WebApiAuthorizationType authorizationType, string baseUri, string imagesUri
            , string sosImagesUri, string osImagePartsUri, string sosInfoUri)
            : this(baseUri, imagesUri, sosImagesUri, osImagePartsUri, sosInfoUri, null, authorizationType, null, null)
        {
        }
    }
}
