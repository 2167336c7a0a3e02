// Working replacement for the maker's fork of the Toqe.Downloader library, which 003 (the OS Recovery Tool) downloads
// its images and bundles with: IndividualDownloadHandler fetches one URL over HTTP(S) into a folder, in byte-range
// chunks on parallel connections when the server allows them, reports progress, resumes a download that an earlier
// run left (a tracker file names it), and hashes the finished file (SHA-256). Only the members that 003 calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Toqe.Downloader.Business.Contract;

namespace Toqe.Downloader.Business.Contract.Enums
{
    public enum DownloadState
    {
        Ready,
        Start,
        InProgress,
        Downloading,
        Verifying,
        Canceled,
        Error
    }
}

namespace Toqe.Downloader.Business.Contract
{
    /// <summary>What a finished download reports to telemetry; FileSize in KB.</summary>
    public class ProgressTelemetryItems
    {
        public double FileSize { get; set; }
    }

    /// <summary>Receives the figures of each finished download.</summary>
    public interface IDownloadTelemetryResult
    {
        void sendTelemetryData(double maxKbSec, double elapsedSeconds, ProgressTelemetryItems item,
            Dictionary<string, int> chunkAvgKbSec, Dictionary<string, int> percSpentOnChunkCount,
            Dictionary<string, double> akamaiPercentages, string key);
    }
}

namespace Toqe.Downloader.Business.DownloadManagerAPI
{
    public enum DownloadResult
    {
        Unknown,
        Queued,
        Success,
        Failure,
        Pending,
        CancellationPending,
        NetworkIssue,
        BackendUnavailable,
        FreeSpaceInsufficient,
        ContentIntegrityCheckFailed,
        SignedDataNotYetAvailable,
        SourceMetadataCorrupted,
        FileIONotFound,
        ChunksShortFall,
        Corrupted,
        NotExist
    }

    /// <summary>Progress of a download (State Queued while it runs, Success at the end); Progress in percent.</summary>
    public class NotificationEventData
    {
        public DownloadResult State { get; set; }
        public double Progress { get; set; }
        public long DownloadSize { get; set; }
        public long TotalSize { get; set; }
        public TimeSpan RemainingTime { get; set; }
    }

    public delegate void NotificationEventHandler(NotificationEventData eventData);

    /// <summary>
    /// Downloads one file at a time into the folder given to <see cref="SetUp"/>, under the file name of the URL.
    /// The parts arrive as chunk files beside it (name.download.chunkN), listed by a tracker file (name.tracker),
    /// are joined into name.download and then renamed; the SHA-256 of the result is computed in the background.
    /// </summary>
    public class IndividualDownloadHandler : IDisposable
    {
        private const int BufferSize = 81920;
        private readonly CancellationToken _outerToken;
        private CancellationTokenSource _cts = new CancellationTokenSource();
        private volatile bool _stopped;
        private string _location = Path.GetTempPath();
        private string _downloadFile;
        private string _tempFile;
        private Task<string> _hashTask;
        private long _received;

        public IndividualDownloadHandler()
            : this(CancellationToken.None)
        {
        }

        public IndividualDownloadHandler(CancellationToken token)
        {
            _outerToken = token;
        }

        public IDownloadTelemetryResult TelemetryHandler { get; set; }

        /// <summary>Time allowed for asking a file's size, in milliseconds.</summary>
        public int RequestFileSizeTimeOut { get; set; } = 100000;

        public void SetUp(string downloadLocation)
        {
            _location = downloadLocation;
            Directory.CreateDirectory(downloadLocation);
        }

        /// <summary>The size the server gives for the URL (HEAD request); throws WebException when it can't be asked.</summary>
        public long GetTotalRemoteFileSize(string url)
        {
            var request = CreateRequest(url, "HEAD", null, null);
            request.Timeout = RequestFileSizeTimeOut;
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                return response.ContentLength;
            }
        }

        /// <summary>The file that a former download of the URL left, or null; remoteSize is the size the server gives now (-1 unknown).</summary>
        public FileInfo GetExistingDownloadedFile(string url, out long remoteSize)
        {
            try
            {
                remoteSize = GetTotalRemoteFileSize(url);
            }
            catch (WebException)
            {
                remoteSize = -1;
            }

            var file = new FileInfo(TargetPath(url));
            return file.Exists ? file : null;
        }

