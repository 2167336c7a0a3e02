using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Torritix.Pla.P1.MessageClient.Exceptions;

namespace Torritix.Pla.P1.MessageClient
{
    /// <summary>
    /// Queues the log events of one application (one API key) as files in the Platinum folder and, once
    /// scheduled, posts them in batches to the web service on the interval that the settings give.
    /// </summary>
    public class QueueMessageClient
    {
        private static readonly Dictionary<string, QueueMessageClient> s_instances = new Dictionary<string, QueueMessageClient>();

        private readonly MessageClientConfiguration _configuration;
        private readonly Func<string, string> _encryptor;
        private readonly string _messageFolder;
        private readonly object _storeLock = new object();
        private readonly object _sendLock = new object();
        private Timer _scheduler;
        private DateTime _lastFailedUtc = DateTime.MinValue;

        private QueueMessageClient(MessageClientConfiguration configuration, Func<string, string> encryptor, string messageFolder)
        {
            _configuration = configuration;
            _encryptor = encryptor;
            _messageFolder = messageFolder;
        }

        /// <summary>
        /// Raised when a batch can't be posted. The batch stays queued and is tried again once the send
        /// threshold has passed, unless the service refused its schema (<see cref="MessageSchemaException"/>).
        /// </summary>
        public event EventHandler<ExceptionReachedEventArgs> ExceptionReached;

        /// <summary>The proxy to post through; none means the system's default.</summary>
        public ProxySettings UserProxy { get; set; }

        /// <summary>
        /// The client of the application that the configuration's API key names; the encryptor is applied to
        /// each event value. Throws ArgumentException for an incomplete configuration and
        /// FolderPathException when the message folder can't be written.
        /// </summary>
        public static QueueMessageClient GetInstance(MessageClientConfiguration configuration, Func<string, string> encryptor)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            if (encryptor == null)
            {
                throw new ArgumentNullException(nameof(encryptor));
            }

            if (string.IsNullOrWhiteSpace(configuration.ApiKey) || string.IsNullOrWhiteSpace(configuration.SecretKey))
            {
                throw new ArgumentException("ApiKey and SecretKey are required", nameof(configuration));
            }

            if (!Uri.TryCreate(configuration.WebSvcEndPoint, UriKind.Absolute, out Uri endpoint)
                || (endpoint.Scheme != Uri.UriSchemeHttp && endpoint.Scheme != Uri.UriSchemeHttps))
            {
                throw new ArgumentException("WebSvcEndPoint is not an http(s) address: " + configuration.WebSvcEndPoint, nameof(configuration));
            }

            lock (s_instances)
            {
                if (!s_instances.TryGetValue(configuration.ApiKey, out QueueMessageClient client))
                {
                    string folder = string.IsNullOrEmpty(configuration.PlatinumFolderPath) ? SettingHelper.GetFolderPath() : configuration.PlatinumFolderPath;
                    folder = Path.Combine(folder, SettingHelper.GetSubFolderName(configuration.ApiKey));
                    if (!SettingHelper.CheckPath(folder))
                    {
                        throw new FolderPathException("Platinum Folder Path (" + folder + ") not accessible");
                    }

                    client = new QueueMessageClient(configuration, encryptor, folder);
                    s_instances[configuration.ApiKey] = client;
                }

                return client;
            }
        }

