/*
 * Wraps a REST service behind OAuth 2.0 client-credentials tokens. Each public getter hands a
 * request-building lambda to ExecuteRequest or ExecuteRequestAsync. Those make sure a token is
 * present, send the request with an Authorization header, and resend once if the reply is a 401
 * whose WWW-Authenticate value marks the token as invalid. The token lives in _accessToken and is
 * shared by every call on the instance. Refreshes are serialized by a one-slot semaphore and the
 * volatile isRefreshing flag, and callers that lose the race wait on the semaphore until the
 * winner has stored the new token. Unless an exception propagates, results come back as a response
 * object whose errorCode holds a local failure code, the service's own code or the HTTP status
 * number.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RestSharp;
using RestSharp.Authenticators;
using utilities;

namespace EsupportServiceClientLib
{
    /// <summary>
    /// Download descriptor whose size, SHA-256 digest and URL are all kept as strings, so any
    /// numeric or hex parsing is left to the caller.
    /// </summary>
    public class FileDownloadInfo
    {
        public string size { get; set; }
        public string sha256 { get; set; }
        public string url { get; set; }
    }

    /// <summary>
    /// Token as read from the token endpoint; the lower-case property names match the standard
    /// OAuth 2.0 token response fields access_token, token_type, expires_in and scope.
    /// </summary>
    public class EsupportServiceOAuth2AccessToken
    {
        /// <summary>
        /// Shared sentinel returned when the token endpoint gives no body; its blank token fields
        /// make IsEmpty true, which ExecuteRequest turns into ACCESS_TOKEN_ACQUIRE_FAILED.
        /// </summary>
        public static readonly EsupportServiceOAuth2AccessToken Empty = new EsupportServiceOAuth2AccessToken
        {
            access_token = string.Empty,
            token_type = string.Empty,
            expires_in = -1,
            scope = string.Empty
        };
        public string access_token { get; set; }
        public string token_type { get; set; }
        public int expires_in { get; set; }
        public string scope { get; set; }
        /// <summary>
        /// Both fields are needed because the Authorization header is built as token_type, a space,
        /// then access_token; for example a reply with access_token set but token_type missing
        /// counts as empty.
        /// </summary>
        public bool IsEmpty()
        {
            return string.IsNullOrWhiteSpace(this.access_token) || string.IsNullOrWhiteSpace(this.token_type);
        }
    }

    public class EsupportServiceOAuth2Client : IEsupportServiceClient
    {
        private RestClient _restClient;
        /// <summary>
        /// Current token used by every request on this instance; each refresh replaces it as a
        /// whole, and it is never edited in place.
        /// </summary>
        private EsupportServiceOAuth2AccessToken _accessToken;
        /// <summary>
        /// Set only while the semaphore is held and cleared before it is released. It is also read
        /// without the lock as a quick check, so a caller that finds a refresh running returns
        /// false and waits instead of starting a second one.
        /// </summary>
        private volatile bool isRefreshing;
        private readonly TimeSpan MAX_ACCESS_TOKEN_REFRESH_REQUEST_TIMEOUT = TimeSpan.FromSeconds(15);
        private readonly string WWW_AUTHENTICATE_HEADER_NAME = "WWW-Authenticate";

        /// <summary>
        /// Compared, ignoring case, with the whole WWW-Authenticate value; any extra text in that
        /// header makes the 401 count as a plain failure that is not retried.
        /// </summary>
        private readonly string UNATHROIZED_BEARER_ACCESS_TOKEN_ERROR =
            "Bearer error=\"Invalid request\"";

        /// <summary>
        /// One-slot semaphore serializing token refreshes; callers that did not refresh acquire it
        /// and release it at once, just to block until the running refresh has finished.
        /// </summary>
        private SemaphoreSlim refreshSyncSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Last asynchronous token fetch, kept so ExecuteRequestAsync can await one still in flight
        /// before it checks the token.
        /// </summary>
        private Task<EsupportServiceOAuth2AccessToken> _refreshTask;
        private readonly ICosrResourcesRequestBuilder _requestBuilder;

        public string AppId { get; private set; }
        public string AppName { get; private set; }
        public EsupportServiceEnvironment ServiceEnvironment { get; set; }
        public string TokenType { get { return this.ServiceEnvironment.TokenType; } }
        public string ConsumerKey { get; set; }
        public string ConsumerSecret { get; set; }

        /// <summary>
        /// Revision string sent with most resource requests; it starts as production and is changed
        /// only through SetRevision.
        /// </summary>
        private string Revision = EsupportServiceClientFactory.EsupportServiceRevisionKind.production.ToString();

        public EsupportServiceOAuth2Client(EsupportServiceEnvironment env
            , string appId
            , string appName
            , string consumerKey
            , string consumerSecret
            , ICosrResourcesRequestBuilder requestBuilder = null)
        {
            this.ServiceEnvironment = env;
            this.AppId = appId;
            this.AppName = appName;
            this.ConsumerKey = consumerKey;
            this.ConsumerSecret = consumerSecret;
            // Resource requests all go through this one RestClient on the base URI, while token
            // requests use a separate client built per call.
            this._restClient = new RestClient(this.ServiceEnvironment.BaseUri);
            this._restClient.AddHandler("application/json", CustomJsonSerializer.Instance);
            RestRequestUtil.CreateExcalRestRequestHeaderCollection(ref this._restClient);
            // Without a builder, request shapes come from EsupportRequestBuilder; the factory
            // passes the Archer builders here.
            if (requestBuilder == null)
                this._requestBuilder = new EsupportRequestBuilder();
            else
                this._requestBuilder = requestBuilder;
        }

        /// <summary>
        /// Blocking token fetch: builds a fresh client and form request, posts it, and returns the
        /// deserialized body, or Empty when there is none. A body without access_token still yields
        /// an object, whose IsEmpty is then true.
        /// </summary>
        public EsupportServiceOAuth2AccessToken GetOAuth2AccessToken()
        {

            EsupportServiceOAuth2AccessToken accessToken = EsupportServiceOAuth2AccessToken.Empty;
            var client = default(RestClient);
            var request = default(RestRequest);
            this.BuildOAuth2AccessTokenAcquireRequest(out client, out request);
            
            IRestResponse<EsupportServiceOAuth2AccessToken> response = client.Execute<EsupportServiceOAuth2AccessToken>(request);
            if (response?.Data != null)
            {
                accessToken = response.Data;
            }
            return accessToken;
        }

        /// <summary>
        /// Asynchronous twin of GetOAuth2AccessToken; the cancellation token is handed to the HTTP
        /// call.
        /// </summary>
        public async Task<EsupportServiceOAuth2AccessToken> GetOAuth2AccessTokenAsync(CancellationToken token)
        {
            EsupportServiceOAuth2AccessToken accessToken = EsupportServiceOAuth2AccessToken.Empty;
            var client = default(RestClient);
            var request = default(RestRequest);
            this.BuildOAuth2AccessTokenAcquireRequest(out client, out request);

            IRestResponse<EsupportServiceOAuth2AccessToken> response = await client.ExecuteTaskAsync<EsupportServiceOAuth2AccessToken>(request, token);
            if (response?.Data != null)
            {
                accessToken = response.Data;
            }
            return accessToken;
        }

        /// <summary>
        /// Returns false without fetching when another refresh is running, and true after storing a
        /// new token in _accessToken, which may be Empty. Waiting more than 15 seconds for the
        /// semaphore throws TimeoutException, and a cancelled token makes the wait throw
        /// OperationCanceledException.
        /// </summary>
        private bool RefreshAccessToken(CancellationToken token)
        {
            //Please note, this method will block caller thread
            if (this.isRefreshing) return false;
            if (!this.refreshSyncSlim.Wait(this.MAX_ACCESS_TOKEN_REFRESH_REQUEST_TIMEOUT, token))
            {
                throw new TimeoutException(string.Format("Waiting for other OAuth2.0 access token acquire request has timed out(>= {0} seconds).", this.MAX_ACCESS_TOKEN_REFRESH_REQUEST_TIMEOUT.TotalSeconds));
            }
            try
            {
                if (this.isRefreshing) return false;
                this.isRefreshing = true;
                this._accessToken = this.GetOAuth2AccessToken();
            } finally
            {
                // The flag is cleared and the slot freed even if the fetch throws, so a failed
                // refresh does not lock out later ones.
                this.isRefreshing = false;
                this.refreshSyncSlim.Release();
            }

            return true;
        }

        /// <summary>
        /// Same protocol as RefreshAccessToken without blocking a thread. The fetch is stored in
        /// _refreshTask before it is awaited, so concurrent ExecuteRequestAsync calls can await the
        /// same fetch.
        /// </summary>
        private async Task<bool> RefreshAccessTokenAsync(CancellationToken token)
        {
            if (this.isRefreshing) return false;
            if (!await this.refreshSyncSlim.WaitAsync(this.MAX_ACCESS_TOKEN_REFRESH_REQUEST_TIMEOUT, token))
            {
                throw new TimeoutException(string.Format("Waiting for other OAuth2.0 access token acquire request has timed out(>= {0} seconds).", this.MAX_ACCESS_TOKEN_REFRESH_REQUEST_TIMEOUT.TotalSeconds));
            }
            try
            {
                if (this.isRefreshing) return false;
                this.isRefreshing = true;
                this._refreshTask = this.GetOAuth2AccessTokenAsync(token);
                this._accessToken = await this._refreshTask;
            }
            finally
            {
                this.isRefreshing = false;
                this.refreshSyncSlim.Release();
            }
            return true;
        }

        /// <summary>
        /// Returns true whenever the response is an expired-token 401, meaning the caller should
        /// resend. If another thread held the refresh, the wait-then-release pair blocks until that
        /// refresh ends so the resend uses its token; with CancellationToken.None this wait has no
        /// time limit.
        /// </summary>
        private bool RefreshAccessTokenIfExpired<T>(IRestResponse<T> response, CancellationToken token)
        {
            if (!this.IsUnauthorizedByExpiredToken<T>(response)) return false;
            bool refreshed = this.RefreshAccessToken(token);
            if (!refreshed)
            {
                this.refreshSyncSlim.Wait(token);
                this.refreshSyncSlim.Release();
            }
            return true;
        }

        /// <summary>
        /// Asynchronous form of RefreshAccessTokenIfExpired, with the same rule that true means
        /// resend.
        /// </summary>
        private async Task<bool> RefreshAccessTokenIfExpiredAsync<T>(IRestResponse<T> response, CancellationToken token)
        {
            if (!this.IsUnauthorizedByExpiredToken<T>(response)) return false;
            bool refreshed = await this.RefreshAccessTokenAsync(token);
            if (!refreshed)
            {
                await this.refreshSyncSlim.WaitAsync(token);
                this.refreshSyncSlim.Release();
            }
            return true;
        }

        /// <summary>
        /// Matches a response header by name, ignoring case; a null parameter gives a null name and
        /// so no match.
        /// </summary>
        private bool WwwAuthenticateErrorHeaderMatch<T>(Parameter h)
        {
            return string.Equals(h?.Name,this.WWW_AUTHENTICATE_HEADER_NAME, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Token request: HTTP Basic authentication with ConsumerKey and ConsumerSecret, and a POST
        /// to the access token URI with form fields grant_type=client_credentials and scope=read,
        /// as in the OAuth 2.0 client credentials grant.
        /// </summary>
        private void BuildOAuth2AccessTokenAcquireRequest(out RestClient client, out RestRequest request)
        {
            client = new RestClient(this.ServiceEnvironment.AccessnTokenUri);
            client.AddHandler("application/json", CustomJsonSerializer.Instance);
            var authenticator = new HttpBasicAuthenticator(this.ConsumerKey, this.ConsumerSecret);
            client.Authenticator = authenticator;
            request = new RestRequest(Method.POST);
            RestRequestUtil.CreateExcalRestRequestHeaderCollection(ref client);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("Accept", "application/json");
            request.AddParameter("grant_type", "client_credentials", ParameterType.GetOrPost);
            request.AddParameter("scope", "read", ParameterType.GetOrPost);
        }

        /// <summary>
        /// All three tests must pass: status 401, at least one header, and a WWW-Authenticate value
        /// equal to the expected Bearer error text. For example, a 401 carrying Bearer
        /// error="invalid request" matches because case is ignored. A 403, or a 401 without that
        /// header, returns false and is not retried.
        /// </summary>
        private bool IsUnauthorizedByExpiredToken<T>(IRestResponse<T> response)
        {
            if (response?.StatusCode != System.Net.HttpStatusCode.Unauthorized) 
                return false;
            if (response?.Headers == null || response.Headers.LongCount() == 0)
                return false;
            // Only the first matching header is taken; when none matches, authHeader is null and
            // the comparison below fails.
            var authHeader = response?.Headers?.FirstOrDefault(this.WwwAuthenticateErrorHeaderMatch<T>)?.Value?.ToString();
            if (!string.Equals(authHeader, this.UNATHROIZED_BEARER_ACCESS_TOKEN_ERROR,StringComparison.OrdinalIgnoreCase))
                return false;
            return true;
        }

        /// <summary>
        /// Blocking request pipeline with these steps in order: check the builder, make sure a
        /// token exists, send, resend once on an expired-token 401, then fold the response into the
        /// result. The builder is invoked once per attempt, so each try gets a new request carrying
        /// the current token.
        /// </summary>
        private TRestResponseData ExecuteRequest<TRestResponseData>(Func<IRestRequest> requestBuilder)
            where TRestResponseData : class, IEsupportResponse, new()
        {
            // Default result for the early exits; it is replaced by response.Data when the body
            // deserializes.
            TRestResponseData result = new TRestResponseData();
            try
            {
                if (requestBuilder == null)
                {
                    result.errorCode = "NO_EAPI_REQUEST";
                    return result;
                }
                if (this._accessToken == null || this._accessToken.IsEmpty())
                {
                    // The refresh runs on a thread-pool thread and this call blocks on it. If
                    // another refresh was already running, the inner code waits up to 15 seconds
                    // for it and releases only if it acquired the slot. A TimeoutException from
                    // the refresh reaches the caller wrapped in an AggregateException by Wait.
                    Task.Run(() => { if (!this.RefreshAccessToken(CancellationToken.None) && this.refreshSyncSlim.Wait(this.MAX_ACCESS_TOKEN_REFRESH_REQUEST_TIMEOUT)) { this.refreshSyncSlim.Release(); } }).Wait();
                }
                // Checked again because the refresh may have stored Empty, or may have been
                // skipped when the wait timed out.
                if (this._accessToken == null || this._accessToken.IsEmpty())
                {
                    result.errorCode = "ACCESS_TOKEN_ACQUIRE_FAILED";
                    return result;
                }

                IRestRequest request;
                IRestResponse<TRestResponseData> response;

                MakeServiceCall();

                // Only one resend: if the second call is rejected again, its 401 response is
                // returned as is.
                if (this.RefreshAccessTokenIfExpired(response, CancellationToken.None))
                {
                    MakeServiceCall();
                }

                if (response.Data != null)
                {
                    result = response.Data;
                }

                // The raw body is kept even when deserialization produced nothing, so callers can
                // inspect error bodies.
                result.Content = response?.Content;

                // When the service supplied no errorCode, the HTTP status number is used, e.g.
                // "200" or "404"; a call that got no HTTP reply has status 0 and gives "0".
                if (string.IsNullOrEmpty(result.errorCode))
                {
                    result.errorCode = $"{(int)response.StatusCode}";
                }

                // Local function that writes the captured request and response variables, so the
                // resend above overwrites the first attempt's response.
                void MakeServiceCall()
                {
                    request = requestBuilder?.Invoke();
                    // The header is read at call time, so the resend picks up a token stored by
                    // the refresh in between.
                    request.AddHeader("Authorization", this._accessToken.token_type + " " + this._accessToken.access_token);
                    response = this._restClient.Execute<TRestResponseData>(request);
                }
                
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Asynchronous pipeline with the same order of steps and result codes as ExecuteRequest;
        /// the cancellation token flows into the refresh and the HTTP calls.
        /// </summary>
        private async Task<TRestResponseData> ExecuteRequestAsync<TRestResponseData>(Func<IRestRequest> requestBuilder
            , CancellationToken token)
            where TRestResponseData : class, IEsupportResponse, new()
        {
            TRestResponseData result = new TRestResponseData();
            try
            {
                if (requestBuilder == null)
                {
                    result.errorCode = "NO_EAPI_REQUEST";
                    return result;
                }

                if (this._accessToken == null || this._accessToken.IsEmpty())
                {
                    // Returns false at once if another refresh is running; the await on
                    // _refreshTask below then picks up that refresh's outcome.
                    await this.RefreshAccessTokenAsync(token);
                }
                if (this._refreshTask != null && !this._refreshTask.IsCompleted)
                    await this._refreshTask;
                if (this._accessToken == null || this._accessToken.IsEmpty())
                {
                    result.errorCode = "ACCESS_TOKEN_ACQUIRE_FAILED";
                    return result;
                }
                async Task<IRestResponse<TRestResponseData>> MakeServiceCall()
                {
                    var request = requestBuilder?.Invoke();
                    request.AddHeader("Authorization", this._accessToken.token_type + " " + this._accessToken.access_token);
                    IRestResponse<TRestResponseData> response = await this._restClient.ExecuteTaskAsync<TRestResponseData>(request, token);
                    return response;
                }
                var response = await MakeServiceCall();

                // At most one resend, as in ExecuteRequest.
                if (await this.RefreshAccessTokenIfExpiredAsync<TRestResponseData>(response, token))
                {
                    response = await MakeServiceCall();
                }

                if (response.Data != null)
                {
                    result = response.Data;
                }

                result.Content = response?.Content;

                if (string.IsNullOrEmpty(result.errorCode))
                {
                    result.errorCode = $"{(int)response.StatusCode}";
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            
            return result;
        }

        /// <summary>
        /// Image, SOS image and OS image parts requests use the client-wide Revision set through
        /// SetRevision; the apps-and-drivers and SOS info requests use the revision passed in by
        /// the caller.
        /// </summary>
        private IRestRequest BuildImagesRequest(string st)
        {
            return this._requestBuilder.BuildImagesRequest(this.ServiceEnvironment.ImagesUri,
                st, Revision);
        }

        private IRestRequest BuildSosImagesRequest(string st, string revision)
        {
            return this._requestBuilder.BuildSosImagesRequest(this.ServiceEnvironment.SosImagesUri, st, Revision, true);
        }
        private IRestRequest BuildOSImagePartsRequest(string st, string osCode, string osLanguage, string revision)
        {

            return this._requestBuilder.BuildOSImagePartsRequest(this.ServiceEnvironment.OsImagePartsUri, st, osCode, osLanguage, Revision);
        }

        /// <summary>
        /// Apps-and-drivers requests use the same OsImagePartsUri as the OS image parts request,
        /// with no OS code or language.
        /// </summary>
        private IRestRequest BuildOSImagePartsAppsDriversRequest(string st, string revision)
        {
            return this._requestBuilder.BuildOSImagePartsAppsDriversRequest(this.ServiceEnvironment.OsImagePartsUri, st, revision);
        }

        private IRestRequest BuildSosInfoRequest(string phId, string osCode = "wt64a", string osLanguage = "en",  string revision = "production")
        {

            return this._requestBuilder.BuildSosInfoRequest(this.ServiceEnvironment.SosInfoUri, phId, osCode, osLanguage, revision);
        }

        /// <summary>
        /// Each public getter only wraps a builder call in a lambda; ExecuteRequest or
        /// ExecuteRequestAsync invokes that lambda once per attempt.
        /// </summary>
        public async Task<EsupportResponse> GetImagesV1Async(string st, CancellationToken token)
        {
            return await this.ExecuteRequestAsync<EsupportResponse>(() => { return BuildImagesRequest(st); }, token);
        }

        public EsupportResponse GetImagesV2(string st, string apiKey)
        {
            return this.ExecuteRequest<EsupportResponse>(() => { return BuildImagesRequest(st); });
        }

        public async Task<EsupportResponse> GetImagesV2Async(string st, string apiKey, CancellationToken token)
        {
            return await this.ExecuteRequestAsync<EsupportResponse>(() => { return BuildImagesRequest(st); }, token);
        }

        public EsupportSOSImageResponse GetSosImagesV1(string st, string revision)
        {
            return this.ExecuteRequest<EsupportSOSImageResponse>(() => { return BuildSosImagesRequest(st, Revision); });
        }

        public async Task<EsupportSOSImageResponse> GetSosImagesV1Async(string st, string revision, CancellationToken token)
        {
            return await this.ExecuteRequestAsync<EsupportSOSImageResponse>(() => { return BuildSosImagesRequest(st, Revision); }, token);
        }


        public EsupportImageResponse GetOSImagePartsV1(string st, string osCode, string osLanguage, string revision)
        {
            return this.ExecuteRequest<EsupportImageResponse>(() => { return BuildOSImagePartsRequest(st, osCode, osLanguage, Revision); });
        }

        public async Task<EsupportImageResponse> GetOSImagePartsV1Async(string st, string osCode, string osLanguage, string revision, CancellationToken token)
        {
            return await this.ExecuteRequestAsync<EsupportImageResponse>(() => { return BuildOSImagePartsRequest(st, osCode, osLanguage, Revision); }, token);
        }

        public EsupportImageResponse GetOSImagePartsAppsDriversV1(string st, string revision)
        {
            return this.ExecuteRequest<EsupportImageResponse>(() => { return BuildOSImagePartsAppsDriversRequest(st, revision); });
        }

        public async Task<EsupportImageResponse> GetOSImagePartsAppsDriversV1Async(string st, string revision, CancellationToken token)
        {
            return await this.ExecuteRequestAsync<EsupportImageResponse>(() => { return BuildOSImagePartsAppsDriversRequest(st, revision); }, token);
        }

        /// <summary>
        /// Parsed case-sensitively against EsupportServiceRevisionKind. A match keeps the string as
        /// given; anything else, such as null or "Production", falls back to "production". Numeric
        /// strings such as "1" also parse and are stored unchanged.
        /// </summary>
        public void SetRevision(string revKind)
        {
            EsupportServiceClientFactory.EsupportServiceRevisionKind revEnum = 
                EsupportServiceClientFactory.EsupportServiceRevisionKind.production;
            if (!System.Enum.TryParse(revKind,out revEnum))
                revKind = EsupportServiceClientFactory.EsupportServiceRevisionKind.production.ToString();
            this.Revision = revKind;
        }

        /// <summary>
        /// Unlike the other getters, this one takes the cancellation token first and passes its own
        /// revision argument straight through, defaulting to production.
        /// </summary>
        public async Task<Model.SosInfo.SosInfoResponse> GetSosInfoAsync(CancellationToken token,
            string phId, 
            string osCode = "wt64a",
            string osLanguage = "en",
            string revision = "production")
        {
            return await this.ExecuteRequestAsync<Model.SosInfo.SosInfoResponse>(()=> BuildSosInfoRequest(phId, osCode, osLanguage,revision), token);
        }

    }
}
