/*
 * Finds game assets in storage folders built from GameConfig and fetches them through
 * StorageManager, which answers through callbacks. Texture loads hand the fetched bytes to
 * LoadTextureFromBytes, which fills a Texture2D whose size and format come from the caller or from
 * GameConfig. Image assets are turned into GameObjects by a coroutine run on CoroutineManager.
 * Screenshots are read from the user folder or the default folder. They are saved to the user
 * folder under the persistent data path by a worker task that a coroutine polls.
 */
using System;
using System.IO;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using Zenject;

public class FileManager
{
    [Inject]
    private GameConfig _gameConfig = null;
    [Inject]
    private CoroutineManager _coroutineManager;
    [Inject]
    private StorageManager _storageManager;

    public void LoadCategoryTexture(string fileName, int[] size, TextureFormat format, Action<Texture2D> callback)
    {
        // A null or empty name returns at once and the callback is never invoked, so a caller
        // waiting on it gets no answer.
        if(string.IsNullOrEmpty(fileName)) return;
        // The folder is the bundle path joined with the categories sub-path, plus a trailing
        // slash; true goes to GetFile as its compressed argument.
        LoadTexture(Path.Combine(_gameConfig.GetBundlePath(), _gameConfig.CategoriesBundlePath) + "/", fileName, true, format, size, callback);
    }

    public void LoadCollectionTexture(string fileName, int[] size, TextureFormat format, Action<Texture2D> callback)
    {
        if(string.IsNullOrEmpty(fileName)) return;
        LoadTexture(Path.Combine(_gameConfig.GetBundlePath(), _gameConfig.CollectionsBundlePath) + "/", fileName, true, format, size, callback);
    }

    /// <summary>
    /// Any mode other than these three matches no case, so nothing is fetched and the callback is
    /// never called.
    /// </summary>
    public void LoadCollectionFile(GameEnums.ImageListMode type, string fileName, Action<byte[]> callback)
    {
        switch(type) {
            case GameEnums.ImageListMode.Collections:
                _storageManager.GetFile(Path.Combine(_gameConfig.GetBundlePath(), _gameConfig.CollectionsBundlePath) + "/", fileName, true, callback);
                break;
            case GameEnums.ImageListMode.Categories:
                _storageManager.GetFile(Path.Combine(_gameConfig.GetBundlePath(), _gameConfig.CategoriesBundlePath) + "/", fileName, true, callback);
                break;
            case GameEnums.ImageListMode.OurGames:
                _storageManager.GetFile(Path.Combine(_gameConfig.GetBundlePath(), _gameConfig.OurGamesBundlePath) + "/", fileName, true, callback);
                break;
        }
    }

    public void LoadMusicTexture(string fileName, Action<Texture2D> callback)
    {
        // The folder is the remote storage_musics setting, with an empty default. Format and size
        // come from GameConfig rather than from the caller.
        LoadTexture(_gameConfig.GetRemoteConfigValue(GameEnums.RemoteConfig.storage_musics, string.Empty) + "/", fileName, true, _gameConfig.MusicImageFormat, _gameConfig.MusicImageSize, callback);
    }

    public void LoadImageAsset(string fileName, Vector2 position, Action<AssetImage> callback)
    {
        // Unlike the textures, this fetch passes false for compressed. A missing object reaches
        // the callback as null.
        LoadAsset(Path.Combine(_gameConfig.GetBundlePath(), _gameConfig.GetImagesBundlePath()) + "/", fileName, false, position, delegate (GameObject obj)
        {
            callback.Invoke(obj != null ? obj.GetComponent<AssetImage>() : null);
        });
    }

    private void LoadAsset(string path, string fileName, bool compressed, Vector2 position, Action<GameObject> callback)
    {
        _storageManager.GetFile(path, fileName, compressed, delegate (byte[] result)
        {
            // Object creation runs as a coroutine, so the callback fires on a later frame than the
            // file read.
            _coroutineManager.StartCoroutine(_storageManager.CreateObjectFromFile(result, null, position, callback));
        });
    }

    private void LoadTexture(string path, string fileName, bool compressed, TextureFormat textureFormat, int[] size, Action<Texture2D> callback)
    {
        _storageManager.GetFile(path, fileName, compressed, delegate (byte[] result)
        {
            LoadTextureFromBytes(result, textureFormat, size, callback);
        });
    }

    public void LoadScreenshot(string fileName, bool checkLocal, Action<Texture2D> callback)
    {
        // The flag says which folder supplied the bytes. User screenshots use
        // ScreenshotsImageFormat and UserScreenshotsResolution; default ones use
        // ScreenshotsDefaultImageFormat and ScreenshotsResolution.
        LoadScreenshotFile(fileName, checkLocal, delegate (byte[] result, bool user)
        {
            if(user)
            {
                LoadTextureFromBytes(result, _gameConfig.ScreenshotsImageFormat, _gameConfig.UserScreenshotsResolution, callback);
            }
            else
            {
                LoadTextureFromBytes(result, _gameConfig.ScreenshotsDefaultImageFormat, _gameConfig.ScreenshotsResolution, callback);
            }
        });
    }