        /// <summary>
        /// Downloads the URL. forceRestart drops the parts of an earlier run; maxKbPerSecond (0: no limit) caps the
        /// speed; authToken is sent as a bearer token; the larger of mainConnections and otherConnections is the
        /// number of parallel chunks when the server takes byte ranges.
        /// </summary>
        public DownloadResult DoDownload(string url, IWebProxy socketProxy, NotificationEventHandler notificationHandler, bool forceRestart,
            double maxKbPerSecond, string authToken, int mainConnections, int otherConnections)
        {
            _cts = CancellationTokenSource.CreateLinkedTokenSource(_outerToken);
            _stopped = false;
            _hashTask = null;
            _downloadFile = TargetPath(url);
            _tempFile = _downloadFile + ".download";
            var watch = Stopwatch.StartNew();
            try
            {
                long size = -1;
                bool ranges = false;
                var head = CreateRequest(url, "HEAD", socketProxy, authToken);
                head.Timeout = RequestFileSizeTimeOut;
                using (var response = (HttpWebResponse)head.GetResponse())
                {
                    size = response.ContentLength;
                    ranges = string.Equals(response.Headers["Accept-Ranges"], "bytes", StringComparison.OrdinalIgnoreCase);
                }

                int chunks = size > 0 && ranges ? Math.Max(1, Math.Max(mainConnections, otherConnections)) : 1;
                string tracker = url + "|" + size + "|" + chunks;
                if (forceRestart || !File.Exists(TrackerFile) || File.ReadAllText(TrackerFile) != tracker)
                {
                    CleanupDownloadFiles();
                    File.WriteAllText(TrackerFile, tracker);
                }

                long done = Enumerable.Range(0, chunks).Sum(i => File.Exists(ChunkFile(i)) ? new FileInfo(ChunkFile(i)).Length : 0);
                if (size > 0 && new DriveInfo(Path.GetFullPath(_location)).AvailableFreeSpace < 2 * size - done)
                {
                    return DownloadResult.FreeSpaceInsufficient;
                }

                _received = done;
                var chunkSpeeds = new Dictionary<string, int>();
                var tasks = Enumerable.Range(0, chunks).Select(i => Task.Run(() =>
                {
                    long from = size > 0 ? size / chunks * i : 0;
                    long to = size > 0 ? (i == chunks - 1 ? size - 1 : size / chunks * (i + 1) - 1) : -1;
                    var chunkWatch = Stopwatch.StartNew();
                    long got = FetchChunk(url, socketProxy, authToken, ChunkFile(i), from, to, ranges, maxKbPerSecond, watch);
                    lock (chunkSpeeds)
                    {
                        chunkSpeeds[i.ToString()] = (int)(got / 1024 / Math.Max(chunkWatch.Elapsed.TotalSeconds, 0.001));
                    }
                })).ToArray();

                while (!Task.WaitAll(tasks, 500))
                {
                    Notify(notificationHandler, DownloadResult.Queued, size, watch);
                }

                long total = Enumerable.Range(0, chunks).Sum(i => new FileInfo(ChunkFile(i)).Length);
                if (size > 0 && total != size)
                {
                    return DownloadResult.ChunksShortFall;
                }

                using (var output = File.Create(_tempFile))
                {
                    for (int i = 0; i < chunks; i++)
                    {
                        using (var input = File.OpenRead(ChunkFile(i)))
                        {
                            input.CopyTo(output);
                        }
                    }
                }

                DeleteChunkFiles();
                File.Delete(_downloadFile);
                File.Move(_tempFile, _downloadFile);
                string file = _downloadFile;
                _hashTask = Task.Run(() => Hash(file));
                Notify(notificationHandler, DownloadResult.Success, total, watch);
                TelemetryHandler?.sendTelemetryData(maxKbPerSecond, watch.Elapsed.TotalSeconds, new ProgressTelemetryItems { FileSize = total / 1024.0 },
                    chunkSpeeds, new Dictionary<string, int>(), new Dictionary<string, double>(), url);
                return DownloadResult.Success;
            }
            catch (Exception) when (_cts.IsCancellationRequested)
            {
                return _stopped ? DownloadResult.Failure : DownloadResult.CancellationPending;
            }
            catch (Exception ex)
            {
                Trace.TraceError("DoDownload {0}: {1}", url, ex);
                return Classify(ex is AggregateException aggregate ? aggregate.Flatten().InnerException : ex);
            }
        }

        /// <summary>The SHA-256 of the finished file (hex), null while it is computed, empty when it can't be.</summary>
        public string GetCompletedHashIfDone()
        {
            if (_hashTask == null && _downloadFile != null && File.Exists(_downloadFile))
            {
                string file = _downloadFile;
                _hashTask = Task.Run(() => Hash(file));
            }

            var task = _hashTask;
            if (task == null || !task.IsCompleted)
            {
                return null;
            }

            return task.Status == TaskStatus.RanToCompletion ? task.Result : string.Empty;
        }

        public string GetDownloadFile() => _downloadFile;

        public string GetDownloadTempFile() => _tempFile;

        /// <summary>Forgets the temporary file, so that <see cref="DeleteTempFile"/> leaves it.</summary>
        public void ResetDownloadTempFile() => _tempFile = null;

        public void Cancel() => _cts.Cancel();

        /// <summary>Stops the download as a failure (not a cancel by the user).</summary>
        public void StopDownload()
        {
            _stopped = true;
            _cts.Cancel();
        }

