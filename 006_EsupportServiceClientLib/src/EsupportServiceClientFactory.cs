/*
 * Holds the fixed service environments and prebuilt clients as static fields and picks one of them
 * by environment kind. Static readonly fields are initialized in textual order, so each client
 * field must follow the environment it is built from. CreateEApiServiceClient returns these shared
 * instances, so the revision it sets applies to every holder of the same client. The nested enums
 * name the environment choices and the revision values that
 * EsupportServiceOAuth2Client.SetRevision accepts.
 */
using utilities;

namespace EsupportServiceClientLib
{
    public static class EsupportServiceClientFactory
    {
        public static readonly EsupportServiceEnvironment ESUPPORT_SIT_OAUTH2_ENV =
            new EsupportServiceEnvironment(
                "https://gateway-nonprod.example"
                , "SIT/v1/osri/images"
                , "SIT/v1/osri/sosimages"
                , "SIT/v1/osri/osimageparts"
                , "Bearer"
                , WebApiAuthorizationType.oAuth2
                , "auth/oauth/v2/token");

        /// <summary>
        /// Built once when the factory type is initialized. Its constructor opens a RestClient on
        /// the environment's base URI, so a null environment field here would make the type
        /// initializer throw.
        /// </summary>
        public static readonly EsupportServiceOAuth2Client ESUPPORT_SIT_OAUTH2_CLIENT = new EsupportServiceOAuth2Client(ESUPPORT_SIT_OAUTH2_ENV
           , "YOUR_SIT_APP_ID"
            , "serviceos"
            , "YOUR_SIT_CONSUMER_KEY"
            , "YOUR_SIT_CONSUMER_SECRET");

        /// <summary>
        /// Uses a longer constructor overload that also takes a sosinfo resource path.
        /// </summary>
        public static readonly EsupportServiceEnvironment ESUPPORT_PRODUTION_OAUTH2_ENV =
            new EsupportServiceEnvironment(
                "https://gateway.example"
                , "v1/osri/images"
                , "v1/osri/sosimages"
                , "v1/osri/osimageparts"
                ,"v2/osri/sosinfo"
                , "Bearer"
                , WebApiAuthorizationType.oAuth2
                , "auth/oauth/v2/token"
                , null);

        /// <summary>
        /// The Production kind in CreateEApiServiceClient maps to ARCHER_PRODUCTION_OAUTH2_CLIENT,
        /// not to this client.
        /// </summary>
        public static readonly EsupportServiceOAuth2Client ESUPPORT_PRODUTION_OAUTH2_CLIENT = new EsupportServiceOAuth2Client(ESUPPORT_PRODUTION_OAUTH2_ENV
            , "YOUR_APP_ID"
            , "serviceos"
            , "YOUR_PRODUCTION_CONSUMER_KEY"
            , "YOUR_PRODUCTION_CONSUMER_SECRET");

        public static readonly EsupportServiceEnvironment ESUPPORT_PRODUCTIONS_NO_AUTH_ENV =
                new EsupportServiceEnvironment(
                    "https://api-dp.example"
                    , "v1/osri/images/"
                    , "v1/osri/sosimages"
                    , "v1/osri/osimageparts"
                    , "apikey"
                    , WebApiAuthorizationType.NoAuth
                    , "");

        /// <summary>
        /// The environment that CreateCustomizedEnvEsupportServiceClient installs on the shared
        /// singleton.
        /// </summary>
        public static readonly EsupportServiceEnvironment ESUPPORT_CUSTOMIZED_PLAIN_ENV =
                new EsupportServiceEnvironment(
                    "http://192.168.1.100:9090"
                    , "v1/osri/images/"
                    , "v1/osri/sosimages"
                    , "v1/osri/osimageparts"
                    , "apikey"
                    , WebApiAuthorizationType.NoAuth
                    , "");

