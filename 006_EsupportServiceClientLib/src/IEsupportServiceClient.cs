using System.Threading;
using System.Threading.Tasks;

namespace EsupportServiceClientLib
{
    /// <summary>A client of the support API, whatever the environment and the way its calls are authorized.</summary>
    public interface IEsupportServiceClient
    {
        Task<EsupportResponse> GetImagesV1Async(string st, CancellationToken token);
        EsupportSOSImageResponse GetSosImagesV1(string st, string revision);
        EsupportImageResponse GetOSImagePartsAppsDriversV1(string st, string revision);
        void SetRevision(string revKind);
    }
}
