// Stand-in for NatCorder 1.x (NatCorderU.Core, NatCorderU.Core.Recorders): records nothing (there is no
// renderer to read frames from). A session holds the camera and configuration; StopRecording writes an
// empty video file under the persistent path (recordings/<time>.mp4) and reports its path to the
// callback given to StartRecording. Each step is logged.
using System;
using System.IO;
using NatCorderU.Core.Recorders;
using UnityEngine;

namespace NatCorderU.Core
{
    public struct Configuration
    {
        public readonly int width;
        public readonly int height;
        public readonly int framerate;

        public Configuration(int width, int height, int framerate = 30)
        {
            this.width = width;
            this.height = height;
            this.framerate = framerate;
        }
    }

    public static class Replay
    {
        private static CameraRecorder _session;

        public static void StartRecording(Camera camera, Configuration configuration, Action<string> videoCallback)
        {
            if (_session != null)
            {
                Debug.LogError("[NatCorder] StartRecording: already recording");
                return;
            }
            _session = new CameraRecorder(camera, configuration, videoCallback);
            Debug.Log("[NatCorder] StartRecording " + configuration.width + "x" + configuration.height + " @" + configuration.framerate
                      + " (camera " + (camera != null ? camera.name : "none") + "; no frames are captured)");
        }

        public static void PauseRecording()
        {
            if (_session != null)
            {
                _session.Paused = true;
                Debug.Log("[NatCorder] PauseRecording");
            }
        }

        public static void ResumeRecording()
        {
            if (_session != null)
            {
                _session.Paused = false;
                Debug.Log("[NatCorder] ResumeRecording");
            }
        }

        public static void StopRecording()
        {
            if (_session == null)
            {
                Debug.LogError("[NatCorder] StopRecording: not recording");
                return;
            }
            CameraRecorder session = _session;
            _session = null;

            string folder = Path.Combine(Application.persistentDataPath, "recordings");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff") + ".mp4");
            File.WriteAllBytes(path, new byte[0]);
            Debug.Log("[NatCorder] StopRecording -> " + path);
            session.Callback?.Invoke(path);
        }
    }
}

namespace NatCorderU.Core.Recorders
{
    // One recording session: what would be captured and where the finished video is reported.
    public class CameraRecorder
    {
        public CameraRecorder(Camera camera, Configuration configuration, Action<string> callback)
        {
            Camera = camera;
            Configuration = configuration;
            Callback = callback;
        }

        public Camera Camera { get; }
        public Configuration Configuration { get; }
        public Action<string> Callback { get; }
        public bool Paused { get; set; }
    }
}
