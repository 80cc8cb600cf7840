// Stand-in for the Unity engine: UnityWebRequest handing on to System.Net.Http (http/https) and to files (file://).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data => m_Data;
        /// <summary>
        /// The text is always decoded as UTF-8 here, whereas Unity uses the charset named in the
        /// response's Content-Type header when there is one.
        /// </summary>
        public string text => m_Data == null ? "" : Encoding.UTF8.GetString(m_Data);
        public bool isDone { get; internal set; }
        public void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        internal override bool Poll() => webRequest.Finish();
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            DataProcessingError = 4
        }

        static readonly HttpClient s_Client = new HttpClient();
        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        Task<(long code, byte[] body, string error, bool network)> m_Task;
        UnityWebRequestAsyncOperation m_Operation;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public bool isDone { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public void SetRequestHeader(string name, string value) => m_Headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its method cannot be changed");
            m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
            m_Task = Task.Run(Send);
            Engine.Track(m_Operation);
            return m_Operation;
        }

        async Task<(long, byte[], string, bool)> Send()
        {
            try
            {
                // A file URL whose path isn't rooted (file://StreamingAssets/...) is relative to the current directory, as file paths are.
                if (url.StartsWith("file://") && !url.StartsWith("file:///"))
                {
                    var local = Path.GetFullPath(url.Substring("file://".Length));
                    if (!File.Exists(local)) return (0, null, "Cannot connect to destination host", true);
                    return (200, File.ReadAllBytes(local), null, false);
                }
                var uri = new Uri(url);
                if (uri.IsFile)
                {
                    var path = uri.LocalPath;
                    if (!File.Exists(path)) return (0, null, "Cannot connect to destination host", true);
                    return (200, File.ReadAllBytes(path), null, false);
                }
                using var request = new HttpRequestMessage(new HttpMethod(method), uri);
                foreach (var h in m_Headers) request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                // With timeout 0 no token fires, but HttpClient's own default limit of 100 seconds
                // still ends the request as "Request timeout". In Unity, a timeout of 0 means no
                // limit.
                using var cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
                using var response = await s_Client.SendAsync(request, cts.Token).ConfigureAwait(false);
                var body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                int code = (int)response.StatusCode;
                return (code, body, code >= 400 ? $"HTTP/1.1 {code} {response.ReasonPhrase}" : null, false);
            }
            catch (OperationCanceledException)
            {
                return (0, null, "Request timeout", true);
            }
            catch (Exception e)
            {
                // Every HttpRequestException, a failed name lookup included, gets this message,
                // where Unity reports names it can't resolve as "Cannot resolve destination host".
                return (0, null, e is HttpRequestException ? "Cannot connect to destination host" : e.Message, true);
            }
        }

        internal bool Finish()
        {
            if (isDone) return true;
            if (m_Task == null) return false;
            // The frame waits for the answer (bounded by the timeout) so that frame counts stay deterministic.
            if (!m_Task.IsCompleted && !m_Task.Wait(TimeSpan.FromSeconds(timeout > 0 ? timeout + 1 : 60))) return false;
            var r = m_Task.Result;
            responseCode = r.code;
            error = r.error;
            if (downloadHandler != null && r.body != null) { downloadHandler.m_Data = r.body; downloadHandler.isDone = true; }
            result = r.network ? Result.ConnectionError : r.code >= 400 ? Result.ProtocolError : Result.Success;
            isDone = true;
            return true;
        }

        public void Dispose()
        {
            downloadHandler?.Dispose();
        }
    }
}
