/*
 * Loads raw bytes or audio clips for a relative path, trying the streaming-assets copy first, then
 * a copy cached under the persistent data folder, and finally a server download that is written to
 * that cache. The public Get methods only start coroutines on the injected coroutine runner, so
 * results arrive solely through callbacks. Decompression and disk writes run on thread-pool tasks
 * that the coroutines poll each frame. A separate coroutine turns in-memory asset bundle bytes
 * into an instantiated GameObject.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using UnityEngine.Networking;
using System;
using Zenject;

public class StorageManager
{
    /// <summary>
    /// These fields are set by Zenject injection rather than by the constructor, so they stay null
    /// until the container has injected this instance.
    /// </summary>
    [Inject]
    private GameConfig _gameConfig;
    [Inject]
    private CoroutineManager _coroutineManager;
    [Inject]
    private DatabaseManager _databaseManager;

    public StorageManager()
    {
    }

    /// <summary>
    /// Returns at once; the callback later receives the bytes or, when every source fails, null.
    /// </summary>
    public void GetFile(string path, string fileName, bool compressed, Action<byte[]> callback)
    {
        _coroutineManager.StartCoroutine(GetFileCoroutine(path, fileName, compressed, callback));
    }

    private IEnumerator GetFileCoroutine(string path, string fileName, bool compressed, Action<byte[]> callback)
    {
        var directory = Path.Combine(Application.streamingAssetsPath, path);
        var localFile = GetLocalPath(directory, fileName);

        byte[] bytes = null;
        // Debug builds skip the streaming-assets copy, so the cache or the download is always
        // used.
        if (!DebugModeManager.isDebugBuild)
        {
            yield return _coroutineManager.StartCoroutine(GetLocalFile(string.Empty, localFile, compressed, result =>
            {
                bytes = result;
            }));
        }

        // A read error, missing file or failed decompression leaves bytes null and falls through
        // to the persistent cache.
        if (bytes != null && bytes.Length > 0)
        {
            callback(bytes);
        }
        else
        {
            directory = Path.Combine(Application.persistentDataPath, path);
            localFile = GetLocalPath(directory, fileName);

            if (!IsFileExists(Path.Combine(directory, fileName)))
            {
                // The 1 MB size (1024 * 1024 bytes) is passed but not applied, and the save is not
                // awaited, so the callback can fire before the cache file is written.
                yield return _coroutineManager.StartCoroutine(LoadFileFromStorage(directory, path, fileName, localFile, 1024 * 1024, compressed, false, result =>
                {
                    bytes = result;
                }));

                // bytes is still null here when the device is offline or the download failed.
                callback(bytes);
            }
            else
            {
                // The cached copy is read with compressed set to false because LoadFileFromStorage
                // writes the data after decompressing it.
                yield return _coroutineManager.StartCoroutine(GetLocalFile(_gameConfig.FilePrefix, localFile, false, callback));
            }
        }
    }

    private IEnumerator GetLocalFile(string path, string fileName, bool compressed, Action<byte[]> callback = null)
    {
        // Callers pass either an empty prefix with a full path or FilePrefix followed by the path;
        // the two are simply concatenated into the WWW address.
        using (var www = new WWW(path + fileName))
        {
            yield return new WaitUntil(() => www.isDone);

            // An error, a null body or a zero-length body are all reported the same way, as a null
            // result.
            if (!string.IsNullOrEmpty(www.error) || www.bytes == null || www.bytes.Length == 0)
            {
                Debug.LogError($"{path} {fileName} {www.error}");
                callback(null);
                yield break;
            }

            var bytes = www.bytes;
            var task = System.Threading.Tasks.Task.Run(() =>
            {
                if (compressed)
                {
                    bytes = UnityEngine.UI.Extensions.CLZF2.Decompress(bytes);
                }
            });

            yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted);

            if (task.IsFaulted)
            {
                Debug.LogError($"{path} {fileName} {task.Exception}");
                callback(null);
                yield break;
            }

            callback(bytes);
        }
    }

    public void GetAudioFile(string path, string fileName, bool compressed, Action<AudioClip> callback = null)
    {
        _coroutineManager.StartCoroutine(GetAudioFileCoroutine(path, fileName, compressed, callback));
    }

    private IEnumerator GetAudioFileCoroutine(string path, string fileName, bool compressed, Action<AudioClip> callback)
    {
        var directory = Path.Combine(Application.streamingAssetsPath, path);
        var localFile = GetLocalPath(directory, fileName);

        AudioClip clip = null;
        if (!DebugModeManager.isDebugBuild)
        {
            yield return _coroutineManager.StartCoroutine(GetLocalAudioFile(string.Empty, localFile, result =>
            {
                clip = result;
            }));
        }

        if (clip != null)
        {
            callback?.Invoke(clip);
        }
        else
        {
            directory = Path.Combine(Application.persistentDataPath, path);
            localFile = GetLocalPath(directory, fileName);

            // In debug builds the audio is downloaded again even when a cached copy exists,
            // overwriting it.
            if (DebugModeManager.isDebugBuild || !IsFileExists(Path.Combine(directory, fileName)))
            {
                // waitSaving is true so the background task blocks until the file is written, and
                // the next read finds it on disk.
                yield return _coroutineManager.StartCoroutine(LoadFileFromStorage(directory, path, fileName, localFile, 5 * 1024 * 1024, compressed, true));

                yield return _coroutineManager.StartCoroutine(GetLocalAudioFile(_gameConfig.FilePrefix, localFile, callback));
            }
            else
            {
                yield return _coroutineManager.StartCoroutine(GetLocalAudioFile(_gameConfig.FilePrefix, localFile, callback));
            }
        }
    }

    private IEnumerator GetLocalAudioFile(string path, string fileName, Action<AudioClip> callback = null)
    {
        using (var www = new WWW(path + fileName))
        {
            yield return new WaitUntil(() => www.isDone);

            if (!string.IsNullOrEmpty(www.error) || www.bytes == null || www.bytes.Length == 0)
            {
                Debug.LogError($"{path} {fileName} {www.error}");
                callback?.Invoke(null);
                yield break;
            }

            // The clip is built from the downloaded data; only the byte checks above decide
            // failure, so a non-null clip is passed on as is.
            var clip = www.GetAudioClip();
            callback?.Invoke(clip);
        }
    }

    private IEnumerator LoadFileFromStorage(string directory, string path, string fileName, string localFile, int maxSize,
        bool compressed, bool waitSaving, Action<byte[]> callback = null)
    {
        byte[] bytes = null;
        // When offline nothing is downloaded, the directory is not created and the callback
        // receives null.
        if(InternetManager.CheckInternetConnection())
        {
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Each pass makes one download attempt. A success ends the loop; a failure asks the
            // database manager for versions and tries again only while that request reports true.
            while(true)
            {
                // The URL joins server, API and fileName only, so the path subfolder does not
                // appear in it.
                yield return _coroutineManager.StartCoroutine(NetworkManager.GetFileRequestCoroutine(RuntimeGameConfig.Server + _gameConfig.ServerApi + fileName, result =>
                {
                    bytes = result;
                }));

                var checkNewServer = bytes == null;

                if(bytes != null)
                {
                    // Exceptions from decompression, or from a save that is awaited, are caught
                    // here, logged, and turn bytes into null. When waitSaving is false, a failing
                    // write happens on the inner task and does not affect the result.
                    var task = System.Threading.Tasks.Task.Run(() =>
                    {
                        try
                        {
                            if(compressed)
                            {
                                bytes = UnityEngine.UI.Extensions.CLZF2.Decompress(bytes);
                            }

                            if (bytes != null && bytes.Length > 0)
                            {
                                var saveTask = System.Threading.Tasks.Task.Run(() =>
                                {
                                    File.WriteAllBytes(localFile, bytes);
                                });

                                if (waitSaving)
                                {
                                    saveTask.Wait();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError(ex);
                            bytes = null;
                        }
                    });

                    yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted);

                    if(task.IsFaulted)
                    {
                        Debug.LogError(task.Exception);
                        checkNewServer = true;
                    }

                    break;
                }
                else if (checkNewServer)
                {
                    var changeServer = false;
                    // The first lambda argument is ignored; only the boolean result decides
                    // whether another download attempt follows.
                    yield return _coroutineManager.StartCoroutine(_databaseManager.GetVersionsCoroutine<VersionsModel>(GameEnums.RemoteConfig.db_versions, (_, result) =>
                    {
                        changeServer = result;
                    }));

                    if (!changeServer)
                    {
                        break;
                    }
                }
            }                        
        }

        callback?.Invoke(bytes);
    }

    public string GetLocalPath(string path, string fileName)
    {
        return Path.Combine(path, fileName);
    }

    public static bool IsFileExists(string path)
    {
        return File.Exists(path);
    }

    /// <summary>
    /// Must be run as a coroutine by the caller. The callback receives null for null or empty bytes
    /// or for a bundle that fails to load.
    /// </summary>
    public IEnumerator CreateObjectFromFile(byte[] bytes, Transform parent = null, Vector2 position = new Vector2(), Action<GameObject> callback = null)
    {
        if(bytes != null && bytes.Length > 0)
        {
            GameObject go = null;

            // Unloads every loaded asset bundle together with objects loaded from them before
            // loading this one, so earlier bundle-based objects are affected.
            AssetBundle.UnloadAllAssetBundles(true);
            var bundle = AssetBundle.LoadFromMemoryAsync(bytes);
            yield return bundle;

            if(bundle.assetBundle != null)
            {
                // Only the first asset name in the bundle is loaded, so the bundle is expected to
                // hold the wanted GameObject first.
                var assetLoadRequest = bundle.assetBundle.LoadAssetAsync<GameObject>(bundle.assetBundle.GetAllAssetNames()[0]);

                yield return assetLoadRequest;

                go = UnityEngine.Object.Instantiate(assetLoadRequest.asset as GameObject, position, Quaternion.identity, parent);

                // Unloading with false frees the bundle but keeps the loaded asset, so the new
                // instance stays intact.
                bundle.assetBundle.Unload(false);

                callback?.Invoke(go);

                yield break;
            }
        }

        callback?.Invoke(null);
    }
}
