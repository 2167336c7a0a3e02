using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EsupportServiceClientLib;
using Xunit;
using Kind = EsupportServiceClientLib.EsupportServiceClientFactory.EsupportServiceEnvironmentKind;

namespace Tests.EsupportServiceClientLib
{
    [Collection("Process-wide logger and settings")]
    public class EsupportServiceClientTests
    {
        private const string Tag = TestMachine.ServiceTag;
        private readonly EsupportTestServer server = EsupportTestServer.Instance;

        public EsupportServiceClientTests()
        {
            server.Reset();
        }

        private static string Basic(string user, string password)
        {
            return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
        }

        private string[] Calls()
        {
            return server.Requests.Select(r => r.Method + " " + r.Path + r.Query).ToArray();
        }

        [Fact]
        public void GetOAuth2AccessToken_PostsClientCredentialsWithBasicAuth()
        {
            EsupportServiceOAuth2AccessToken token = EsupportServiceClientFactory.ESUPPORT_SIT_OAUTH2_CLIENT.GetOAuth2AccessToken();

            Assert.Equal((server.IssuedToken(), "Bearer", 3600), (token.access_token, token.token_type, token.expires_in));
            EsupportTestServer.Received request = Assert.Single(server.Requests);
            Assert.Equal("POST /auth/oauth/v2/token", request.Method + " " + request.Path);
            Assert.Equal(Basic("YOUR_SIT_CONSUMER_KEY", "YOUR_SIT_CONSUMER_SECRET"), request.Authorization);
            Assert.StartsWith("application/x-www-form-urlencoded", request.ContentType);
            Assert.Equal("grant_type=client_credentials&scope=read", request.Body);
        }

        [Fact]
        public async Task ACancelledFirstCall_IsCancelledAndLeavesTheRefreshLockFree()
        {
            server.Replies["/SIT/v1/osri/images"] = Tuple.Create(200, "{\"serviceTag\":\"" + Tag + "\"}");
            var client = new EsupportServiceOAuth2Client(EsupportServiceClientFactory.ESUPPORT_SIT_OAUTH2_ENV, "YOUR_SIT_APP_ID", "serviceos", "YOUR_SIT_CONSUMER_KEY", "YOUR_SIT_CONSUMER_SECRET");

            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => client.GetImagesV1Async(Tag, new CancellationToken(true)));
            Assert.Equal("200", (await client.GetImagesV1Async(Tag, CancellationToken.None)).errorCode);
        }

        [Fact]
        public async Task ExpiredToken_IsRefreshedAndTheCallRetried()
        {
            EsupportServiceOAuth2Client client = EsupportServiceClientFactory.ESUPPORT_SIT_OAUTH2_CLIENT;
            server.Replies["/SIT/v1/osri/images"] = Tuple.Create(200, "{\"serviceTag\":\"" + Tag + "\"}");
            await client.GetImagesV1Async(Tag, CancellationToken.None);

            foreach (bool async in new[] { true, false })
            {
                server.ExpireIssuedTokens();
                server.Requests.Clear();
                EsupportResponse response = async ? await client.GetImagesV1Async(Tag, CancellationToken.None) : client.GetImagesV2(Tag, null);

                Assert.Equal((Tag, "200"), (response.serviceTag, response.errorCode));
                Assert.Equal(new[] { "GET /SIT/v1/osri/images", "POST /auth/oauth/v2/token", "GET /SIT/v1/osri/images" },
                    server.Requests.Select(r => r.Method + " " + r.Path));
                Assert.Equal("Bearer " + server.IssuedToken(), server.Requests[2].Authorization);
            }
        }

        [Fact]
        public async Task GetImagesV1Async_ReturnsTheProductAndItsImages()
        {
            server.Replies["/SIT/v1/osri/images"] = Tuple.Create(200, "{\"serviceTag\":\"7QK2X93\",\"productCode\":\"latitude-14\","
                + "\"model\":\"Latitude 14\",\"modelId\":\"LAT14\",\"biosId\":\"0A5C\",\"shippedOSLang\":[\"en\",\"fr\"],\"lob\":\"Latitude\","
                + "\"isExcaliburCapable\":true,\"images\":[{\"osCode\":\"WT64A,EXCAL\",\"title\":\"Windows 10\",\"url\":\"http://x/w10.iso\","
                + "\"size\":5368709120,\"releaseDate\":\"2023-05-01\",\"swbId\":\"ABC12\",\"sha256\":\"00ff\"}]}");
            IEsupportServiceClient client = EsupportServiceClientFactory.CreateEApiServiceClient(Kind.SIT, EsupportServiceClientFactory.EsupportServiceRevisionKind.xrev);

            EsupportResponse response = await client.GetImagesV1Async(Tag, CancellationToken.None);

            Assert.Equal(("200", "Latitude 14", "LAT14", "0A5C", "Latitude", true), (response.errorCode, response.model, response.modelId,
                response.biosId, response.lob, response.isExcaliburCapable));
            Assert.Equal(new[] { "en", "fr" }, response.shippedOSLang);
            EsupportImageModel image = Assert.Single(response.images);
            Assert.Equal(new[] { "WT64A", "EXCAL" }, image.osCodes);
            Assert.Equal((5368709120L, "http://x/w10.iso", "ABC12", "00ff"), (image.size, image.url, image.swbId, image.sha256));
            Assert.Equal("GET /SIT/v1/osri/images?serviceTag=7QK2X93&revision=xrev", Calls().Last());
            Assert.StartsWith("Bearer token", server.Requests.Last().Authorization);
        }

