using System;
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using WinIso2Usb.Utils.ExcaliburUtils;

namespace Tests.WinIso2Usb
{
    /// <summary>Serves Files[path] on 127.0.0.1 (GET, HEAD and byte ranges, as a download server does); other paths answer 404.</summary>
    internal sealed class FileServer : IDisposable
    {
        public readonly ConcurrentDictionary<string, byte[]> Files = new ConcurrentDictionary<string, byte[]>();
        private readonly HttpListener _listener = new HttpListener();

        public FileServer()
        {
            BaseUri = $"http://127.0.0.1:{TestNet.FreePort()}/";
            _listener.Prefixes.Add(BaseUri);
            _listener.Start();
            _listener.BeginGetContext(Answer, null);
        }

        public string BaseUri { get; }

        /// <summary>A server that the tool downloads its released files from: the remote host setting names it, staging is off.</summary>
        public static FileServer RemoteHost()
        {
            var server = new FileServer();
            Environment.SetEnvironmentVariable(ExcalDownloadSettings.REMOTE_HOST_SETTING, server.BaseUri);
            ExcalDownloadSettings.IsStagingEnabled = false;
            return server;
        }

        public void Add(string path, string text) => Files[path] = Encoding.UTF8.GetBytes(text);

        /// <summary>A sys_settings_sos.xml holding the setting for any platform.</summary>
        public static string Settings(string name, string value) =>
            TestDirs.SettingsFile($"<platform name=\"any\"><setting name=\"{name}\">{value}</setting></platform>");

        public void Dispose() => _listener.Close();

        private void Answer(IAsyncResult ar)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(ar);
                _listener.BeginGetContext(Answer, null);
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (HttpListenerException)
            {
                return;
            }

            HttpListenerResponse response = context.Response;
            if (!Files.TryGetValue(context.Request.Url.AbsolutePath, out byte[] body))
            {
                response.StatusCode = 404;
                response.Close();
                return;
            }

            response.AddHeader("Accept-Ranges", "bytes");
            long from = 0, to = body.Length - 1;
            string range = context.Request.Headers["Range"];
            if (range != null && range.StartsWith("bytes="))
            {
                string[] bounds = range.Substring(6).Split('-');
                from = long.Parse(bounds[0]);
                to = bounds[1].Length > 0 ? Math.Min(long.Parse(bounds[1]), to) : to;
                response.StatusCode = 206;
                response.AddHeader("Content-Range", $"bytes {from}-{to}/{body.Length}");
            }

            response.ContentLength64 = to - from + 1;
            if (context.Request.HttpMethod != "HEAD")
            {
                response.OutputStream.Write(body, (int)from, (int)(to - from + 1));
            }

            response.Close();
        }
    }
}