        /// <summary>
        /// Queues a complex event (createdUtc as "yyyy-MM-dd HH:mm:ss.fff"). False when the queue holds
        /// MaxStoredMessages already or the message can't be written.
        /// </summary>
        public bool PostLogEvent(string eventName, string createdUtc, List<KeyValuePair<string, string>> eventValue)
        {
            var values = eventValue.Select(item => new KeyValuePair<string, string>(item.Key, _encryptor(item.Value))).ToList();
            var logEvent = new SoftwareComplexEvent(eventName, values);
            if (DateTime.TryParse(createdUtc, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime created))
            {
                logEvent.EventCreatedUtc = created;
            }

            try
            {
                lock (_storeLock)
                {
                    int maxStoredMessages = SettingHelper.GetMaxStoredMessages();
                    if (QueuedMessages().Length >= maxStoredMessages)
                    {
                        Trace.TraceWarning("PostLogEvent {0}: {1} messages are queued already", eventName, maxStoredMessages);
                        return false;
                    }

                    string name = DateTime.UtcNow.Ticks.ToString("D19") + "_" + logEvent.EventUniqueId + SettingHelper.GetApplicationFileExtention();
                    File.WriteAllText(Path.Combine(_messageFolder, name), logEvent.GetEventJson());
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Trace.TraceError("PostLogEvent {0}: {1}", eventName, ex);
                return false;
            }

            return true;
        }

        /// <summary>Starts sending after the delayed start, then every batch send interval.</summary>
        public void ScheduleStart()
        {
            lock (_storeLock)
            {
                if (_scheduler == null)
                {
                    _scheduler = new Timer(
                        _ => SendQueuedMessages(),
                        null,
                        TimeSpan.FromSeconds(SettingHelper.GetDelayedStartTimeInSeconds()),
                        TimeSpan.FromSeconds(SettingHelper.GetMessageSchedulerIntervalInSeconds()));
                }
            }
        }

        /// <summary>
        /// Waits for a send in flight, sends what is still queued (when started), then stops sending. What can't be
        /// sent stays queued.
        /// </summary>
        public void ScheduleStop()
        {
            lock (_sendLock)
            {
                SendQueuedMessages();
                Interlocked.Exchange(ref _scheduler, null)?.Dispose();
            }
        }

        private string[] QueuedMessages()
        {
            return Directory.GetFiles(_messageFolder, "*" + SettingHelper.GetApplicationFileExtention());
        }

        private void SendQueuedMessages()
        {
            if (!Monitor.TryEnter(_sendLock))
            {
                return;
            }

            try
            {
                if ((DateTime.UtcNow - _lastFailedUtc).TotalSeconds < SettingHelper.GetSendThresholdInSeconds())
                {
                    return;
                }

                int batchSize = SettingHelper.GetBatchSize();
                string[] batch;
                while (_scheduler != null && (batch = QueuedMessages().OrderBy(file => file, StringComparer.Ordinal).Take(batchSize).ToArray()).Length > 0)
                {
                    if (!PostBatch(batch))
                    {
                        _lastFailedUtc = DateTime.UtcNow;
                        return;
                    }

                    lock (_storeLock)
                    {
                        Array.ForEach(batch, File.Delete);
                    }
                }
            }
            catch (Exception ex)
            {
                _lastFailedUtc = DateTime.UtcNow;
                OnExceptionReached(ex);
            }
            finally
            {
                Monitor.Exit(_sendLock);
            }
        }

        /// <summary>Posts the messages as one JSON array; true when the batch leaves the queue.</summary>
        private bool PostBatch(string[] messageFiles)
        {
            byte[] body = Encoding.UTF8.GetBytes("[" + string.Join(",", messageFiles.Select(File.ReadAllText)) + "]");
            var request = (HttpWebRequest)WebRequest.Create(_configuration.WebSvcEndPoint);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Headers["ApiKey"] = _configuration.ApiKey;
            request.Headers["SchemaVersion"] = SettingHelper.GetSchemaVersion();
            request.Headers["ApplicationVersion"] = _configuration.ApplicationVersion ?? string.Empty;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_configuration.SecretKey)))
            {
                request.Headers["Signature"] = Convert.ToBase64String(hmac.ComputeHash(body));
            }

            if (UserProxy?.Proxy != null)
            {
                request.Proxy = UserProxy.Proxy;
            }

            if (_configuration.Timeout > 0)
            {
                request.Timeout = _configuration.Timeout * 1000;
            }

            try
            {
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }

                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException ex)
            {
                HttpStatusCode? status = (ex.Response as HttpWebResponse)?.StatusCode;
                ex.Response?.Close();
                if (status == HttpStatusCode.BadRequest)
                {
                    OnExceptionReached(new MessageSchemaException("The service refused the messages of " + messageFiles.Length + " events", ex));
                    return true;
                }

                bool proxyFailed = status == HttpStatusCode.ProxyAuthenticationRequired || ex.Status == WebExceptionStatus.ProxyNameResolutionFailure;
                OnExceptionReached(proxyFailed ? new ProxySettingException("The proxy refused the connection", ex) : (Exception)ex);
                return false;
            }
        }

        private void OnExceptionReached(Exception ex)
        {
            Trace.TraceError("QueueMessageClient: {0}", ex);
            ExceptionReached?.Invoke(this, new ExceptionReachedEventArgs(ex));
        }
    }
}
