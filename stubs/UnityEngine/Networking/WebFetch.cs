// Part of the stand-in for Unity's web requests (UnityEngine.Networking, WWW): does the transfer on a task with
// one shared HttpClient (http/https) or reads the file (file:// URLs and plain absolute paths); the callers
// poll the task from the frame loop, so everything the game sees happens on the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    internal sealed class WebResponse
    {
        public long Code;
        public string Reason;
        public byte[] Body = new byte[0];
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string NetworkError;
    }

    // A few connections per server at a time, as a phone's HTTP stack keeps; the server stand-in
    // (python3 -m http.server) has a listen queue of only five. It answers HTTP/1.0 and closes each
    // connection after one response, so a connection is never reused (a reused one can be found
    // closed under the next request: "the response ended prematurely").
    internal static class WebFetch
    {
        private static readonly HttpClient _client = new HttpClient(new SocketsHttpHandler { UseProxy = false, MaxConnectionsPerServer = 4, PooledConnectionLifetime = TimeSpan.Zero })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        // Local file path for file:// URLs and plain absolute paths, else null.
        internal static string LocalPath(string url)
        {
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                var path = Uri.UnescapeDataString(url.Substring(7));
                if (path.StartsWith("localhost/", StringComparison.OrdinalIgnoreCase))
                {
                    path = path.Substring(9);
                }
                if (Path.DirectorySeparatorChar == '/')
                {
                    path = "/" + path.TrimStart('/');
                }
                else if (path.StartsWith("/") && path.Length > 2 && path[2] == ':')
                {
                    path = path.Substring(1);
                }
                return path;
            }
            return !url.Contains("://") && Path.IsPathRooted(url) ? url : null;
        }

        public static Task<WebResponse> Start(string url, string method, Dictionary<string, string> headers, int timeoutSeconds, CancellationToken cancel)
        {
            var local = LocalPath(url ?? "");
            if (local != null)
            {
                return Task.Run(() => ReadFile(local));
            }
            if (url != null && !url.Contains("://"))
            {
                url = "http://" + url;
            }
            return Task.Run(() => Send(url, method, headers, timeoutSeconds, cancel));
        }

        private static WebResponse ReadFile(string path)
        {
            try
            {
                return new WebResponse { Code = 0, Body = File.ReadAllBytes(path) };
            }
            catch (Exception)
            {
                return new WebResponse { NetworkError = "Cannot connect to destination host" };
            }
        }

        private static async Task<WebResponse> Send(string url, string method, Dictionary<string, string> headers, int timeoutSeconds, CancellationToken cancel)
        {
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancel))
            {
                if (timeoutSeconds > 0)
                {
                    timeout.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
                }
                try
                {
                    using (var request = new HttpRequestMessage(new HttpMethod(method), url))
                    {
                        foreach (var h in headers)
                        {
                            request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                        using (var response = await _client.SendAsync(request, timeout.Token).ConfigureAwait(false))
                        {
                            var result = new WebResponse
                            {
                                Code = (long)response.StatusCode,
                                Reason = response.ReasonPhrase,
                                Body = await response.Content.ReadAsByteArrayAsync(timeout.Token).ConfigureAwait(false)
                            };
                            foreach (var h in response.Headers.Concat(response.Content.Headers))
                            {
                                result.Headers[h.Key] = string.Join(", ", h.Value);
                            }
                            return result;
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    return new WebResponse { NetworkError = cancel.IsCancellationRequested ? "Request aborted" : "Request timeout" };
                }
                catch (HttpRequestException e)
                {
                    return new WebResponse { NetworkError = "Cannot connect to destination host" + (e.Message != null ? " (" + e.Message + ")" : "") };
                }
                catch (Exception e)
                {
                    return new WebResponse { NetworkError = e.Message };
                }
            }
        }
    }
}
