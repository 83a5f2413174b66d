/*
 * Runs the game inside the test process, one session per test. A session uses a shared local HTTP
 * server (Python's http.server over the stubs/server folder, started once) and a persistent data
 * folder, puts the engine and the game's static fields back to their first values, and boots
 * against the server. Tests then advance the game with StepUntil, Frames and WaitForScene, which
 * step the player at its frame rate in real time, and reach into it through Find, Resolve, Get and
 * Press. All of this is process-wide static state, so tests run one at a time.
 */
using System;
using System.Collections.Generic;
using Process = System.Diagnostics.Process;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One game run for a test: the server stand-in on a free port (one per test run), a persistent
/// folder of its own, a fresh process state, the host's boot, and frames stepped in real time.
/// </summary>
public sealed class GameSession : IDisposable
{
    /// <summary>
    /// Shared by all sessions in the process and started at most once, under _serverLock.
    /// </summary>
    private static Process _server;
    private static int _port;
    private static readonly object _serverLock = new object();

    public string Persistent { get; }
    public string Server => $"http://127.0.0.1:{_port}/";
    public static string ServerFolder => Path.Combine(RepoRoot, "stubs", "server");
    /// <summary>
    /// Every line the game logs while this session is subscribed; tests search it for events,
    /// popups and sounds.
    /// </summary>
    public List<string> Log { get; } = new List<string>();

    public GameSession(string persistent = null, bool boot = true)
    {
        // The server starts first, so Server already carries its port when it is passed to Boot.
        StartServer();
        // Without a folder each session gets a new, empty one under the temp path.
        Persistent = persistent ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Fresh(Persistent);
        Debug.Logged += OnLogged;
        // With boot false the caller can set language and preferences before calling Program.Boot
        // itself.
        if (boot)
        {
            Program.Boot(Server);
        }
    }

