// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest (with the old members this code calls:
// Send, isNetworkError, isHttpError, isError): working. The request runs on a task through
// System.Net.Http.HttpClient (which follows HTTP_PROXY); file:// URLs are read from disk. The body is
// handed to the download handler as it arrives; when the request ends, isDone is true and the
// AsyncOperation it returned finishes on the main thread, so a coroutine can yield on it or poll isDone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityStandIn;

namespace UnityEngine.Networking
{
    /// <summary>
    /// SendWebRequest starts Run on a pool thread. Run fills the response code, headers, lengths
    /// and error fields that the public getters read, and it feeds the body to the download
    /// handler. Any failure goes through Fail, and a continuation then marks the request done and
    /// posts the operation's finish to the main thread.
    /// </summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        internal const string kHttpVerbGET = "GET";
        internal const string kHttpVerbHEAD = "HEAD";

        // The proxy is asked for each request, so HTTP_PROXY, or HttpClient.DefaultProxy set later (tests), is followed.
        private sealed class DefaultProxyNow : System.Net.IWebProxy
        {
            public System.Net.ICredentials Credentials { get; set; }
            public Uri GetProxy(Uri destination) { return HttpClient.DefaultProxy.GetProxy(destination); }
            public bool IsBypassed(Uri host) { return HttpClient.DefaultProxy.IsBypassed(host); }
        }

