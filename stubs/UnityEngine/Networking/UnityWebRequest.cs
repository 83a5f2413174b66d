// Stand-in for Unity's UnityWebRequest, UnityWebRequestAsyncOperation and DownloadHandler(Buffer)
// (UnityEngine.Networking): real requests (see WebFetch.cs); the operation is done once the task has finished
// and isDone has been read on the main thread (the coroutine runner polls it each frame).
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; private set; }
        public bool isDone { get; private set; }

        public string text
        {
            get
            {
                if (data == null)
                {
                    return null;
                }
                var s = Encoding.UTF8.GetString(data);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        internal void Receive(byte[] bytes)
        {
            data = bytes;
            isDone = true;
        }

        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; }

        protected override bool CheckDone() => webRequest.isDone;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        public const string kHttpVerbGET = "GET";

        private readonly Dictionary<string, string> _requestHeaders = new Dictionary<string, string>();
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private Task<WebResponse> _task;
        private WebResponse _response;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };
        }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }

        // Seconds; 0 means no limit.
        public int timeout { get; set; }

        public bool isDone
        {
            get
            {
                if (_response == null && _task != null && _task.IsCompleted)
                {
                    _response = _task.Result;
                    downloadHandler?.Receive(_response.NetworkError == null ? _response.Body : null);
                }
                return _response != null;
            }
        }

        /// <summary>
        /// Unlike Unity, this stub never gives DataProcessingError, which Unity reports when the
        /// download handler fails to process the received data.
        /// </summary>
        public Result result => !isDone ? Result.InProgress
            : _response.NetworkError != null ? Result.ConnectionError
            : _response.Code >= 400 ? Result.ProtocolError
            : Result.Success;

        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;

        public string error => result == Result.ConnectionError ? _response.NetworkError
            : result == Result.ProtocolError ? $"HTTP/1.1 {_response.Code} {_response.Reason}"
            : null;

        public string GetResponseHeader(string name) =>
            isDone && _response.Headers.TryGetValue(name, out var value) ? value : null;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_task != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its method cannot be called again");
            }
            _task = WebFetch.Start(url, method, _requestHeaders, timeout, _cancel.Token);
            return new UnityWebRequestAsyncOperation(this);
        }

        /// <summary>
        /// Unlike Unity, whose Dispose by default also disposes the download handler and releases
        /// the request, this only cancels a request that has no response yet; a finished one is
        /// left as it is.
        /// </summary>
        public void Dispose()
        {
            if (_response == null)
            {
                _cancel.Cancel();
            }
        }
    }
}