        [Fact]
        public void SosImagesAndImageParts_ReturnTheirFilesAndBundles()
        {
            const string api = "/PROD/serviceos/api/v1/sosdetails/";
            server.Replies[api + "images/" + Tag] = Tuple.Create(200, "{\"images\":[{\"imageType\":\"Excalibur\",\"osCodes\":[\"EX64\"],"
                + "\"osCode90\":[\"EXCAL\"],\"releaseDate\":\"2024-01-02\",\"title\":\"SOS\",\"files\":[{\"url\":\"http://x/sos.iso\",\"size\":\"1024\",\"sha256\":\"aa\"}]}]}");
            server.Replies[api + "drivers/" + Tag] = Tuple.Create(200, "{\"swbs\":[{\"type\":\"DRIVER\",\"subSystem\":\"NETWORK\","
                + "\"files\":[{\"url\":\"http://x/nic.exe\",\"size\":\"10\",\"sha256\":\"bb\"}]},{\"type\":\"APPLICATION\",\"subSystem\":\"APP\",\"files\":[]}]}");
            var client = (EsupportServiceOAuth2Client)EsupportServiceClientFactory.CreateEApiServiceClient(Kind.Production);

            SOSImage sos = Assert.Single(client.GetSosImagesV1(Tag, "production").images);
            Assert.Equal(("Excalibur", "EX64", "EXCAL", "SOS", "1024"), (sos.imageType, sos.osCodes[0], sos.osCode90[0], sos.title, sos.files[0].size));
            Swb driver = Assert.Single(client.GetOSImagePartsAppsDriversV1(Tag, "rev").swbs, s => EsupportOSPartType.DRIVER.Contains(s.type));
            Assert.Equal(("NETWORK", "http://x/nic.exe", "bb"), (driver.subSystem, driver.files[0].url, driver.files[0].sha256));
            Assert.Equal(2, client.GetOSImagePartsV1(Tag, "WT64A", "en", "production").swbs.Count);

            Assert.Equal(new[] { "GET " + api + "images/7QK2X93?revision=production&includeFiles=true", "GET " + api + "drivers/7QK2X93?revision=rev",
                "GET " + api + "drivers/7QK2X93?osCode=WT64A&osLanguage=en&revision=production" }, Calls().Where(c => c.StartsWith("GET")));
        }

        [Fact]
        public async Task PlainAuthClient_SendsBasicCredentialsAndAJsonBodyToTheArcherController()
        {
            server.Replies["/api/SOSInfoService"] = Tuple.Create(200, "{}");

            var info = await EsupportServiceClientFactory.ARCHER_OSRDM_BASIC_AUTH_CLIENT.GetSosInfoAsync(CancellationToken.None, TestMachine.PlatformId);

            Assert.Equal("200", info.errorCode);
            EsupportTestServer.Received request = Assert.Single(server.Requests);
            Assert.Equal("POST /api/SOSInfoService", request.Method + " " + request.Path + request.Query);
            Assert.Equal(Basic("serviceos", "YOUR_OSRDM_API_KEY"), request.Authorization);
            Assert.Equal("{\"phId\":\"0A5C\",\"osCode\":\"wt64a\",\"osLanguage\":\"en\",\"revision\":\"production\"}", request.Body);
        }

        [Fact]
        public async Task CustomizedClient_SendsTheApiKeyInTheQuery()
        {
            server.Replies["/v1/osri/images/"] = Tuple.Create(200, "{\"serviceTag\":\"" + Tag + "\"}");
            IEsupportServiceClient client = EsupportServiceClientFactory.CreateEApiServiceClient(Kind.Customized);
            client.SetRevision("Released");

            EsupportResponse response = await client.GetImagesV1Async(Tag, CancellationToken.None);

            Assert.Equal((Tag, "200"), (response.serviceTag, response.errorCode));
            Assert.Equal(new[] { "GET /v1/osri/images/?serviceTag=7QK2X93&revision=production&apikey=YOUR_API_KEY" }, Calls());
            Assert.Null(server.Requests[0].Authorization);
        }

        [Fact]
        public async Task ErrorStatus_ComesBackInErrorCodeWithTheBody()
        {
            IEsupportServiceClient client = EsupportServiceClientFactory.CreateEApiServiceClient(Kind.SIT);
            server.Replies["/SIT/v1/osri/images"] = Tuple.Create(500, "backend down");

            EsupportResponse failed = await client.GetImagesV1Async(Tag, CancellationToken.None);
            Assert.Equal(("500", "backend down"), (failed.errorCode, failed.Content));
            Assert.Null(failed.images);

            server.Replies["/SIT/v1/osri/images"] = Tuple.Create(404, "{\"errorCode\":\"INVALID_SERVICE_TAG\"}");
            EsupportResponse unknown = await client.GetImagesV1Async("0000000", CancellationToken.None);
            Assert.Equal(("INVALID_SERVICE_TAG", "{\"errorCode\":\"INVALID_SERVICE_TAG\"}"), (unknown.errorCode, unknown.Content));
        }

        [Fact]
        public void RefusedToken_EndsTheCallWithoutReachingTheApi()
        {
            server.DenyTokens = true;
            var client = new EsupportServiceOAuth2Client(EsupportServiceClientFactory.ESUPPORT_SIT_OAUTH2_ENV, "app", "serviceos", "key", "secret");

            Assert.True(client.GetOAuth2AccessToken().IsEmpty());
            Assert.Equal("ACCESS_TOKEN_ACQUIRE_FAILED", client.GetSosImagesV1(Tag, "production").errorCode);
            Assert.All(server.Requests, r => Assert.Equal("/auth/oauth/v2/token", r.Path));
        }
    }
}
