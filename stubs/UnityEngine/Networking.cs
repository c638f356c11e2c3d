// Stand-in for the Unity engine (not rebuilt): web requests, done as real HTTP. The request is
// made when it is sent, so the coroutine that yields it goes on in the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }

        internal override bool keepWaiting { get { return !isDone; } }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public abstract class DownloadHandler
    {
        protected readonly MemoryStream received = new MemoryStream();

        public virtual byte[] data { get { return received.ToArray(); } }

        public virtual string text { get { return Encoding.UTF8.GetString(data); } }

        protected virtual bool ReceiveData(byte[] data, int dataLength)
        {
            received.Write(data, 0, dataLength);
            return true;
        }

        protected virtual void CompleteContent() { }

        internal void Receive(Stream body)
        {
            byte[] buffer = new byte[16384];
            int n;
            while ((n = body.Read(buffer, 0, buffer.Length)) > 0 && ReceiveData(buffer, n)) { }
            CompleteContent();
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class DownloadHandlerScript : DownloadHandler
    {
        public DownloadHandlerScript() { }

        /// <summary>
        /// The preallocated buffer is ignored. Unity hands that buffer to ReceiveData, but here
        /// ReceiveData always gets the 16384-byte buffer that Receive allocates.
        /// </summary>
        public DownloadHandlerScript(byte[] preallocatedBuffer) { }
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Every request times out after 10 seconds, and the timeout is then reported as a network
        /// error. Unity's timeout is 0 by default, which means no limit.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        byte[] upload;

        public string url;
        public string method = "GET";
        public DownloadHandler downloadHandler;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public bool isDone { get; private set; }

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public static UnityWebRequest Get(string url)
        {
            return new UnityWebRequest(url) { downloadHandler = new DownloadHandlerBuffer() };
        }

        public static UnityWebRequest Put(string url, byte[] bodyData)
        {
            return new UnityWebRequest(url) { method = "PUT", upload = bodyData, downloadHandler = new DownloadHandlerBuffer() };
        }

        public void SetRequestHeader(string name, string value)
        {
            headers[name] = value;
        }

        /// <summary>A bad or unreachable address is a network error, not an exception.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), new Uri(url));
                if (upload != null)
                {
                    request.Content = new ByteArrayContent(upload);
                }
                foreach (KeyValuePair<string, string> h in headers)
                {
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value))
                    {
                        request.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }
                using (HttpResponseMessage response = client.Send(request))
                {
                    responseCode = (long)response.StatusCode;
                    isHttpError = responseCode >= 400;
                    if (isHttpError)
                    {
                        error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                    }
                    downloadHandler?.Receive(response.Content.ReadAsStream());
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is UriFormatException || e is ArgumentException
                || e is InvalidOperationException || e is System.Threading.Tasks.TaskCanceledException || e is IOException)
            {
                isNetworkError = true;
                error = e.Message;
            }
            isDone = true;
            return new UnityWebRequestAsyncOperation { isDone = true, webRequest = this };
        }

        public void Dispose() { }
    }
}
