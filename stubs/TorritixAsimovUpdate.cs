// Plain stand-in for the maker's update-host SDK (Torritix.Asimov.Update and Torritix.Asimov.Update.Custom): the
// plug-in interface that the host loads (IUpdatePlugin), the context it hands in, and the request, response and
// update types passed between them. Only the types and members that 021 PrisaRix and the README's host part use; no
// host logic. Constructors keep the SDK's parameters (UpdateHelper looks RequestItemInfo's up by reflection) but store
// only what 021 and the host read.
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Asimov.Update.Custom;

namespace Torritix.Asimov.Update
{
    /// <summary>A plug-in of the update host: the host calls these in order, Initialize ... Cleanup.</summary>
    public interface IUpdatePlugin
    {
        string DisplayName { get; }
        Guid UniqueID { get; }
        Task<bool> InitializeAsync(IUpdatePluginContext host, CancellationToken cancellationToken);
        Task<RequestInfo> GetManifestInfoAsync(IProgress<RequestProgressInfo> progress, CancellationToken cancellationToken);
        Task<RequestInfo> GetFileInfoAsync(ResponseInfo manifestInfo, IProgress<RequestProgressInfo> progress, CancellationToken cancellationToken);
        Task<UpdateInfo> UpdateAsync(ResponseInfo fileInfo, IProgress<UpdateProgressInfo> progress, CancellationToken cancellationToken);
        Task CleanupAsync(CancellationToken cancellationToken);
    }

    /// <summary>What the host hands to a plug-in: its download folder and the download state events.</summary>
    public interface IUpdatePluginContext
    {
        string DownloadPath { get; }
        event StateChangedEventHandler StateChanged;
    }

    public delegate void StateChangedEventHandler(object sender, StateChangedEventArgs e);

    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(ResponseItemInfo responseItemInfo) { ResponseItemInfo = responseItemInfo; }
        public ResponseItemInfo ResponseItemInfo { get; }
    }

    public class UpdateInfo
    {
        public UpdateInfo(bool restartRequired, ReadOnlyCollection<UpdateItemInfo> updateItemList) { }
    }

    public class UpdateItemInfo
    {
        public UpdateItemInfo(Guid uniqueID, UpdateState state, string name, Version version, string message, string logPath) { }
    }

    public enum UpdateState { Succeeded, Cancelled, Failed }

    public class UpdateProgressInfo { }
}

namespace Torritix.Asimov.Update.Custom
{
    public enum HashAlgorithmName { SHA256, Sha256 = SHA256 }

    public class Hash
    {
        public Hash(HashAlgorithmName algorithm, byte[] value) { }
    }

    public class WebCredential
    {
        public WebCredential(string userName, string password) { }
    }

    /// <summary>What the host should download: one item per file.</summary>
    public class RequestInfo
    {
        public RequestInfo(ReadOnlyCollection<RequestItemInfo> requestItemList, WebCredential credential) { RequestItemList = requestItemList; }
        public ReadOnlyCollection<RequestItemInfo> RequestItemList { get; }
    }

    public class RequestItemInfo
    {
        public RequestItemInfo(Uri requestUri, string filePathName, WebCredential credential, Hash hash, IRequestMetadata metadata, long fileSize)
        {
            RequestUri = requestUri; FilePathName = filePathName;
        }
        public Uri RequestUri { get; }
        public string FilePathName { get; }
        public Guid UniqueID { get; } = Guid.NewGuid();
    }

    public class RequestProgressInfo
    {
        public RequestProgressInfo(RequestItemInfo requestItemInfo, int current, int total)
        {
            RequestItemInfo = requestItemInfo; Current = current; Total = total;
        }
        public RequestItemInfo RequestItemInfo { get; }
        public int Current { get; }
        public int Total { get; }
    }

    /// <summary>What the host downloaded: one item per requested file, with its state.</summary>
    public class ResponseInfo
    {
        public ResponseInfo(ReadOnlyCollection<ResponseItemInfo> responseItemList) { ResponseItemList = responseItemList; }
        public ReadOnlyCollection<ResponseItemInfo> ResponseItemList { get; }
    }

    public class ResponseItemInfo
    {
        public ResponseItemInfo(Guid uniqueID, string filePathName, ResponseState state)
        {
            UniqueID = uniqueID; FilePathName = filePathName; State = state;
        }
        public Guid UniqueID { get; }
        public string FilePathName { get; }
        public ResponseState State { get; }
    }

    public enum ResponseState { Succeeded, Failed }

    public interface IRequestMetadata { }

    public enum ComponentType { Application }
    public enum Category { Application }
    public enum Criticality { Recommended }

    public class ComponentRequestMetadata : IRequestMetadata
    {
        public ComponentRequestMetadata(string releaseId, DateTime releaseDate, Version version, string name, long size,
            ComponentType type, Category category, Criticality criticality, string displayName)
        {
        }
    }
}
