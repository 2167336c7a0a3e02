using Newtonsoft.Json;
using RestSharp;
using RestSharp.Deserializers;

namespace EsupportServiceClientLib
{
    /// <summary>Reads the JSON bodies of the support API with Newtonsoft.Json; names match case-insensitively.</summary>
    public class CustomJsonSerializer : IDeserializer
    {
        public static readonly CustomJsonSerializer Instance = new CustomJsonSerializer();

        public T Deserialize<T>(IRestResponse response)
        {
            return JsonConvert.DeserializeObject<T>(response.Content);
        }
    }
}