        public void DeleteTempFile() => DeleteQuietly(_tempFile);

        public void DeleteTrackerFile() => DeleteQuietly(TrackerFile);

        public void DeleteChunkFiles()
        {
            if (_tempFile != null && Directory.Exists(_location))
            {
                foreach (string chunk in Directory.GetFiles(_location, Path.GetFileName(_tempFile) + ".chunk*"))
                {
                    DeleteQuietly(chunk);
                }
            }
        }

        /// <summary>Removes what an unfinished download left: temporary, tracker and chunk files.</summary>
        public void CleanupDownloadFiles()
        {
            DeleteTempFile();
            DeleteTrackerFile();
            DeleteChunkFiles();
        }

        public void Dispose() => _cts.Dispose();

        private string TrackerFile => _downloadFile == null ? null : Path.ChangeExtension(_downloadFile, ".tracker");

        private string ChunkFile(int index) => _tempFile + ".chunk" + index;

        private string TargetPath(string url) => Path.Combine(_location, Path.GetFileName(new Uri(url).AbsolutePath));

        private HttpWebRequest CreateRequest(string url, string method, IWebProxy proxy, string authToken)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            if (proxy != null)
            {
                request.Proxy = proxy;
            }

            if (!string.IsNullOrEmpty(authToken))
            {
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + authToken;
            }

            return request;
        }

        /// <summary>Appends bytes from..to (to -1: all) to the chunk file, after what it holds already; returns the bytes read.</summary>
        private long FetchChunk(string url, IWebProxy proxy, string authToken, string chunkFile, long from, long to, bool ranges,
            double maxKbPerSecond, Stopwatch watch)
        {
            long have = File.Exists(chunkFile) ? new FileInfo(chunkFile).Length : 0;
            if (to >= 0 && from + have > to)
            {
                return 0;
            }

            var request = CreateRequest(url, "GET", proxy, authToken);
            if (ranges)
            {
                request.AddRange(from + have, to);
            }
            else
            {
                have = 0;
            }

            long read = 0;
            using (_cts.Token.Register(request.Abort))
            using (var response = request.GetResponse())
            using (var input = response.GetResponseStream())
            using (var output = new FileStream(chunkFile, have > 0 ? FileMode.Append : FileMode.Create))
            {
                var buffer = new byte[BufferSize];
                int n;
                while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    _cts.Token.ThrowIfCancellationRequested();
                    output.Write(buffer, 0, n);
                    read += n;
                    long all = Interlocked.Add(ref _received, n);
                    if (maxKbPerSecond > 0)
                    {
                        double ahead = all / 1024.0 / maxKbPerSecond - watch.Elapsed.TotalSeconds;
                        if (ahead > 0)
                        {
                            Thread.Sleep(TimeSpan.FromSeconds(ahead));
                        }
                    }
                }
            }

            _cts.Token.ThrowIfCancellationRequested();
            return read;
        }

        private void Notify(NotificationEventHandler handler, DownloadResult state, long size, Stopwatch watch)
        {
            long received = Interlocked.Read(ref _received);
            double rate = received / Math.Max(watch.Elapsed.TotalSeconds, 0.001);
            handler?.Invoke(new NotificationEventData
            {
                State = state,
                Progress = size > 0 ? Math.Min(100.0, received * 100.0 / size) : 0,
                DownloadSize = received,
                TotalSize = size,
                RemainingTime = size > 0 && rate > 0 ? TimeSpan.FromSeconds(Math.Max(0, size - received) / rate) : TimeSpan.Zero
            });
        }

        private static DownloadResult Classify(Exception ex)
        {
            if (ex is WebException web)
            {
                var status = (web.Response as HttpWebResponse)?.StatusCode;
                web.Response?.Close();
                if (status == null)
                {
                    return DownloadResult.NetworkIssue;
                }

                if (status == HttpStatusCode.NotFound || status == HttpStatusCode.Gone)
                {
                    return DownloadResult.SourceMetadataCorrupted;
                }

                if (status == HttpStatusCode.Forbidden || status == HttpStatusCode.Unauthorized)
                {
                    return DownloadResult.SignedDataNotYetAvailable;
                }

                return (int)status >= 500 ? DownloadResult.BackendUnavailable : DownloadResult.Failure;
            }

            if (ex is IOException io)
            {
                const int diskFull = unchecked((int)0x80070070);
                return io.HResult == diskFull ? DownloadResult.FreeSpaceInsufficient : DownloadResult.FileIONotFound;
            }

            return ex is UnauthorizedAccessException ? DownloadResult.FileIONotFound : DownloadResult.Failure;
        }

        private static string Hash(string file)
        {
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(file))
            {
                return string.Concat(sha.ComputeHash(stream).Select(b => b.ToString("x2")));
            }
        }

        private static void DeleteQuietly(string file)
        {
            try
            {
                if (file != null)
                {
                    File.Delete(file);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
