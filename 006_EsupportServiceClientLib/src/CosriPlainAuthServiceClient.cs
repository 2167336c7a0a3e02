using System;
using System.Threading;
using System.Threading.Tasks;
using RestSharp;
using RestSharp.Authenticators;
using utilities;

namespace EsupportServiceClientLib
{
    /// <summary>
    /// A client whose calls carry the API key itself: as HTTP Basic credentials (app name, key) when the environment
    /// says BasicAuth, else in the query parameter that the environment's TokenType names ("apikey").
    /// </summary>
    public class CosriPlainAuthServiceClient : IEsupportServiceClient
    {
        private readonly ICosrResourcesRequestBuilder _requestBuilder;
        private string Revision = EsupportServiceClientFactory.EsupportServiceRevisionKind.production.ToString();

        public EsupportServiceEnvironment ServiceEnvironment { get; set; }
        public string ApiKey { get; protected set; }
        public string AppName { get; private set; }

        public CosriPlainAuthServiceClient(EsupportServiceEnvironment env, string apiKey, string appName
            , ICosrResourcesRequestBuilder requestBuilder = null)
        {
            this.ServiceEnvironment = env;
            this.ApiKey = apiKey;
            this.AppName = appName;
            this._requestBuilder = requestBuilder ?? new EsupportRequestBuilder();
        }

        public async Task<EsupportResponse> GetImagesV1Async(string st, CancellationToken token)
        {
            return await this.ExecuteRequestAsync<EsupportResponse>(
                this._requestBuilder.BuildImagesRequest(this.ServiceEnvironment.ImagesUri, st, this.Revision), token);
        }

        public EsupportSOSImageResponse GetSosImagesV1(string st, string revision)
        {
            return this.ExecuteRequest<EsupportSOSImageResponse>(
                this._requestBuilder.BuildSosImagesRequest(this.ServiceEnvironment.SosImagesUri, st, this.Revision, true));
        }

        public EsupportImageResponse GetOSImagePartsAppsDriversV1(string st, string revision)
        {
            return this.ExecuteRequest<EsupportImageResponse>(
                this._requestBuilder.BuildOSImagePartsAppsDriversRequest(this.ServiceEnvironment.OsImagePartsUri, st, revision));
        }

        public async Task<Model.SosInfo.SosInfoResponse> GetSosInfoAsync(CancellationToken token, string phId
            , string osCode = "wt64a", string osLanguage = "en", string revision = "production")
        {
            return await this.ExecuteRequestAsync<Model.SosInfo.SosInfoResponse>(
                this._requestBuilder.BuildSosInfoRequest(this.ServiceEnvironment.SosInfoUri, phId, osCode, osLanguage, revision), token);
        }

        public void SetRevision(string revKind)
        {
            EsupportServiceClientFactory.EsupportServiceRevisionKind revEnum;
            this.Revision = Enum.TryParse(revKind, out revEnum) ? revKind : revEnum.ToString();
        }

        private TResponse ExecuteRequest<TResponse>(IRestRequest request) where TResponse : class, IEsupportResponse, new()
        {
            return ToResult(this.CreateRestClient(request).Execute<TResponse>(request));
        }

        private async Task<TResponse> ExecuteRequestAsync<TResponse>(IRestRequest request, CancellationToken token)
            where TResponse : class, IEsupportResponse, new()
        {
            return ToResult(await this.CreateRestClient(request).ExecuteTaskAsync<TResponse>(request, token));
        }

        private RestClient CreateRestClient(IRestRequest request)
        {
            var client = new RestClient(this.ServiceEnvironment.BaseUri);
            client.AddHandler("application/json", CustomJsonSerializer.Instance);
            RestRequestUtil.CreateExcalRestRequestHeaderCollection(ref client);
            if (this.ServiceEnvironment.AuthorizationType == WebApiAuthorizationType.BasicAuth)
                client.Authenticator = new HttpBasicAuthenticator(this.AppName, this.ApiKey);
            else
                request.AddQueryParameter(this.ServiceEnvironment.TokenType, this.ApiKey);
            return client;
        }

        private static TResponse ToResult<TResponse>(IRestResponse<TResponse> response) where TResponse : class, IEsupportResponse, new()
        {
            TResponse result = response.Data ?? new TResponse();
            result.Content = response.Content;
            if (string.IsNullOrEmpty(result.errorCode))
                result.errorCode = $"{(int)response.StatusCode}";
            return result;
        }
    }

    /// <summary>
    /// The client of the Customized environment, one per process. The factory sets ServiceEnvironment, which names
    /// the server and its resources (v1/osri/...), then calls InitializeClient, which gives the API key; the server
    /// address and versioned prefix ("/v{0}/osri/") that InitializeClient also receives name the same resources.
    /// </summary>
    public class EsupportServiceClient : CosriPlainAuthServiceClient
    {
        public static EsupportServiceClient Instance
        {
            get { return Singleton<EsupportServiceClient>.Instance; }
        }

        public EsupportServiceClient() : base(null, null, null)
        {
        }

        public void InitializeClient(string serverUrl, string apiKey, string resourcePrefix, int restServerVersion)
        {
            this.ApiKey = apiKey;
        }

        /// <summary>Forgets the server and the key, so that no call goes to the old server once the settings change.</summary>
        public void Reset()
        {
            this.ServiceEnvironment = null;
            this.ApiKey = null;
        }
    }
}