    public void LoadScreenshotFile(string fileName, bool checkLocal, Action<byte[], bool> callback)
    {
        // This is the same place SaveScreenshotCoroutine writes to. When checkLocal is false or
        // the file is absent, the non-user folder is read and the callback's flag is false.
        string userScreenshotsPath = string.Format("{0}/{1}/{2}", Application.persistentDataPath, _gameConfig.GetScreenshotPath(true), fileName);
        if(checkLocal && File.Exists(userScreenshotsPath))
        {
            _storageManager.GetFile(_gameConfig.GetScreenshotPath(true) + "/", fileName, true, delegate (byte[] result)
            {
                callback.Invoke(result, true);
            });
        }
        else
        {
            _storageManager.GetFile(_gameConfig.GetScreenshotPath(false) + "/", fileName, true, delegate (byte[] result)
            {
                callback.Invoke(result, false);
            });
        }
    }

    private IEnumerator LoadTextureCoroutine(string fileName, TextureFormat textureFormat, int[] size, Action<Texture2D> callback)
    {
        using(var www = new WWW(fileName))
        {
            yield return www;
            LoadTextureFromBytes(www.bytes, textureFormat, size, callback);
        }
    }

    public void LoadTextureFromBytes(byte[] bytes, TextureFormat textureFormat, int[] size, Action<Texture2D> callback)
    {
        // Null or empty bytes return silently, and the callback is not called.
        if(bytes == null || bytes.Length == 0) return;

        Texture2D texture = null;
        // size must hold width then height. The byte count must match that size in textureFormat,
        // or LoadRawTextureData throws. For example, 256×256 RGBA32 needs 256·256·4 = 262144
        // bytes. The texture has no mipmaps.
        texture = new Texture2D(size[0], size[1], textureFormat, false);
        try
        {
            texture.LoadRawTextureData(bytes);
        }
        catch(Exception e)
        {
            // On a size or format mismatch the error is logged and, as for empty input, the
            // callback is never called.
            DebugManager.LogError(e);
            UnityEngine.Object.Destroy(texture);
            return;
        }

        // Clamp stops the texture repeating at its edges when it is sampled past its borders.
        texture.wrapMode = TextureWrapMode.Clamp;

        // Apply uploads the loaded data to the GPU; without it the texture would not show the new
        // pixels.
        texture.Apply();

        callback.Invoke(texture);
    }

    public void SaveScreenshot(string fileName, Texture2D texture, Action<string> callback)
    {
        byte[] bytes = null;

        try
        {
            // If reading fails, bytes stays null and the coroutine then reports null to the
            // callback.
            bytes = texture.GetRawTextureData();
        }
        catch (Exception e)
        {
            DebugManager.LogError(e);
        }

        _coroutineManager.StartCoroutine(SaveScreenshotCoroutine(fileName, bytes, callback));
    }

    public void SaveScreenshot(string fileName, ref byte[] bytes, Action<string> callback)
    {
        _coroutineManager.StartCoroutine(SaveScreenshotCoroutine(fileName, bytes, callback));
    }

    private IEnumerator SaveScreenshotCoroutine(string fileName, byte[] bytes, Action<string> callback)
    {
        if(bytes != null && bytes.Length > 0)
        {
            // The trailing slash lets the file name be appended directly inside the task.
            string userScreenshotsPath = string.Format("{0}/{1}/", Application.persistentDataPath, _gameConfig.GetScreenshotPath(true));

            // The write runs on a thread-pool task so the main thread keeps running. The path
            // variable is captured and extended inside the task, so after completion it holds the
            // full file path handed to the callback.
            Task task = Task.Run(delegate
            {
                if(!Directory.Exists(userScreenshotsPath)) Directory.CreateDirectory(userScreenshotsPath);
                userScreenshotsPath += fileName;
                File.WriteAllBytes(userScreenshotsPath, bytes);
            });

            // IsCompleted is also true for faulted tasks; a failed write reaches the callback with
            // null, as nothing was written.
            yield return new WaitUntil(delegate { return task.IsCompleted || task.IsFaulted; });

            // A faulted task gives null; otherwise the callback receives the full saved path.
            if(callback != null) callback.Invoke(task.IsFaulted ? null : userScreenshotsPath);
        }
        else
        {
            if(callback != null) callback.Invoke(null);
        }
    }

    public void LoadAudio(string fileName, Action<AudioClip> callback)
    {
        // Audio uses the same remote folder as music textures and passes false for compressed.
        _storageManager.GetAudioFile(_gameConfig.GetRemoteConfigValue(GameEnums.RemoteConfig.storage_musics, string.Empty) + "/", fileName, false, callback);
    }
}
