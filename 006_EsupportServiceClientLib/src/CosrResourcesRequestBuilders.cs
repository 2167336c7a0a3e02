using System.Linq;
using RestSharp;

namespace EsupportServiceClientLib
{
    /// <summary>Builds the request of each call for one style of server; the resource is relative to the base address.</summary>
    public interface ICosrResourcesRequestBuilder
    {
        IRestRequest BuildImagesRequest(string resource, string serviceTag, string revision);
        IRestRequest BuildSosImagesRequest(string resource, string serviceTag, string revision, bool includeFiles);
        IRestRequest BuildOSImagePartsRequest(string resource, string serviceTag, string osCode, string osLanguage, string revision);
        IRestRequest BuildOSImagePartsAppsDriversRequest(string resource, string serviceTag, string revision);
        IRestRequest BuildSosInfoRequest(string resource, string phId, string osCode, string osLanguage, string revision);
    }

    /// <summary>The support API (v1/osri): GET with the fields in the query string.</summary>
    public class EsupportRequestBuilder : ICosrResourcesRequestBuilder
    {
        public IRestRequest BuildImagesRequest(string resource, string serviceTag, string revision)
        {
            return this.Build(resource, ("serviceTag", serviceTag), ("revision", revision));
        }

        public IRestRequest BuildSosImagesRequest(string resource, string serviceTag, string revision, bool includeFiles)
        {
            return this.Build(resource, ("serviceTag", serviceTag), ("revision", revision), ("includeFiles", includeFiles ? "true" : "false"));
        }

        public IRestRequest BuildOSImagePartsRequest(string resource, string serviceTag, string osCode, string osLanguage, string revision)
        {
            return this.Build(resource, ("serviceTag", serviceTag), ("osCode", osCode), ("osLanguage", osLanguage), ("revision", revision));
        }

        public IRestRequest BuildOSImagePartsAppsDriversRequest(string resource, string serviceTag, string revision)
        {
            return this.Build(resource, ("serviceTag", serviceTag), ("revision", revision));
        }

        public IRestRequest BuildSosInfoRequest(string resource, string phId, string osCode, string osLanguage, string revision)
        {
            return this.Build(resource, ("phId", phId), ("osCode", osCode), ("osLanguage", osLanguage), ("revision", revision));
        }

        /// <param name="fields">the first names the system (service tag or platform id)</param>
        protected virtual IRestRequest Build(string resource, params (string Name, string Value)[] fields)
        {
            var request = new RestRequest(resource, Method.GET);
            foreach (var field in fields)
                request.AddQueryParameter(field.Name, field.Value);
            return request;
        }
    }

    /// <summary>The OSRDM controllers (GetOSRIImages, GetImagePart, SOSInfoService): POST with the fields in a JSON body.</summary>
    public class ArcherRequestBuilder : EsupportRequestBuilder
    {
        protected override IRestRequest Build(string resource, params (string Name, string Value)[] fields)
        {
            var request = new RestRequest(resource, Method.POST);
            request.AddJsonBody(fields.ToDictionary(f => f.Name, f => (object)f.Value));
            return request;
        }
    }

    /// <summary>The serviceos API (osri/imageinfo, sosdetails/...): GET {resource}/{system}, the other fields in the query string.</summary>
    public class ArcherServiceRequestBuilder : EsupportRequestBuilder
    {
        protected override IRestRequest Build(string resource, params (string Name, string Value)[] fields)
        {
            var request = new RestRequest(resource + "/{system}", Method.GET);
            request.AddUrlSegment("system", fields[0].Value);
            foreach (var field in fields.Skip(1))
                request.AddQueryParameter(field.Name, field.Value);
            return request;
        }
    }
}
