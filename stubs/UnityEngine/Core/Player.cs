// The stand-in's own player loop (no Unity counterpart): `UnityEngine.Player` keeps the live
// objects, sends Unity's messages by reflection (Awake, OnEnable, Start, Update, LateUpdate,
// OnDisable, OnDestroy, OnApplicationPause(false) after Awake, OnApplicationQuit), runs coroutines
// and steps frames of a fixed 1/60 s. Also the stand-in for Unity's Time.
//
// Host/test API: Step() runs one frame; Run() steps until Quit(), paced to the wall clock; DeferAwake()
// opens a scope (nesting) in which new components get no Awake/OnEnable until the outermost scope ends;
// Quit() (called by Application.Quit) sends OnApplicationQuit; Reset() destroys everything and
// clears engine state (other areas clear theirs by subscribing to `Resetting`).
// An exception thrown by a message or coroutine is logged with Debug.LogException (and kept in
// `Exceptions`), and the frame goes on, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Engine state lives in these static lists and counters. Object, component and scene code feed
    /// them through the internal calls, and Step, Quit and Reset advance or clear them. Only Run
    /// reads a real clock, and only to pace frames, so game time moves by exactly one FrameTime per
    /// Step.
    /// </summary>
    public static class Player
    {
        public const float FrameTime = 1f / 60f;

        private static List<GameObject> _objects = new List<GameObject>();
        private static List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static List<MonoBehaviour> _startQueue = new List<MonoBehaviour>();
        private static List<Coroutine> _coroutines = new List<Coroutine>();
        private static List<Component> _deferred = new List<Component>();
        private static List<(Object obj, double at)> _destroyQueue = new List<(Object, double)>();
        private static readonly Dictionary<string, int> _exceptionCounts = new Dictionary<string, int>();
        private static int _deferDepth;
        private static int _assetDepth;
        private static bool _inStep;

        internal static double TimeNow;
        internal static double UnscaledTimeNow;
        internal static double LevelLoadTime;
        internal static int FrameCount;

        /// <summary>Raised by Reset() so other parts of the stand-in clear their static state.</summary>
        public static event Action Resetting;

        /// <summary>Every exception logged from a message, coroutine or event handler since the last Reset.</summary>
        public static List<Exception> Exceptions { get; } = new List<Exception>();

        public static bool IsQuitRequested { get; private set; }

        public static bool InStep
        {
            get { return _inStep; }
        }

        internal static bool BuildingAsset
        {
            get { return _assetDepth > 0; }
        }

        // ---- scopes ----

        /// <summary>While open (scopes nest), new components get no Awake/OnEnable; they get them, in creation order, when the outermost scope is disposed.</summary>
        public static IDisposable DeferAwake()
        {
            _deferDepth++;
            return new Scope(EndDefer);
        }

        internal static IDisposable AssetScope()
        {
            _assetDepth++;
            return new Scope(() => _assetDepth--);
        }

        private sealed class Scope : IDisposable
        {
            private Action _end;

            public Scope(Action end)
            {
                _end = end;
            }

            public void Dispose()
            {
                var end = _end;
                _end = null;
                end?.Invoke();
            }
        }

        private static void EndDefer()
        {
            if (--_deferDepth > 0)
            {
                return;
            }
            while (_deferred.Count > 0)
            {
                var batch = _deferred.ToList();
                _deferred.Clear();
                foreach (var c in batch)
                {
                    if (c is MonoBehaviour mb)
                    {
                        mb._deferred = false;
                    }
                    if (!c._destroyed && c._gameObject.activeInHierarchy)
                    {
                        Activate(c);
                    }
                }
            }
        }

        // ---- registry ----

        internal static void Register(GameObject go)
        {
            _objects.Add(go);
        }

        internal static void RegisterBehaviour(MonoBehaviour mb)
        {
            _behaviours.Add(mb);
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            return _objects.Where(o => !o._destroyed).ToList();
        }

        // ---- activation and messages ----

        internal static void OnComponentAdded(Component c)
        {
            if (_deferDepth > 0)
            {
                if (c is MonoBehaviour mb)
                {
                    mb._deferred = true;
                }
                _deferred.Add(c);
                return;
            }
            if (c._gameObject.activeInHierarchy)
            {
                Activate(c);
            }
        }

        /// <summary>Awake (first time), OnEnable if enabled, for a component whose GameObject is active in hierarchy.</summary>
        private static void Activate(Component c)
        {
            if (!(c is MonoBehaviour mb))
            {
                c._awakeCalled = true;
                return;
            }
            if (mb._deferred || mb._destroyed || mb._gameObject._isAsset)
            {
                return;
            }
            if (!mb._awakeCalled)
            {
                mb._awakeCalled = true;
                Send(mb, "Awake");
                if (mb._destroyed)
                {
                    return;
                }
                if (mb.enabled && mb._gameObject.activeInHierarchy)
                {
                    Enable(mb);
                }
                Send(mb, "OnApplicationPause", false);
                return;
            }
            if (mb.enabled)
            {
                Enable(mb);
            }
        }

        private static void Enable(MonoBehaviour mb)
        {
            if (mb._enableCalled || mb._destroyed)
            {
                return;
            }
            mb._enableCalled = true;
            Send(mb, "OnEnable");
            if (!mb._startCalled && !_startQueue.Contains(mb))
            {
                _startQueue.Add(mb);
            }
        }

        private static void Disable(MonoBehaviour mb)
        {
            if (!mb._enableCalled)
            {
                return;
            }
            mb._enableCalled = false;
            Send(mb, "OnDisable");
        }

        internal static void OnEnabledChanged(MonoBehaviour mb)
        {
            if (mb._destroyed || mb._gameObject == null || mb._gameObject._isAsset || mb._deferred || !mb._awakeCalled)
            {
                return;
            }
            if (!mb._gameObject.activeInHierarchy)
            {
                return;
            }
            if (mb.enabled)
            {
                Enable(mb);
            }
            else
            {
                Disable(mb);
            }
        }

        /// <summary>Called when go's activeInHierarchy changed to `active`: messages for it and its descendants.</summary>
        internal static void PropagateActivation(GameObject go, bool active)
        {
            if (go._isAsset)
            {
                return;
            }
            foreach (var c in go._components.ToArray())
            {
                if (c._destroyed)
                {
                    continue;
                }
                if (active)
                {
                    if (go.activeInHierarchy)
                    {
                        Activate(c);
                    }
                }
                else if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    StopAllCoroutines(mb);
                }
            }
            foreach (var child in go.transform._children.ToArray())
            {
                if (child._gameObject._activeSelf && !child._gameObject._destroyed)
                {
                    PropagateActivation(child._gameObject, active);
                }
            }
        }

        internal static void Send(MonoBehaviour mb, string message, params object[] args)
        {
            var method = Messages.Find(mb.GetType(), message, args.Length);
            if (method == null)
            {
                return;
            }
            var result = SafeInvoke(method, mb, args.Length == 0 ? null : args);
            if (result is IEnumerator routine && !mb._destroyed)
            {
                StartCoroutine(mb, routine);
            }
        }

        internal static object SafeInvoke(MethodInfo method, object target, object[] args)
        {
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                LogException(e);
            }
            return null;
        }

        /// <summary>Logs as Unity does and goes on; each distinct exception prints its stack (repeats after 3 are only counted).</summary>
        public static void LogException(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            Exceptions.Add(e);
            var key = e.GetType().FullName + ":" + e.Message + ":" + e.StackTrace?.Split('\n').FirstOrDefault();
            _exceptionCounts.TryGetValue(key, out int count);
            _exceptionCounts[key] = ++count;
            if (count <= 3)
            {
                Debug.LogException(e);
            }
            else if (count == 4)
            {
                Debug.LogError("(the exception above keeps repeating; further repeats are not printed) " + e.GetType().Name + ": " + e.Message);
            }
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            _destroyQueue.Add((obj, delay > 0f ? TimeNow + delay : -1));
        }

        private static void ProcessDestroyQueue(bool all)
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = _destroyQueue.Where(d => all || d.at <= TimeNow).ToList();
                if (due.Count == 0)
                {
                    return;
                }
                _destroyQueue.RemoveAll(d => due.Contains(d));
                foreach (var d in due)
                {
                    DestroyNow(d.obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj._destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                DestroyGameObject(go);
            }
            else if (obj is Transform t)
            {
                DestroyGameObject(t.gameObject);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    StopAllCoroutines(mb);
                    if (mb._awakeCalled)
                    {
                        Send(mb, "OnDestroy");
                    }
                }
                c._destroyed = true;
                c._gameObject?.RemoveComponent(c);
            }
            else
            {
                obj._destroyed = true;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go._destroyed)
            {
                return;
            }
            var all = new List<GameObject>();
            Collect(go, all);
            foreach (var o in all)
            {
                foreach (var mb in o._components.OfType<MonoBehaviour>().ToArray())
                {
                    Disable(mb);
                    StopAllCoroutines(mb);
                }
            }
            foreach (var o in all)
            {
                foreach (var mb in o._components.OfType<MonoBehaviour>().ToArray())
                {
                    if (mb._awakeCalled && !mb._destroyed)
                    {
                        Send(mb, "OnDestroy");
                    }
                }
            }
            foreach (var o in all)
            {
                o._destroyed = true;
                foreach (var c in o._components)
                {
                    c._destroyed = true;
                }
            }
            if (go.transform._parent != null)
            {
                go.transform._parent._children.Remove(go.transform);
            }
        }

        private static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go.transform._children.ToArray())
            {
                Collect(child._gameObject, into);
            }
        }

        /// <summary>Destroys now every root object of the given scene (all scenes when null).</summary>
        internal static void DestroyScene(SceneData scene)
        {
            ProcessDestroyQueue(true);
            foreach (var go in LiveObjects().Where(o => o.transform._parent == null && (scene == null || o._scene == scene)).ToList())
            {
                DestroyGameObject(go);
            }
            ProcessDestroyQueue(true);
            Compact();
        }

        private static void Compact()
        {
            _objects.RemoveAll(o => o._destroyed);
            _behaviours.RemoveAll(b => b._destroyed);
            _coroutines.RemoveAll(c => c.Done);
            _startQueue.RemoveAll(b => b._destroyed);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (owner._destroyed || !owner._gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { Owner = owner, Routine = routine };
            co.Stack.Push(routine);
            _coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co)
        {
            if (co != null && co.Owner == owner)
            {
                co.Done = true;
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in _coroutines)
            {
                if (co.Owner == owner && co.Routine == routine)
                {
                    co.Done = true;
                }
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var co in _coroutines)
            {
                if (ReferenceEquals(co.Owner, owner))
                {
                    co.Done = true;
                }
            }
        }

        /// <summary>Runs the coroutine until its next wait.</summary>
        private static void Advance(Coroutine co)
        {
            co.Frame = FrameCount;
            co.ResumeAt = -1;
            co.WaitCoroutine = null;
            co.WaitOperation = null;
            co.WaitEndOfFrame = false;
            while (!co.Done)
            {
                var top = co.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    co.Done = true;
                    LogException(e);
                    return;
                }
                if (co.Done)
                {
                    return;
                }
                if (!moved)
                {
                    co.Stack.Pop();
                    if (co.Stack.Count == 0)
                    {
                        co.Done = true;
                        return;
                    }
                    continue;
                }
                switch (top.Current)
                {
                    case null:
                        return;
                    case WaitForSeconds w:
                        co.ResumeAt = TimeNow + w.Seconds;
                        return;
                    case WaitForEndOfFrame _:
                        co.WaitEndOfFrame = true;
                        return;
                    case Coroutine other:
                        co.WaitCoroutine = other;
                        return;
                    case AsyncOperation op:
                        co.WaitOperation = op;
                        return;
                    case IEnumerator nested:
                        co.Stack.Push(nested);
                        continue;
                    default:
                        return;
                }
            }
        }

        private static bool Ready(Coroutine co)
        {
            if (co.WaitEndOfFrame)
            {
                return false;
            }
            if (co.ResumeAt >= 0)
            {
                return TimeNow >= co.ResumeAt - 1e-6;
            }
            if (co.WaitCoroutine != null)
            {
                return co.WaitCoroutine.Done;
            }
            if (co.WaitOperation != null)
            {
                return co.WaitOperation.isDone;
            }
            return true;
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in _coroutines.ToArray())
            {
                if (co.Done)
                {
                    continue;
                }
                if (co.Owner._destroyed || !co.Owner._gameObject.activeInHierarchy)
                {
                    co.Done = true;
                    continue;
                }
                if (endOfFrame ? co.WaitEndOfFrame : co.Frame != FrameCount && Ready(co))
                {
                    Advance(co);
                }
            }
        }

        // ---- frames ----

        /// <summary>Runs one frame: pending scene loads, Start, Update, coroutines, LateUpdate, end of frame, destroys.</summary>
        public static void Step()
        {
            if (_inStep)
            {
                throw new InvalidOperationException("Player.Step called from inside a frame");
            }
            _inStep = true;
            try
            {
                FrameCount++;
                TimeNow += FrameTime;
                UnscaledTimeNow += FrameTime;
                SceneManager.ProcessPendingLoads();
                RunStarts();
                ForEachStarted("Update");
                RunCoroutines(false);
                ForEachStarted("LateUpdate");
                ProcessDestroyQueue(false);
                RunCoroutines(true);
                ProcessDestroyQueue(false);
                Compact();
            }
            finally
            {
                _inStep = false;
            }
        }

        private static void RunStarts()
        {
            for (int i = 0; i < _startQueue.Count; i++)
            {
                var mb = _startQueue[i];
                if (mb._destroyed || mb._startCalled || !mb._enableCalled)
                {
                    continue;
                }
                mb._startCalled = true;
                Send(mb, "Start");
            }
            _startQueue.Clear();
        }

        private static void ForEachStarted(string message)
        {
            foreach (var mb in _behaviours.ToArray())
            {
                if (mb._startCalled && mb._enableCalled && !mb._destroyed && Messages.Find(mb.GetType(), message, 0) != null)
                {
                    Send(mb, message);
                }
            }
        }

        /// <summary>
        /// Steps frames, as a player runs them, until Quit() was called, then tears everything down. No
        /// frame starts before its 1/60 s slot of wall-clock time, so real work (web requests, files)
        /// takes as many frames as it would in the game.
        /// </summary>
        public static void Run()
        {
            int frames = 0;
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!IsQuitRequested)
            {
                var wait = TimeSpan.FromSeconds(frames * (double)FrameTime) - clock.Elapsed;
                if (wait > TimeSpan.Zero)
                {
                    System.Threading.Thread.Sleep(wait);
                }
                Step();
                frames++;
            }
            DestroyScene(null);
        }

        /// <summary>Application.Quit: sends OnApplicationQuit to every live behaviour and makes Run stop after this frame.</summary>
        public static void Quit()
        {
            if (IsQuitRequested)
            {
                return;
            }
            IsQuitRequested = true;
            foreach (var mb in _behaviours.ToArray())
            {
                if (!mb._destroyed && mb._awakeCalled)
                {
                    Send(mb, "OnApplicationQuit");
                }
            }
        }

        /// <summary>Destroys every object (OnDisable/OnDestroy run) and clears all engine state, for a fresh boot in the same process.</summary>
        public static void Reset()
        {
            _deferDepth = 0;
            _deferred.Clear();
            DestroyScene(null);
            _objects = new List<GameObject>();
            _behaviours = new List<MonoBehaviour>();
            _startQueue = new List<MonoBehaviour>();
            _coroutines = new List<Coroutine>();
            _destroyQueue = new List<(Object, double)>();
            _assetDepth = 0;
            _inStep = false;
            IsQuitRequested = false;
            TimeNow = 0;
            UnscaledTimeNow = 0;
            LevelLoadTime = 0;
            FrameCount = 0;
            Exceptions.Clear();
            _exceptionCounts.Clear();
            SceneManager.ResetState();
            Resources.ResetState();
            AssetBundle.UnloadAllAssetBundles(true);
            Resetting?.Invoke();
        }
    }

    /// <summary>Finds message methods (any visibility, declared anywhere up to MonoBehaviour) by name and parameter count.</summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string, int), MethodInfo> _cache = new Dictionary<(Type, string, int), MethodInfo>();

        public static MethodInfo Find(Type type, string name, int parameterCount)
        {
            var key = (type, name, parameterCount);
            if (_cache.TryGetValue(key, out var method))
            {
                return method;
            }
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition);
                if (method != null)
                {
                    break;
                }
            }
            _cache[key] = method;
            return method;
        }

        public static MethodInfo FindForSend(Type type, string name, object value)
        {
            return (value != null ? Find(type, name, 1) : null) ?? Find(type, name, 0) ?? Find(type, name, 1);
        }
    }

    public static class Time
    {
        /// <summary>
        /// This is always 1/60 s, even when Run falls behind the wall clock. In Unity, deltaTime is
        /// the measured length of the last frame.
        /// </summary>
        public static float deltaTime
        {
            get { return Player.FrameTime; }
        }

        public static float time
        {
            get { return (float)Player.TimeNow; }
        }

        /// <summary>
        /// Step advances this by the same FrameTime as Time.time, and this stub never scales time.
        /// In Unity, unscaledTime differs from time whenever Time.timeScale is not 1.
        /// </summary>
        public static float unscaledTime
        {
            get { return (float)Player.UnscaledTimeNow; }
        }

        public static float timeSinceLevelLoad
        {
            get { return (float)(Player.TimeNow - Player.LevelLoadTime); }
        }

        public static int frameCount
        {
            get { return Player.FrameCount; }
        }
    }
}
