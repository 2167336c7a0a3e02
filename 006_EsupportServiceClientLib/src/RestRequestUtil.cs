using RestSharp;

namespace EsupportServiceClientLib
{
    public static class RestRequestUtil
    {
        /// <summary>The headers that every request of this library carries.</summary>
        public static void CreateExcalRestRequestHeaderCollection(ref RestClient client)
        {
            client.AddDefaultHeader("Accept", "application/json");
        }
    }
}