        private static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true, Proxy = new DefaultProxyNow() })
        {
            Timeout = System.Threading.Timeout.InfiniteTimeSpan
        };

        private readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> m_ResponseHeaders;
        private UnityWebRequestAsyncOperation m_Operation;
        private CancellationTokenSource m_Cancel;
        private volatile bool m_Done;
        private volatile bool m_NetworkError;
        private volatile string m_Error;
        private long m_ResponseCode;
        private long m_DownloadedBytes;
        private long m_ContentLength = -1;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        internal UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        /// <summary>
        /// url, method and the handlers can still be set after SendWebRequest here and are read by
        /// the running task, unlike Unity, which throws once the request has been sent.
        /// </summary>
        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public bool useHttpContinue { get; set; } = true;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }

        public bool isDone { get { return m_Done; } }
        public bool isNetworkError { get { return m_Done && m_NetworkError; } }
        public bool isHttpError { get { return m_Done && !m_NetworkError && m_ResponseCode >= 400; } }

        [Obsolete("UnityWebRequest.isError has been renamed to isNetworkError for clarity.")]
        public bool isError { get { return isNetworkError; } }

        public string error
        {
            get
            {
                if (!m_Done) return null;
                if (m_NetworkError) return m_Error;
                return m_ResponseCode >= 400 ? "HTTP/1.1 " + m_ResponseCode + " " + m_Error : null;
            }
        }

        public long responseCode { get { return Interlocked.Read(ref m_ResponseCode); } }

        public ulong downloadedBytes { get { return (ulong)Interlocked.Read(ref m_DownloadedBytes); } }

        public float downloadProgress
        {
            get
            {
                if (m_Done) return 1f;
                if (m_Operation == null) return -1f;
                long total = Interlocked.Read(ref m_ContentLength);
                return total > 0 ? Mathf.Clamp01((float)Interlocked.Read(ref m_DownloadedBytes) / total) : 0f;
            }
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Head(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbHEAD);
        }

        /// <summary>
        /// Headers are stored without checks and can be set after sending here, unlike Unity, which
        /// throws for an empty name and once the request has been sent.
        /// </summary>
        public void SetRequestHeader(string name, string value)
        {
            m_RequestHeaders[name] = value;
        }

        public string GetResponseHeader(string name)
        {
            Dictionary<string, string> h = m_ResponseHeaders;
            string v;
            return h != null && h.TryGetValue(name, out v) ? v : null;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field values cannot be altered");
            m_Operation = new UnityWebRequestAsyncOperation();
            m_Cancel = new CancellationTokenSource();
            if (timeout > 0) m_Cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            UnityWebRequestAsyncOperation op = m_Operation;
            Task.Run(() => Run(m_Cancel.Token)).ContinueWith(t =>
            {
                m_Done = true;
                Player.Post(() => op.Finish());
            });
            return op;
        }

        [Obsolete("Use SendWebRequest.  It returns a UnityWebRequestAsyncOperation which contains a reference to the WebRequest object.")]
        public AsyncOperation Send() { return SendWebRequest(); }

        public void Abort()
        {
            if (m_Operation == null || m_Done) return;
            m_Error = "Request aborted";
            try { m_Cancel.Cancel(); } catch (ObjectDisposedException) { }
        }

        public void Dispose()
        {
            Abort();
            if (downloadHandler != null) downloadHandler.Dispose();
            if (uploadHandler != null) uploadHandler.Dispose();
        }

        private async Task Run(CancellationToken token)
        {
            try
            {
                Uri uri = new Uri(url);
                if (uri.IsFile) { RunFile(uri.LocalPath); return; }

                using (HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod(method), uri))
                {
                    byte[] body = uploadHandler != null ? uploadHandler.data : null;
                    if (body != null)
                    {
                        msg.Content = new ByteArrayContent(body);
                        string type = uploadHandler.contentType ?? "application/octet-stream";
                        msg.Content.Headers.TryAddWithoutValidation("Content-Type", type);
                    }
                    msg.Headers.ExpectContinue = useHttpContinue && body != null;
                    foreach (KeyValuePair<string, string> h in m_RequestHeaders)
                    {
                        if (msg.Headers.TryAddWithoutValidation(h.Key, h.Value)) continue;
                        if (msg.Content == null) continue;
                        msg.Content.Headers.Remove(h.Key);
                        msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }

                    using (HttpResponseMessage resp = await s_Client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Headers) headers[h.Key] = string.Join(", ", h.Value);
                        foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
                        m_ResponseHeaders = headers;
                        Interlocked.Exchange(ref m_ResponseCode, (long)resp.StatusCode);
                        if ((int)resp.StatusCode >= 400) m_Error = resp.ReasonPhrase;

                        long? length = resp.Content.Headers.ContentLength;
                        DownloadHandler dh = downloadHandler;
                        if (length.HasValue)
                        {
                            Interlocked.Exchange(ref m_ContentLength, length.Value);
                            if (dh != null) dh.OnContentLength(length.Value);
                        }
                        if (method == kHttpVerbHEAD) { if (dh != null) dh.OnComplete(); return; }

                        using (Stream s = await resp.Content.ReadAsStreamAsync(token))
                        {
                            byte[] buf = new byte[64 * 1024];
                            int n;
                            while ((n = await s.ReadAsync(buf, 0, buf.Length, token)) > 0)
                            {
                                Interlocked.Add(ref m_DownloadedBytes, n);
                                if (dh == null) continue;
                                byte[] chunk = new byte[n];
                                Buffer.BlockCopy(buf, 0, chunk, 0, n);
                                // OnData and OnComplete run on the request's pool thread here,
                                // unlike Unity, which calls a download handler's callbacks on the
                                // main thread, so an overridden ReceiveData or CompleteContent
                                // runs off the main thread.
                                if (!dh.OnData(chunk, n))
                                {
                                    Fail("Request aborted");
                                    return;
                                }
                            }
                        }
                        if (dh != null) dh.OnComplete();
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Fail(m_Error ?? "Request timeout");
            }
            catch (Exception e)
            {
                Exception inner = e;
                while (inner.InnerException != null) inner = inner.InnerException;
                Fail(inner.Message);
            }
        }

        private void RunFile(string path)
        {
            if (!File.Exists(path)) { Fail("Cannot connect to destination host"); return; }
            byte[] bytes = File.ReadAllBytes(path);
            Interlocked.Exchange(ref m_ResponseCode, 200L);
            Interlocked.Exchange(ref m_ContentLength, bytes.LongLength);
            Interlocked.Exchange(ref m_DownloadedBytes, bytes.LongLength);
            m_ResponseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "Content-Length", bytes.LongLength.ToString() } };
            DownloadHandler dh = downloadHandler;
            if (dh == null) return;
            dh.OnContentLength(bytes.LongLength);
            if (method != kHttpVerbHEAD && bytes.Length > 0 && !dh.OnData(bytes, bytes.Length)) { Fail("Request aborted"); return; }
            dh.OnComplete();
        }

        private void Fail(string message)
        {
            m_Error = message;
            m_NetworkError = true;
            if (downloadHandler != null) downloadHandler.OnAbort();
        }
    }
}
