// Stand-in for Unity's UnityWebRequest and its upload and download handlers: real HTTP through
// HttpClient, done inside Send, whose operation is then already done (a coroutine yielding on it goes
// on at the next frame). When STUB_WEB_BASE is set (e.g. http://127.0.0.1:PORT), every request goes
// there: scheme, host and port replaced, path and query kept. This machine has no network beyond
// loopback: a request for any other host, or while the host has switched the app offline, fails as a
// network error without leaving the machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        public byte[] data { get; protected set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient Client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(10) };

        readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public UnityWebRequest(string url) { this.url = url; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerBuffer() };

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public string error { get; private set; }

        public void SetRequestHeader(string name, string value) => _headers[name] = value;

        /// <summary>Sends the request and reads the whole answer before returning.</summary>
        public AsyncOperation Send()
        {
            var target = Target(url);
            if (Application.internetReachability == NetworkReachability.NotReachable || !target.IsLoopback)
            {
                Fail("Cannot resolve destination host");
            }
            else
            {
                try
                {
                    Exchange(target);
                }
                catch (TaskCanceledException)
                {
                    Fail("Request timeout");
                }
                catch (HttpRequestException)
                {
                    Fail("Cannot connect to destination host");
                }
            }
            return new AsyncOperation { isDone = true };
        }

        /// <summary>Nothing to release: the answer was read and the connection let go inside Send.</summary>
        public void Dispose() { }

        void Exchange(Uri target)
        {
            using var message = new HttpRequestMessage(new HttpMethod(method), target);
            if (uploadHandler?.data != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data);
                message.Content.Headers.TryAddWithoutValidation("Content-Type",
                    _headers.TryGetValue("Content-Type", out var type) ? type : "application/octet-stream");
            }
            foreach (var header in _headers)
            {
                if (!header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            using var response = Client.Send(message);
            responseCode = (int)response.StatusCode;
            if (isHttpError) error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
            if (downloadHandler == null) return;
            using var body = new MemoryStream();
            response.Content.ReadAsStream().CopyTo(body);
            downloadHandler.data = body.ToArray();
        }

        void Fail(string message)
        {
            isNetworkError = true;
            error = message;
        }

        static Uri Target(string url)
        {
            var uri = new Uri(url);
            var webBase = Environment.GetEnvironmentVariable("STUB_WEB_BASE");
            if (string.IsNullOrEmpty(webBase)) return uri;
            var to = new Uri(webBase);
            return new UriBuilder(uri) { Scheme = to.Scheme, Host = to.Host, Port = to.Port }.Uri;
        }
    }
}
