// Stand-in for Unity's SceneManager, Scene and LoadSceneMode (UnityEngine.SceneManagement). Scenes
// are not files: the host sets SceneManager.SceneBuilder, which creates a scene's objects by name.
// Loading a scene destroys the current scene's objects (not those kept by DontDestroyOnLoad), makes
// a new active scene, resets Time.timeSinceLevelLoad, calls the builder, then raises sceneLoaded.
// LoadScene/LoadSceneAsync called during a frame take effect at the start of the next frame;
// LoadScene called outside a frame (host start-up) loads at once.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    internal sealed class SceneData
    {
        public string Name;
        public bool Loaded;
    }

    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData _data;

        internal Scene(SceneData data)
        {
            _data = data;
        }

        public string name
        {
            get { return _data?.Name; }
        }

        public bool isLoaded
        {
            get { return _data != null && _data.Loaded; }
        }

        /// <summary>The scene's root objects, inactive ones too, in creation order.</summary>
        public GameObject[] GetRootGameObjects()
        {
            var data = _data;
            return Player.LiveObjects().Where(o => o.transform.parent == null && o._scene == data && data != null).ToArray();
        }

        public bool Equals(Scene other)
        {
            return ReferenceEquals(_data, other._data);
        }

        public override bool Equals(object obj)
        {
            return obj is Scene s && Equals(s);
        }

        public override int GetHashCode()
        {
            return _data?.GetHashCode() ?? 0;
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return !a.Equals(b);
        }
    }

    public static class SceneManager
    {
        private sealed class PendingLoad
        {
            public string Name;
            public AsyncOperation Operation;
        }

        private sealed class SceneLoadOperation : AsyncOperation
        {
            public void Finish()
            {
                Complete();
            }
        }

        private static SceneData _active = new SceneData { Name = "", Loaded = true };
        private static readonly List<PendingLoad> _pending = new List<PendingLoad>();

        internal static SceneData DontDestroyScene { get; private set; } = new SceneData { Name = "DontDestroyOnLoad", Loaded = true };

        internal static SceneData ActiveSceneData
        {
            get { return _active; }
        }

        /// <summary>Set by the host: builds the named scene's objects (called during a load, after the old scene is gone).</summary>
        public static Action<string> SceneBuilder { get; set; }

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene()
        {
            return new Scene(_active);
        }

        public static void LoadScene(string sceneName)
        {
            if (Player.InStep)
            {
                _pending.Add(new PendingLoad { Name = sceneName });
            }
            else
            {
                Load(sceneName);
            }
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new SceneLoadOperation();
            _pending.Add(new PendingLoad { Name = sceneName, Operation = op });
            return op;
        }

        internal static void ProcessPendingLoads()
        {
            while (_pending.Count > 0)
            {
                var next = _pending[0];
                if (next.Operation != null && !next.Operation.allowSceneActivation)
                {
                    return;
                }
                _pending.RemoveAt(0);
                Load(next.Name);
                (next.Operation as SceneLoadOperation)?.Finish();
            }
        }

        private static void Load(string sceneName)
        {
            var old = _active;
            Player.DestroyScene(old);
            old.Loaded = false;
            _active = new SceneData { Name = sceneName, Loaded = false };
            Player.LevelLoadTime = Player.TimeNow;
            if (SceneBuilder != null)
            {
                try
                {
                    SceneBuilder(sceneName);
                }
                catch (Exception e)
                {
                    Player.LogException(e);
                }
            }
            else
            {
                Debug.LogError("SceneManager: no SceneBuilder is set; scene '" + sceneName + "' is empty.");
            }
            _active.Loaded = true;
            var handlers = sceneLoaded;
            if (handlers != null)
            {
                foreach (Action<Scene, LoadSceneMode> handler in handlers.GetInvocationList())
                {
                    try
                    {
                        handler(new Scene(_active), LoadSceneMode.Single);
                    }
                    catch (Exception e)
                    {
                        Player.LogException(e);
                    }
                }
            }
        }

        internal static void ResetState()
        {
            _pending.Clear();
            sceneLoaded = null;
            _active = new SceneData { Name = "", Loaded = true };
            DontDestroyScene = new SceneData { Name = "DontDestroyOnLoad", Loaded = true };
        }
    }
}
