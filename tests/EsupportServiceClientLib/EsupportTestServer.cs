using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using EsupportServiceClientLib;

namespace Tests.EsupportServiceClientLib
{
    /// <summary>
    /// The support API on 127.0.0.1, which every environment points at through SAR_ESUPPORT_BASE_URI. The token
    /// endpoint issues token1, token2, ... to any Basic credentials unless DenyTokens; a Bearer token in Expired is
    /// refused with 401 and the header of an expired token; any other path answers with Replies[path], else 404.
    /// </summary>
    internal sealed class EsupportTestServer
    {
        public sealed class Received
        {
            public string Method, Path, Query, Authorization, ContentType, Body;
        }

        public static readonly EsupportTestServer Instance = new EsupportTestServer();

        public readonly List<Received> Requests = new List<Received>();
        public readonly Dictionary<string, Tuple<int, string>> Replies = new Dictionary<string, Tuple<int, string>>();
        public readonly HashSet<string> Expired = new HashSet<string>();
        public bool DenyTokens;
        private int _tokens;
        private readonly HttpListener _listener = new HttpListener();

        private EsupportTestServer()
        {
            int port = TestNet.FreePort();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Environment.SetEnvironmentVariable(EsupportServiceEnvironment.BASE_URI_SETTING, $"http://127.0.0.1:{port}/");
            _listener.BeginGetContext(this.Answer, null);
        }

        public void Reset()
        {
            lock (this)
            {
                Requests.Clear();
                Replies.Clear();
                DenyTokens = false;
            }
        }

        public string IssuedToken()
        {
            lock (this)
                return "token" + _tokens;
        }

        public void ExpireIssuedTokens()
        {
            lock (this)
                for (int i = 1; i <= _tokens; i++)
                    Expired.Add("token" + i);
        }

        private void Answer(IAsyncResult ar)
        {
            HttpListenerContext context = _listener.EndGetContext(ar);
            _listener.BeginGetContext(this.Answer, null);
            HttpListenerRequest request = context.Request;
            var received = new Received
            {
                Method = request.HttpMethod, Path = request.Url.AbsolutePath, Query = request.Url.Query,
                Authorization = request.Headers["Authorization"], ContentType = request.ContentType,
                Body = new StreamReader(request.InputStream).ReadToEnd()
            };
            int status = 404;
            string body = "no such resource";
            lock (this)
            {
                Requests.Add(received);
                string bearer = received.Authorization?.StartsWith("Bearer ") == true ? received.Authorization.Substring(7) : null;
                if (received.Path.EndsWith("/auth/oauth/v2/token"))
                {
                    status = DenyTokens ? 401 : 200;
                    body = DenyTokens ? "{\"error\":\"invalid_client\"}"
                        : $"{{\"access_token\":\"token{++_tokens}\",\"token_type\":\"Bearer\",\"expires_in\":3600,\"scope\":\"read\"}}";
                }
                else if (bearer != null && Expired.Contains(bearer))
                {
                    status = 401;
                    body = "{}";
                    context.Response.AddHeader("WWW-Authenticate", "Bearer error=\"Invalid request\"");
                }
                else if (Replies.TryGetValue(received.Path, out Tuple<int, string> reply))
                {
                    status = reply.Item1;
                    body = reply.Item2;
                }
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = body.StartsWith("{") ? "application/json" : "text/plain";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
