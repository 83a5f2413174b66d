// Stand-in for Unity's WWW (UnityEngine): a CustomYieldInstruction that fetches the URL at construction
// (see Networking/WebFetch.cs) and is done once the transfer task has finished.
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private readonly Task<WebResponse> _task;
        private WebResponse _response;

        public WWW(string url)
        {
            this.url = url;
            _task = WebFetch.Start(url, "GET", new System.Collections.Generic.Dictionary<string, string>(), 0, _cancel.Token);
        }

        public string url { get; }

        public override bool keepWaiting => !isDone;

        public bool isDone
        {
            get
            {
                if (_response == null && _task.IsCompleted)
                {
                    _response = _task.Result;
                }
                return _response != null;
            }
        }

        public float progress => isDone ? 1f : 0f;

        // Null when the transfer worked; the status line text for HTTP errors.
        public string error => !isDone ? null
            : _response.NetworkError ?? (_response.Code >= 400 ? $"{_response.Code} {_response.Reason}" : null);

        public byte[] bytes => isDone && _response.NetworkError == null ? _response.Body : new byte[0];

        public string text
        {
            get
            {
                var s = Encoding.UTF8.GetString(bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        // A clip named after the URL's file (without extension), made from the downloaded bytes.
        public AudioClip GetAudioClip() => GetAudioClip(false, false, AudioType.UNKNOWN);
        public AudioClip GetAudioClip(bool threeD) => GetAudioClip(threeD, false, AudioType.UNKNOWN);
        public AudioClip GetAudioClip(bool threeD, bool stream) => GetAudioClip(threeD, stream, AudioType.UNKNOWN);

        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
        {
            var path = url ?? "";
            var cut = path.IndexOfAny(new[] { '?', '#' });
            if (cut >= 0)
            {
                path = path.Substring(0, cut);
            }
            var name = Path.GetFileNameWithoutExtension(path);
            return AudioClip.FromBytes(name, bytes);
        }

        public void Dispose()
        {
            if (_response == null)
            {
                _cancel.Cancel();
            }
        }
    }
}
