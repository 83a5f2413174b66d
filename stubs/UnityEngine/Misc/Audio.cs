// Stand-in for Unity's audio (UnityEngine): AudioClip (name and length; made from WAV bytes when it can read
// them), AudioSource (keeps its state and logs what it plays), AudioListener, AudioType. No sound is made.
using System;
using System.Text;

namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21,
        XMA = 22, VAG = 23, AUDIOQUEUE = 24
    }

    public class AudioClip : Object
    {
        internal AudioClip() { }

        public int samples { get; private set; }
        public int frequency { get; private set; } = 44100;
        public int channels { get; private set; } = 1;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        /// <summary>
        /// The stream flag is ignored and no sample data is kept, only name, length, channels and
        /// frequency, while a Unity clip made this way holds sample data that can be set and read.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }

        // A clip named `name` from file bytes: a RIFF/WAVE header gives its length; other data gives a clip
        // whose length is unknown (0).
        internal static AudioClip FromBytes(string name, byte[] bytes)
        {
            var clip = new AudioClip { name = name };
            if (bytes == null || bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
            {
                clip.samples = 0;
                return clip;
            }
            int blockAlign = 0;
            int pos = 12;
            while (pos + 8 <= bytes.Length)
            {
                var id = Encoding.ASCII.GetString(bytes, pos, 4);
                int size = BitConverter.ToInt32(bytes, pos + 4);
                if (id == "fmt " && pos + 24 <= bytes.Length)
                {
                    clip.channels = BitConverter.ToInt16(bytes, pos + 10);
                    clip.frequency = BitConverter.ToInt32(bytes, pos + 12);
                    blockAlign = BitConverter.ToInt16(bytes, pos + 20);
                }
                else if (id == "data" && blockAlign > 0)
                {
                    clip.samples = Math.Min(size, bytes.Length - pos - 8) / blockAlign;
                    break;
                }
                if (size < 0)
                {
                    break;
                }
                pos += 8 + size + (size & 1);
            }
            return clip;
        }
    }

    public class AudioSource : Behaviour
    {
        private bool _playing;
        private float _startTime;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }

        // Playing from Play until Stop/Pause or, for a clip that does not loop, until its length has passed.
        public bool isPlaying => _playing && clip != null && (loop || Time.time - _startTime < clip.length);

        public float time
        {
            // While paused, this gives 0, whereas Unity goes on reporting the position where
            // playback was paused.
            get => _playing && clip != null && clip.length > 0 ? (loop ? (Time.time - _startTime) % clip.length : Math.Min(Time.time - _startTime, clip.length)) : 0f;
            set => _startTime = Time.time - value;
        }

        private static string ClipName(AudioClip c) => c != null ? c.name : "<none>";

        public void Play()
        {
            Debug.Log("AudioSource.Play " + ClipName(clip));
            _playing = true;
            _startTime = Time.time;
        }

        public void Stop()
        {
            if (_playing)
            {
                Debug.Log("AudioSource.Stop " + ClipName(clip));
            }
            _playing = false;
        }

        private float _pausedAt;

        public void Pause()
        {
            if (_playing)
            {
                Debug.Log("AudioSource.Pause " + ClipName(clip));
                _pausedAt = Time.time - _startTime;
                _playing = false;
            }
        }

        public void UnPause()
        {
            if (!_playing && clip != null)
            {
                Debug.Log("AudioSource.UnPause " + ClipName(clip));
                _playing = true;
                _startTime = Time.time - _pausedAt;
            }
        }

        public void PlayOneShot(AudioClip shot, float volumeScale = 1f)
        {
            Debug.Log("AudioSource.PlayOneShot " + ClipName(shot));
        }
    }

    public class AudioListener : Behaviour
    {
    }
}
