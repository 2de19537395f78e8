// Stand-in for UnityEngine.Networking: UnityWebRequest doing real HTTP through HttpClient. The
// request runs within SendWebRequest, so a coroutine that yields it goes on with the answer.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class AsyncOperation { }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UploadHandler
    {
        public byte[] data { get; protected set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        /// <summary>
        /// Every request here gives up after 10 seconds and ends as a ConnectionError, whereas
        /// Unity's timeout defaults to zero, meaning no limit.
        /// </summary>
        private static readonly HttpClient s_client = new() { Timeout = TimeSpan.FromSeconds(10) };
        private readonly Dictionary<string, string> m_headers = new();
        private readonly string m_url, m_method;

        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public UnityWebRequest(string url, string method)
        {
            m_url = url;
            m_method = method;
        }

        public static UnityWebRequest Get(string uri) => new(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        /// <summary>With a content type given, the string is sent as the raw body.</summary>
        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            var request = new UnityWebRequest(uri, "POST")
            {
                uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData)),
                downloadHandler = new DownloadHandlerBuffer()
            };
            request.SetRequestHeader("Content-Type", contentType);
            return request;
        }

        public void SetRequestHeader(string name, string value) => m_headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var message = new HttpRequestMessage(new HttpMethod(m_method), m_url);
            if (uploadHandler != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data);
                if (m_headers.TryGetValue("Content-Type", out string type)) message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(type);
            }
            try
            {
                using HttpResponseMessage response = s_client.Send(message);
                responseCode = (long)response.StatusCode;
                byte[] body = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                if (downloadHandler != null) downloadHandler.data = body;
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                if (!response.IsSuccessStatusCode) error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
            }
            catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
            // The returned operation carries no progress or completion state, unlike Unity's,
            // whose isDone becomes true when the request ends.
            return new UnityWebRequestAsyncOperation();
        }

        /// <summary>
        /// Does nothing in this stub; Unity's Dispose frees the request and its handlers.
        /// </summary>
        public void Dispose() { }
    }
}