    /// <summary>Starts the game as a new process would: engine, stand-ins and the game's static state cleared.</summary>
    public static void Fresh(string persistent)
    {
        Player.Reset();
        StandInStore.Reset();
        Application.persistentDataPath = persistent;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Application.systemLanguage = SystemLanguage.English;
        // The first call records every non-constant static field of the game assembly as it stands
        // then, so it must run before game code changes any of them. Nulls, strings and value
        // types are restored to the recorded value. Empty collections other than arrays are
        // recreated as new instances of their type. Other reference values are not recorded and
        // are left as they are.
        if (_initialStatics == null)
        {
            _initialStatics = new List<(FieldInfo, Func<object>)>();
            foreach (var type in typeof(GameConfig).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
            {
                foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsLiteral))
                {
                    var value = field.GetValue(null);
                    if (value == null || value is string || field.FieldType.IsValueType)
                    {
                        // value is declared inside the loop, so each closure returns its own
                        // field's recorded value.
                        _initialStatics.Add((field, () => value));
                    }
                    else if (value is System.Collections.ICollection collection && !(value is Array) && collection.Count == 0)
                    {
                        _initialStatics.Add((field, () => Activator.CreateInstance(value.GetType())));
                    }
                }
            }
        }
        foreach (var (field, initial) in _initialStatics)
        {
            // Readonly fields are not assigned. They are emptied in place through a public
            // parameterless Clear when their type has one.
            if (field.IsInitOnly)
            {
                field.FieldType.GetMethod("Clear", Type.EmptyTypes)?.Invoke(field.GetValue(null), null);
            }
            else
            {
                field.SetValue(null, initial());
            }
        }
    }

    private static List<(FieldInfo, Func<object>)> _initialStatics;

    private void OnLogged(string line)
    {
        // Writes here and reads in Logged share this lock on Log.
        lock (Log)
        {
            Log.Add(line);
        }
    }

    public bool Logged(string part)
    {
        lock (Log)
        {
            // Matches a substring anywhere in any line.
            return Log.Any(l => l.Contains(part));
        }
    }

    /// <summary>Runs frames at the player's pace until the condition holds; fails after the time limit.</summary>
    public void StepUntil(Func<bool> condition, double seconds = 60, string what = null)
    {
        // Frames are paced to real time: before frame n it sleeps until n × Player.FrameTime has
        // passed, and runs at once when behind. With a frame time of 0.02 s, the fifth frame (n =
        // 4) waits until 0.08 s. The condition is checked before each frame, so nothing runs when
        // it already holds. Past the limit it fails with the scene name and the last ten error
        // lines from the log.
        var clock = Stopwatch.StartNew();
        var frames = 0;
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds > seconds)
            {
                Assert.Fail("Timed out waiting for " + (what ?? "a condition") + " in scene " + SceneManager.GetActiveScene().name + "\n" + string.Join("\n", Log.Where(l => l.StartsWith("Error")).TakeLast(10)));
            }
            var wait = TimeSpan.FromSeconds(frames * (double)Player.FrameTime) - clock.Elapsed;
            if (wait > TimeSpan.Zero)
            {
                System.Threading.Thread.Sleep(wait);
            }
            Player.Step();
            frames++;
        }
    }

    public void Frames(int count)
    {
        var n = 0;
        // The counter is tested before every frame, so exactly count frames run: for 2 the checks
        // see 0, 1 and then 2. A count of zero runs none.
        StepUntil(() => n++ >= count, 60, count + " frames");
    }

    public void WaitForScene(GameEnums.Scenes scene, double seconds = 60)
    {
        // The scene's name comes from the game's config, and two more frames run once the scene is
        // active.
        var name = Program.Config.Scenes[scene];
        StepUntil(() => SceneManager.GetActiveScene().name == name, seconds, "scene " + name);
        Frames(2);
    }

    public static T Find<T>() where T : UnityEngine.Object
    {
        // Null when no active object of that type exists.
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    /// <summary>Resolves from the active scene's container.</summary>
    public static T Resolve<T>() => Find<Zenject.SceneContext>().Container.Resolve<T>();

    /// <summary>Presses the button held in the owner's field.</summary>
    public static void Press(object owner, string field) => Get<UnityEngine.UI.Button>(owner, field).onClick.Invoke();

    public static T Get<T>(object target, string field)
    {
        // Reads the field through Program.GetField and casts it, so a wrong T throws
        // InvalidCastException.
        return (T)Program.GetField(target, field);
    }

    public void Dispose()
    {
        // Only the log hook and the player are reset. The server keeps running for later sessions,
        // and the persistent folder stays on disk so a later session can reopen it.
        Debug.Logged -= OnLogged;
        Player.Reset();
    }

    public static string RepoRoot
    {
        get
        {
            // Starts from GAME_REPO when it is set, else from the test binaries' folder, and walks
            // up to the first folder holding Game.sln.
            var dir = new DirectoryInfo(Environment.GetEnvironmentVariable("GAME_REPO") ?? AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Game.sln")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }
    }

    private static void StartServer()
    {
        lock (_serverLock)
        {
            if (_server != null)
            {
                return;
            }
            // Port 0 makes the system pick a free loopback port. The listener is stopped at once
            // so the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _server = Process.Start(new ProcessStartInfo("python3", $"-m http.server {_port} --bind 127.0.0.1 --directory \"{ServerFolder}\"")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            });
            // Both streams are read with empty handlers so the server's output is drained.
            _server.OutputDataReceived += (s, e) => { };
            _server.ErrorDataReceived += (s, e) => { };
            _server.BeginOutputReadLine();
            _server.BeginErrorReadLine();
            // The server is killed when the test process exits, and errors from an already ended
            // process are ignored.
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                try { _server.Kill(); } catch { }
            };
            // The server counts as ready at the first successful connection, tried every 100 ms
            // for up to 10 s.
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < 10)
            {
                try
                {
                    using (var client = new TcpClient())
                    {
                        client.Connect(IPAddress.Loopback, _port);
                        return;
                    }
                }
                catch (SocketException)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }
    }
}
