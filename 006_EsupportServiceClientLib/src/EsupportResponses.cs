using System.Collections.Generic;
using System.Linq;

namespace EsupportServiceClientLib
{
    /// <summary>What every call returns: errorCode is the server's own code, else the HTTP status; Content is the raw body.</summary>
    public interface IEsupportResponse
    {
        string errorCode { get; set; }
        string Content { get; set; }
    }

    /// <summary>The product that a service tag names, with the OS images that it can be recovered with.</summary>
    public class EsupportResponse : IEsupportResponse
    {
        public string errorCode { get; set; }
        public string Content { get; set; }
        public string serviceTag { get; set; }
        public string productCode { get; set; }
        public string model { get; set; }
        public string modelId { get; set; }
        public string biosId { get; set; }
        public string systemImagePath { get; set; }
        public List<string> shippedOSLang { get; set; }
        public string lob { get; set; }
        public bool? isExcaliburCapable { get; set; }
        public List<EsupportImageModel> images { get; set; }
    }

    /// <summary>One OS image; osCode may hold several codes separated by commas.</summary>
    public class EsupportImageModel
    {
        public string osCode { get; set; }
        public string title { get; set; }
        public string url { get; set; }
        public long size { get; set; }
        public string releaseDate { get; set; }
        public string swbId { get; set; }
        public string sha256 { get; set; }

        public List<string> osCodes
        {
            get { return (this.osCode ?? string.Empty).Split(',').Select(c => c.Trim()).Where(c => c.Length > 0).ToList(); }
        }
    }

    public class EsupportSOSImageResponse : IEsupportResponse
    {
        public string errorCode { get; set; }
        public string Content { get; set; }
        public List<SOSImage> images { get; set; }
    }

    /// <summary>A Service OS image: its files and the OS codes it serves.</summary>
    public class SOSImage
    {
        public List<FileDownloadInfo> files { get; set; }
        public List<string> osCodes { get; set; }
        public List<string> osCode90 { get; set; }
        public string imageType { get; set; }
        public string releaseDate { get; set; }
        public string title { get; set; }
    }

    public class EsupportImageResponse : IEsupportResponse
    {
        public string errorCode { get; set; }
        public string Content { get; set; }
        public List<Swb> swbs { get; set; }
    }

    /// <summary>A software bundle (driver or application) of an OS image.</summary>
    public class Swb
    {
        public string type { get; set; }
        public string subSystem { get; set; }
        public List<FileDownloadInfo> files { get; set; }
    }

    /// <summary>The Swb.type values of each kind of OS part.</summary>
    public static class EsupportOSPartType
    {
        public static readonly List<string> DRIVER = new List<string> { "DRIVER" };
    }
}

namespace EsupportServiceClientLib.Model.SosInfo
{
    public class SosInfoResponse : IEsupportResponse
    {
        public string errorCode { get; set; }
        public string Content { get; set; }
    }
}
