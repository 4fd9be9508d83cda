// Stand-in for UnityEngine.Networking.UnityWebRequest (not Unity): real HTTP over one shared HttpClient
// (file:// read from disk); the outcome is applied on the main thread, so isDone turns true in a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        private static readonly HttpClient s_client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private readonly List<KeyValuePair<string, string>> m_headers = new List<KeyValuePair<string, string>>();
        private CancellationTokenSource m_cancel;
        private UnityWebRequestAsyncOperation m_op;
        private long m_downloaded, m_total;
        private volatile bool m_uploaded;
        private bool m_disposed;
        private DownloadHandler m_downloadHandler;
        private Result m_result;
        private string m_error;
        internal byte[] m_body;
        internal string m_contentType;

        public UnityWebRequest(string url) : this(url, "GET") { }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get => Live(m_downloadHandler); set => m_downloadHandler = value; }
        public bool isDone { get; private set; }
        public Result result => Live(m_result);
        public string error => Live(m_error);
        public long responseCode { get; private set; }
        public ulong downloadedBytes => (ulong)Interlocked.Read(ref m_downloaded);
        public float downloadProgress => isDone ? 1f : m_total > 0 ? (float)Interlocked.Read(ref m_downloaded) / m_total : 0f;
        /// <summary>
        /// Upload progress jumps from 0 to 1 once response headers arrive, while Unity reports the
        /// fraction of the body sent.
        /// </summary>
        public float uploadProgress => isDone || m_uploaded ? 1f : 0f;

        public static UnityWebRequest Get(string url) => new UnityWebRequest(url) { downloadHandler = new DownloadHandlerBuffer() };

        public static UnityWebRequest Post(string url, WWWForm form)
        {
            var request = new UnityWebRequest(url, "POST") { downloadHandler = new DownloadHandlerBuffer() };
            request.m_body = form.Data(out request.m_contentType);
            return request;
        }

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

        public void SetRequestHeader(string name, string value) => m_headers.Add(new KeyValuePair<string, string>(name, value));

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            m_op = new UnityWebRequestAsyncOperation(this);
            m_cancel = new CancellationTokenSource();
            SynchronizationContext main = SynchronizationContext.Current;
            string cached = (downloadHandler as DownloadHandlerAssetBundle)?.CachedFile();
            string target = EngineHost.ResolveUrl(url);
            EngineHost.BeginIO();
            Task.Run(async () =>
            {
                long code = 0;
                string reason = null, failure = null;
                byte[] body = null;
                try
                {
                    if (cached != null || new Uri(target).IsFile)
                    {
                        body = await File.ReadAllBytesAsync(cached ?? new Uri(target).LocalPath, m_cancel.Token);
                        code = cached != null ? 0 : 200;
                    }
                    else
                    {
                        (code, reason, body) = await SendHttp(target, m_cancel.Token);
                    }
                }
                catch (Exception e)
                {
                    failure = e.Message;
                }
                finally
                {
                    EngineHost.EndIO();
                }
                if (main != null) main.Post(_ => Finish(code, reason, body, failure), null);
                else Finish(code, reason, body, failure);
            });
            return m_op;
        }

        private async Task<(long, string, byte[])> SendHttp(string target, CancellationToken token)
        {
            using var message = new HttpRequestMessage(new HttpMethod(method), target);
            if (m_body != null || m_contentType != null)
            {
                message.Content = new ByteArrayContent(m_body ?? new byte[0]);
                if (m_contentType != null) message.Content.Headers.TryAddWithoutValidation("Content-Type", m_contentType);
            }
            foreach (var h in m_headers)
            {
                if (message.Headers.TryAddWithoutValidation(h.Key, h.Value)) continue;
                message.Content ??= new ByteArrayContent(new byte[0]);
                message.Content.Headers.Remove(h.Key);
                message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            using HttpResponseMessage response = await s_client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token);
            m_uploaded = true;
            m_total = response.Content.Headers.ContentLength ?? 0;
            var data = new MemoryStream();
            using (Stream stream = await response.Content.ReadAsStreamAsync(token))
            {
                var buffer = new byte[81920];
                for (int n; (n = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0;)
                {
                    data.Write(buffer, 0, n);
                    Interlocked.Add(ref m_downloaded, n);
                }
            }
            return ((long)response.StatusCode, response.ReasonPhrase, data.ToArray());
        }

        private void Finish(long code, string reason, byte[] body, string failure)
        {
            if (isDone) return;
            responseCode = code;
            // A connection failure takes the .NET exception message as its error text here, not
            // Unity's own messages such as "Cannot resolve destination host".
            if (failure != null) End(Result.ConnectionError, failure);
            else
            {
                string handlerError = downloadHandler?.Receive(body, code < 400);
                if (code >= 400) End(Result.ProtocolError, $"HTTP/1.1 {code} {reason}");
                else if (handlerError != null) End(Result.DataProcessingError, handlerError);
                else End(Result.Success, null);
            }
        }

        private void End(Result outcome, string message)
        {
            m_result = outcome;
            m_error = message;
            isDone = true;
            m_op?.Complete();
        }

        public void Abort()
        {
            if (isDone) return;
            m_cancel?.Cancel();
            End(Result.ConnectionError, "Request aborted");
        }

        public void Dispose()
        {
            Abort();
            m_disposed = true;
        }

        // As in Unity, a disposed request's members throw.
        private T Live<T>(T value) => m_disposed ? throw new ObjectDisposedException(nameof(UnityWebRequest)) : value;
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public UnityWebRequest webRequest { get; }
    }
}