        /// <summary>
        /// Maps a kind to a client and sets its revision to the enum name. For example, kind
        /// SITARCHER with revisionKind arev returns ARCHER_SIT_OAUTH2_CLIENT after setting its
        /// revision to "arev". Except for Customized, the clients returned are static fields shared
        /// by all callers.
        /// </summary>
        public static IEsupportServiceClient CreateEApiServiceClient(EsupportServiceEnvironmentKind kind, 
            EsupportServiceClientFactory.EsupportServiceRevisionKind revisionKind = 
                EsupportServiceRevisionKind.production)
        {
            IEsupportServiceClient client = null;
            switch (kind)
            {
                case EsupportServiceEnvironmentKind.SIT:
                    client = ESUPPORT_SIT_OAUTH2_CLIENT;
                    break;
                // Rebuilds the singleton's settings on every call rather than reusing a stored
                // client.
                case EsupportServiceEnvironmentKind.Customized:
                    client = CreateCustomizedEnvEsupportServiceClient();
                    break;
                case EsupportServiceEnvironmentKind.PRODArcher:
                    client = ARCHER_PROD_OAUTH2_CLIENT;
                    break;
                case EsupportServiceEnvironmentKind.UATArcher:
                    client = ARCHER_UAT_OAUTH2_CLIENT;
                    break;
                case EsupportServiceEnvironmentKind.STAGING:
                    client = ARCHER_STAGING_OAUTH2_CLIENT;
                    break;
                case EsupportServiceEnvironmentKind.SITARCHER:
                    client = ARCHER_SIT_OAUTH2_CLIENT;
                    break;
                // Production selects the Archer production client.
                case EsupportServiceEnvironmentKind.Production:
                    client = ARCHER_PRODUCTION_OAUTH2_CLIENT;
                    break;
                // ARCHER, and any integer cast to the enum that names no member, land on the
                // Archer production client.
                case EsupportServiceEnvironmentKind.ARCHER:
                default:
                    client = ARCHER_PRODUCTION_OAUTH2_CLIENT;
                    break;
            }
            // ToString gives the member name, e.g. "xrev", which SetRevision parses back to a
            // match.
            if (client != null)
                client.SetRevision(revisionKind.ToString());
            return client;
        }

        /// <summary>
        /// Each call reassigns the environment and calls InitializeClient again on the shared
        /// instance, so it affects every holder of that singleton.
        /// </summary>
        private static IEsupportServiceClient CreateCustomizedEnvEsupportServiceClient()
        {
            Singleton<EsupportServiceClient>.Instance.ServiceEnvironment = ESUPPORT_CUSTOMIZED_PLAIN_ENV;
            Singleton<EsupportServiceClient>.Instance.InitializeClient("https://api-dp.example/", "YOUR_API_KEY", "/v{0}/osri/", 1);
            return Singleton<EsupportServiceClient>.Instance;
        }

        public enum EsupportServiceEnvironmentKind
        {
            SIT
            , Production
            , Customized
            , PRODArcher
            , UATArcher
            , STAGING
            , SITARCHER
            , ARCHER
        }

        /// <summary>
        /// Member names are sent as revision strings, so renaming one changes what the service
        /// receives.
        /// </summary>
        public enum EsupportServiceRevisionKind
        {
            production
            , xrev
            , arev
            , rev
        }

        public enum ArcherServiceKind
        {
            UAT
            , PROD
        }

        public static readonly EsupportServiceEnvironment ARCHER_UAT_OAUTH2_ENV =
            new EsupportServiceEnvironment(
                "https://gateway-nonprod.example"
                , "UAT/OSRDMNPIUAT/NPIOSRIImageISO/GetOSRIImages"
                , "UAT/OSRDMNPIUAT/NPISOSImage/GetNPISOSImages"
                , "UAT/OSRDMNPIUAT/NPIController/GetImagePart"
                , "Bearer"
                , WebApiAuthorizationType.oAuth2
                , "auth/oauth/v2/token");
        /// <summary>
        /// Archer clients use ArcherRequestBuilder instead of the default EsupportRequestBuilder,
        /// which changes how each resource request is shaped.
        /// </summary>
        public static readonly EsupportServiceOAuth2Client ARCHER_UAT_OAUTH2_CLIENT =
            new EsupportServiceOAuth2Client(
                ARCHER_UAT_OAUTH2_ENV
                , "YOUR_APP_ID"
                , "serviceos"
                , "YOUR_NONPROD_CONSUMER_KEY"
                , "YOUR_NONPROD_CONSUMER_SECRET"
                , new ArcherRequestBuilder());

        public static readonly EsupportServiceEnvironment ARCHER_PROD_OAUTH2_ENV =
            new EsupportServiceEnvironment(
                "https://gateway.example"
                , "PROD/OSRDMNPI/NPIOSRIImageISO/GetOSRIImages"
                , "PROD/OSRDMNPI/NPISOSImage/GetNPISOSImages"
                , "PROD/OSRDMNPI/NPIController/GetImagePart"
                , "Bearer"
                , WebApiAuthorizationType.oAuth2
                , "auth/oauth/v2/token");
        public static readonly EsupportServiceOAuth2Client ARCHER_PROD_OAUTH2_CLIENT =
            new EsupportServiceOAuth2Client(
                ARCHER_PROD_OAUTH2_ENV
                , "YOUR_APP_ID"
                , "serviceos"
                , "YOUR_ARCHER_PROD_CONSUMER_KEY"
                , "YOUR_ARCHER_PROD_CONSUMER_SECRET"
                , new ArcherRequestBuilder());


