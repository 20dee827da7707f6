// Stand-in for UnityEngine.Networking.UnityWebRequest: hands the request on to HttpClient and really sends it.
// SendWebRequest returns at once; the answer is applied and the operation completes on the thread of the
// SynchronizationContext current at SendWebRequest (the engine loop's), or through EngineHost.Post when there is none,
// so that both `yield return` in a coroutine and `await` see isDone, result, responseCode and the body together.
// timeout is in seconds (0 = none); a timeout gives ConnectionError "Request timeout", Abort "Request aborted".
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        readonly List<KeyValuePair<string, string>> requestHeaders = new List<KeyValuePair<string, string>>();
        Dictionary<string, string> responseHeaders;
        CancellationTokenSource cts;
        volatile bool aborted;

        public UnityWebRequest() { }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        /// <summary>
        /// Unity throws InvalidOperationException when url or method is set on a request already
        /// sent. These setters have no such guard. A change after SendWebRequest has no effect,
        /// because BuildMessage has already read both.
        /// </summary>
        public string url { get; set; }
        public string method { get; set; } = "GET";
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }

        public static UnityWebRequest Get(string uri) =>
            new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        // Builds the multipart/form-data body with a fresh boundary, as the engine does.
        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
        {
            string boundary = Guid.NewGuid().ToString("N");
            var body = new MemoryStream();
            void Write(string s) { var b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); }
            foreach (var section in multipartFormSections)
            {
                Write($"--{boundary}\r\nContent-Disposition: form-data; name=\"{section.sectionName}\"");
                if (!string.IsNullOrEmpty(section.fileName)) Write($"; filename=\"{section.fileName}\"");
                Write("\r\n");
                if (!string.IsNullOrEmpty(section.contentType)) Write($"Content-Type: {section.contentType}\r\n");
                Write("\r\n");
                var data = section.sectionData ?? Array.Empty<byte>();
                body.Write(data, 0, data.Length);
                Write("\r\n");
            }
            Write($"--{boundary}--\r\n");
            return new UnityWebRequest(uri, "POST")
            {
                uploadHandler = new UploadHandlerRaw(body.ToArray()) { contentType = "multipart/form-data; boundary=" + boundary },
                downloadHandler = new DownloadHandlerBuffer(),
            };
        }

        public static string EscapeURL(string s) => HttpUtility.UrlEncode(s, Encoding.UTF8);

        /// <summary>
        /// There is no name check here, so a null or empty name is stored as given. Unity throws
        /// ArgumentException for a null or empty header name.
        /// </summary>
        public void SetRequestHeader(string name, string value)
        {
            requestHeaders.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            requestHeaders.Add(new KeyValuePair<string, string>(name, value));
        }

        public string GetResponseHeader(string name) =>
            responseHeaders != null && responseHeaders.TryGetValue(name, out var v) ? v : null;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (cts != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
            var operation = new UnityWebRequestAsyncOperation();
            cts = new CancellationTokenSource();
            var context = SynchronizationContext.Current;
            HttpRequestMessage message;
            try { message = BuildMessage(); }
            catch (Exception ex)
            {
                Finish(operation, context, Result.ConnectionError, 0, ex.Message, null, null);
                return operation;
            }
            if (timeout > 0) cts.CancelAfter(TimeSpan.FromSeconds(timeout));
            _ = SendAsync(message, operation, context, cts.Token);
            return operation;
        }

        /// <summary>The host's setting: a host name pointed at another base address (a service's stand-in on this
        /// machine), so that the code's addresses stay as written.</summary>
        public static readonly Dictionary<string, string> HostRedirects = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Unity has no such table. For a listed host, the scheme, host and port give way to the
        /// mapped base, while the path and query are kept and any fragment is dropped. A trailing
        /// slash on the base is trimmed first, so PathAndQuery, which starts with "/", joins it
        /// with a single slash.
        /// </summary>
        static string Redirected(string url) => Uri.TryCreate(url, UriKind.Absolute, out Uri u) && HostRedirects.TryGetValue(u.Host, out string to)
            ? to.TrimEnd('/') + u.PathAndQuery : url;

        HttpRequestMessage BuildMessage()
        {
            var message = new HttpRequestMessage(new HttpMethod(method ?? "GET"), Redirected(url));
            string contentType = uploadHandler?.contentType ?? "application/octet-stream";
            if (uploadHandler?.data != null) message.Content = new ByteArrayContent(uploadHandler.data);
            // Content headers (Content-Type among them) go with the body; a request without a body drops them.
            foreach (var h in requestHeaders)
            {
                if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
                else if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value))
                    message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            message.Content?.Headers.TryAddWithoutValidation("Content-Type", contentType);
            return message;
        }

        async Task SendAsync(HttpRequestMessage message, UnityWebRequestAsyncOperation operation, SynchronizationContext context, CancellationToken ct)
        {
            try
            {
                using (message)
                using (var response = await client.SendAsync(message, ct).ConfigureAwait(false))
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var h in response.Headers) headers[h.Key] = string.Join(", ", h.Value);
                    foreach (var h in response.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
                    int code = (int)response.StatusCode;
                    bool ok = code < 400;
                    Finish(operation, context, ok ? Result.Success : Result.ProtocolError, code,
                        ok ? null : $"HTTP/1.1 {code} {response.ReasonPhrase}", body, headers);
                }
            }
            catch (OperationCanceledException)
            {
                Finish(operation, context, Result.ConnectionError, 0, aborted ? "Request aborted" : "Request timeout", null, null);
            }
            catch (HttpRequestException ex)
            {
                Finish(operation, context, Result.ConnectionError, 0, ex.HttpRequestError == HttpRequestError.NameResolutionError
                    ? "Cannot resolve destination host" : "Cannot connect to destination host", null, null);
            }
            catch (Exception ex)
            {
                Finish(operation, context, Result.ConnectionError, 0, ex.Message, null, null);
            }
        }

        void Finish(UnityWebRequestAsyncOperation operation, SynchronizationContext context, Result res, long code,
            string err, byte[] body, Dictionary<string, string> headers)
        {
            void Apply()
            {
                result = res;
                responseCode = code;
                error = err;
                responseHeaders = headers;
                if (body != null) downloadHandler?.Receive(body);
                isDone = true;
                operation.Complete();
            }
            if (context != null) context.Post(_ => Apply(), null);
            else EngineHost.Post(Apply);
        }

        public void Abort()
        {
            if (cts == null || isDone) return;
            aborted = true;
            try { cts.Cancel(); } catch (ObjectDisposedException) { }
        }

        // Aborts a request still in flight; a second Dispose does nothing.
        public void Dispose() => Abort();
    }
}

namespace UnityEngine.Networking
{
    // Completed by its request on the loop thread (AsyncOperation.Complete), after the answer is applied.
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation() { }
    }
}
