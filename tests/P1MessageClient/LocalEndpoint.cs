using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace Tests.P1MessageClient
{
    /// <summary>An HTTP endpoint on 127.0.0.1 that keeps each request and answers with StatusCode, after answerDelay ms.</summary>
    internal sealed class LocalEndpoint : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly BlockingCollection<(NameValueCollection Headers, string Body)> _requests = new BlockingCollection<(NameValueCollection, string)>();

        public LocalEndpoint(int statusCode = 200, int answerDelay = 0)
        {
            Url = $"http://127.0.0.1:{TestNet.FreePort()}/messages/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext context = await _listener.GetContextAsync();
                    using (var reader = new StreamReader(context.Request.InputStream))
                        _requests.Add((context.Request.Headers, reader.ReadToEnd()));
                    await Task.Delay(answerDelay);
                    context.Response.StatusCode = statusCode;
                    context.Response.Close();
                }
            });
        }

        public string Url { get; }

        public (NameValueCollection Headers, string Body) Next()
        {
            Assert.True(_requests.TryTake(out var request, 30000), "no request reached " + Url);
            return request;
        }

        public bool Idle(int milliseconds) => !_requests.TryTake(out _, milliseconds);

        public void Dispose() => _listener.Close();
    }
}