        /// <summary>
        /// Uses the overload that begins with the authorization type; the three image resource
        /// paths are empty.
        /// </summary>
        public static readonly EsupportServiceEnvironment ARCHER_OSRDM_BASIC_AUTH_ENV =
           new EsupportServiceEnvironment(WebApiAuthorizationType.BasicAuth
               , "https://osrdm.example"
               , ""
               , ""
               , ""
               , "api/SOSInfoService");

        /// <summary>
        /// CreateEApiServiceClient never returns this client.
        /// </summary>
        public static readonly CosriPlainAuthServiceClient ARCHER_OSRDM_BASIC_AUTH_CLIENT =
            new CosriPlainAuthServiceClient(
                ARCHER_OSRDM_BASIC_AUTH_ENV
                , "YOUR_OSRDM_API_KEY"
                , "serviceos"
                , new ArcherRequestBuilder());

        public static readonly EsupportServiceEnvironment ARCHER_STAGING_OAUTH2_ENV =
            new EsupportServiceEnvironment(
                "https://gateway-nonprod.example"
                , "SIT/OSRDMNPI/NPIOSRIImageISO/GetOSRIImages"
                , "SIT/OSRDMNPI/NPISOSImage/GetNPISOSImages"
                , "SIT/OSRDMNPI/NPIController/GetImagePart"
                , "Bearer"
                , WebApiAuthorizationType.oAuth2
                , "auth/oauth/v2/token");
        /// <summary>
        /// Selected by the STAGING kind.
        /// </summary>
        public static readonly EsupportServiceOAuth2Client ARCHER_STAGING_OAUTH2_CLIENT =
            new EsupportServiceOAuth2Client(
                ARCHER_STAGING_OAUTH2_ENV
                , "YOUR_APP_ID"
                , "serviceos"
                , "YOUR_NONPROD_CONSUMER_KEY"
                , "YOUR_NONPROD_CONSUMER_SECRET"
                , new ArcherRequestBuilder());

        public static readonly EsupportServiceEnvironment ARCHER_SIT_OAUTH2_ENV =
            new EsupportServiceEnvironment(
                "https://gateway-nonprod.example"
                , "api/serviceos/api/v1/osri/imageinfo"
                , "api/serviceos/api/v1/sosdetails/images"
                , "api/serviceos/api/v1/sosdetails/drivers"
                , "Bearer"
                , WebApiAuthorizationType.oAuth2
                , "auth/oauth/v2/token");
        /// <summary>
        /// Selected by the SITARCHER kind and built with ArcherServiceRequestBuilder.
        /// </summary>
        public static readonly EsupportServiceOAuth2Client ARCHER_SIT_OAUTH2_CLIENT =
            new EsupportServiceOAuth2Client(
                ARCHER_SIT_OAUTH2_ENV
                , "YOUR_APP_ID"
                , "serviceos"
                , "YOUR_NONPROD_CONSUMER_KEY"
                , "YOUR_NONPROD_CONSUMER_SECRET"
                , new ArcherServiceRequestBuilder());




        public static readonly EsupportServiceEnvironment ARCHER_PRODUCTION_OAUTH2_ENV =
            new EsupportServiceEnvironment(
                "https://gateway.example"
                , "PROD/serviceos/api/v1/osri/imageinfo"
                , "PROD/serviceos/api/v1/sosdetails/images"
                , "PROD/serviceos/api/v1/sosdetails/drivers"
                , "Bearer"
                , WebApiAuthorizationType.oAuth2
                , "auth/oauth/v2/token");
        /// <summary>
        /// Selected by Production, ARCHER and the default case.
        /// </summary>
        public static readonly EsupportServiceOAuth2Client ARCHER_PRODUCTION_OAUTH2_CLIENT =
            new EsupportServiceOAuth2Client(
                ARCHER_PRODUCTION_OAUTH2_ENV
                , "YOUR_APP_ID"
                , "serviceos"
                , "YOUR_ARCHER_PRODUCTION_CONSUMER_KEY"
                , "YOUR_ARCHER_PRODUCTION_CONSUMER_SECRET"
                , new ArcherServiceRequestBuilder());



    }
}
