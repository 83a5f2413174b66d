/*
 * Keeps the game's data tables and user data in memory and persists each one to its own binary
 * file under the persistent data folder. Initialize starts a coroutine that launches one loader
 * per table and waits until every loader has reported before marking the config ready. Each table
 * property creates an empty model on first read if loading produced none. Assigning a table writes
 * it to disk on a worker task. All writes go through WriteFile, which serializes to a temporary
 * file, swaps it in, and allows only one write per path at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;

public class RuntimeGameConfig : IInitializable, ILateDisposable
{
    private static RuntimeGameConfig _instance;

    [Inject]
    private GameConfig _gameConfig;
    
    [Inject]
    private CoroutineManager _coroutineManager;

    private ImagesModel _images;

    private CategoriesModel _categories;

    private CollectionsModel _collections;

    private LocalizationModel _localization;
    
    private UserDataModel _userData;
    
    private PaidItemsModel _paidItems;
    
    private MusicsModel _musics;
    
    private VersionsModel _versions;

    private SettingsModel _settings;

    private OurGamesModel _ourGames;

    private ServersModel _servers;

    private EventsModel _events;

    /// <summary>
    /// Holds the paths with a write in progress. It is shared by all instances and is also the
    /// monitor that WriteFile waits on and pulses.
    /// </summary>
    private static HashSet<string> _savedItems = new HashSet<string>();
    /// <summary>
    /// Held while LoadAsync reads a file, so worker-task reads of save files run one at a time.
    /// </summary>
    private object _objectForLockRead = new object();

    public static RuntimeGameConfig Instance
    {
        get
        {
            if (_instance != null)
            {
                return _instance;
            }

            _instance = new RuntimeGameConfig();
            return _instance;
        }
    }

    /// <summary>
    /// Set to true by Initialize's callback once every table has loaded.
    /// </summary>
    public static bool IsInitialized { get; set; }
    
    public static GameEnums.ImageListMode ViewMode { get; set; }
    
    public static string CategoryItemKey { get; set; }
    
    public static string ImageItemKey { get; set; }
    
    public static string MusicItemKey { get; set; }
    
    public static GameEnums.ImageColoringMode ImageColoringMode { get; set; }
    
    public static Vector3 ListPosition { get; set; }
    
    public static string Server { get; set; }

    public static int NewUnlockedMusics { get; set; }

    /// <summary>
    /// Like every table property below, the getter never returns null because a missing table is
    /// replaced by an empty model. The setter saves asynchronously, so the new table reaches disk
    /// after the setter returns.
    /// </summary>
    public ImagesModel Images
    {
        get => _images != null
            ? _images
            : _images = new ImagesModel();
        set
        {
            _images = value;
            SaveImages(true);
        }
    }
    
    public CategoriesModel Categories
    {
        get => _categories != null
            ? _categories
            : _categories = new CategoriesModel();
        set
        {
            _categories = value;
            SaveCategories(true);
        }
    }

    public CollectionsModel Collections
    {
        get => _collections != null
            ? _collections
            : _collections = new CollectionsModel();
        set
        {
            _collections = value;
            SaveCollections(true);
        }
    }
    
    public LocalizationModel Localization
    {
        get => _localization != null
            ? _localization
            : _localization = new LocalizationModel();
        set
        {
            _localization = value;
            SaveLocalization(true);
        }
    }

    public PaidItemsModel PaidItems
    {
        get => _paidItems != null
            ? _paidItems
            : _paidItems = new PaidItemsModel();
        set
        {
            _paidItems = value;
            SavePaidItems(true);
        }
    }

    public MusicsModel Musics
    {
        get => _musics != null
            ? _musics
            : _musics = new MusicsModel();
        set
        {
            _musics = value;
            SaveMusics(true);
        }
    }

    public VersionsModel Versions
    {
        get => _versions != null
            ? _versions
            : _versions = new VersionsModel();
        set
        {
            _versions = value;
            SaveVersions(true);
        }
    }
    
    public OurGamesModel OurGames
    {
        get => _ourGames != null
            ? _ourGames
            : _ourGames = new OurGamesModel();
        set
        {
            _ourGames = value;
            SaveOurGames(true);
        }
    }

    public ServersModel Servers
    {
        get => _servers != null
            ? _servers
            : _servers = new ServersModel();
        set
        {
            _servers = value;
            SaveServers(true);
        }
    }
    
    public EventsModel Events
    {
        get => _events != null
            ? _events
            : _events = new EventsModel();
        set
        {
            _events = value;
            SaveEvents(true);
        }
    }

    public UserDataModel UserData
    {
        get => _userData != null
            ? _userData
            : _userData = new UserDataModel();
        set
        {
            _userData = value;
            SaveUserData(true);
        }
    }
    
    /// <summary>
    /// Fills a null ProgressImages on UserData with an empty model when read. This changes UserData
    /// in memory but does not save it.
    /// </summary>
    public UserDataModel.ProgressImagesModel ProgressImages => UserData.ProgressImages != null
        ? UserData.ProgressImages
        : UserData.ProgressImages = new UserDataModel.ProgressImagesModel();

    /// <summary>
    /// The same null-filling pattern applies to the subscription, completion, music and item maps.
    /// A value filled in here reaches disk on the next SaveUserData.
    /// </summary>
    public Dictionary<string, UserDataModel.SubscriptionModel> Subscriptions => UserData.Subscriptions != null
        ? UserData.Subscriptions
        : UserData.Subscriptions = new Dictionary<string, UserDataModel.SubscriptionModel>();

    public Dictionary<string, DateTime> CompletedImages => UserData.CompletedImages != null
        ? UserData.CompletedImages
        : UserData.CompletedImages = new Dictionary<string, DateTime>();

    public Dictionary<string, DateTime> UnlockedMusics => UserData.UnlockedMusics != null
        ? UserData.UnlockedMusics
        : UserData.UnlockedMusics = new Dictionary<string, DateTime>();
    
    public Dictionary<GameEnums.Symboltems, uint> MagicItems => UserData.MagicItems != null
        ? UserData.MagicItems
        : UserData.MagicItems = new Dictionary<GameEnums.Symboltems, uint>();

    public SettingsModel Settings
    {
        get => _settings != null
            ? _settings
            : _settings = new SettingsModel();
        set
        {
            _settings = value;
            SaveSettings(true);
        }
    }

    /// <summary>
    /// The flag is set only in the completion callback, after every table has finished loading.
    /// </summary>
    public void Initialize()
    {
        if (!IsInitialized)
        {
            LoadGameConfig(() =>
            {
                IsInitialized = true;
            });
        }
    }

    /// <summary>
    /// Save methods default to a synchronous write. Reading Images here first creates an empty
    /// model if none is loaded, which is why the check is on its inner map.
    /// </summary>
    public void SaveImages(bool async = false)
    {
        if (Images.Images != null)
        {
            SaveObject(ImagesModel.FileName, Images, async);
        }
    }

    public void SaveCategories(bool async = false)
    {
        if (Categories.Categories != null)
        {
            // Rebuilds the map in descending Priority order before writing; for example,
            // priorities 1, 5, 3 are stored as 5, 3, 1. Entries with equal priority keep their
            // relative order because OrderByDescending is stable.
            Categories.Categories = Categories.Categories
                .OrderByDescending(i => i.Value.Priority)
                .ToDictionary(i => i.Key, i => i.Value);
            SaveObject(CategoriesModel.FileName, Categories, async);
        }
    }

    public void SaveCollections(bool async = false)
    {
        if (Collections.Collections != null)
        {
            Collections.Collections = Collections.Collections
                .OrderByDescending(i => i.Value.Priority)
                .ToDictionary(i => i.Key, i => i.Value);
            SaveObject(CollectionsModel.FileName, Collections, async);
        }
    }
    
    public void SaveLocalization(bool async = false)
    {
        if (Localization.Localization != null)
        {
            SaveObject(LocalizationModel.FileName, Localization, async);
        }
    }
    
    /// <summary>
    /// Guards on Subscriptions rather than on the whole object, because the getter always creates
    /// UserData, so UserData itself is never null here.
    /// </summary>
    public void SaveUserData(bool async = false)
    {
        if (UserData.Subscriptions != null)
        {
            SaveObject(UserDataModel.FileName, UserData, async);
        }
    }
    
    public void SavePaidItems(bool async = false)
    {
        if (PaidItems.Items != null)
        {
            SaveObject(PaidItemsModel.FileName, PaidItems, async);
        }
    }
    
    public void SaveMusics(bool async = false)
    {
        if (Musics.Items != null)
        {
            SaveObject(MusicsModel.FileName, Musics, async);
        }
    }

    /// <summary>
    /// Checks the field instead of the property, so nothing is written when versions were never
    /// loaded or assigned; reading Versions would have created an empty model.
    /// </summary>
    public void SaveVersions(bool async = false)
    {
        if (_versions != null)
        {
            SaveObject(VersionsModel.FileName, Versions, async);
        }
    }

    public void SaveOurGames(bool async = false)
    {
        if (OurGames.Items != null)
        {
            SaveObject(OurGamesModel.FileName, OurGames, async);
        }
    }
    
    public void SaveServers(bool async = false)
    {
        if (Servers.Servers != null)
        {
            SaveObject(ServersModel.FileName, Servers, async);
        }
    }
    
    /// <summary>
    /// Uses the same field check as SaveVersions, so an unloaded settings table is not saved.
    /// </summary>
    public void SaveSettings(bool async = false)
    {
        if (_settings != null)
        {
            SaveObject(SettingsModel.FileName, Settings, async);
        }
    }
    
    public void SaveEvents(bool async = false)
    {
        if (Events.Events != null)
        {
            SaveObject(EventsModel.FileName, Events, async);
        }
    }
    
    /// <summary>
    /// When async is true, the write runs as a fire-and-forget worker task. The sync path blocks
    /// the caller until the file is written or the error is logged.
    /// </summary>
    private void SaveObject(string path, object obj, bool async = false)
    {
        if (async)
        {
            SaveAsync(path, obj);
        }
        else
        {
            SaveSync(path, obj);
        }
    }
    
    private void SaveSync(string path, object obj)
    {
        path = GetLocalPath(path, false);
        WriteFile(path, obj);
    }

    /// <summary>
    /// The path is built on the calling thread before the write moves to a worker task. The task is
    /// not awaited, so failures surface only through WriteFile's logging.
    /// </summary>
    private void SaveAsync(string path, object obj)
    {
        path = GetLocalPath(path, false);
        Task.Run(() =>
        {
            WriteFile(path, obj);
        });
    }

    #region Load

    public void LoadGameConfig(Action callback = null)
    {
        _coroutineManager.StartCoroutine(LoadGameConfigCoroutine(callback));
    }

    /// <summary>
    /// Each load adds one to coroutinesCount before its coroutine starts, and its callback
    /// subtracts one, so the count cannot reach zero until all twelve loaders have reported. A
    /// loader that finds no file passes null, which leaves that field null for the lazy getters to
    /// fill.
    /// </summary>
    private IEnumerator LoadGameConfigCoroutine(Action callback = null)
    {
        int coroutinesCount = 0;

        coroutinesCount++;
        _coroutineManager.StartCoroutine(LoadAsync<UserDataModel>(UserDataModel.FileName, result =>
        {
            _userData = result;
            coroutinesCount--;
        }));
        
        coroutinesCount++;
        _coroutineManager.StartCoroutine(LoadAsync<VersionsModel>(VersionsModel.FileName, result =>
        {
            _versions = result;
            coroutinesCount--;
        }));
        
        coroutinesCount++;
        _coroutineManager.StartCoroutine(LoadAsync<ImagesModel>(ImagesModel.FileName, result =>
        {
            _images = result;
            coroutinesCount--;
        }));
        
        coroutinesCount++;
        _coroutineManager.StartCoroutine(LoadAsync<CategoriesModel>(CategoriesModel.FileName, result =>
        {
            _categories = result;
            coroutinesCount--;
        }));
        
        coroutinesCount++;
        _coroutineManager.StartCoroutine(LoadAsync<CollectionsModel>(CollectionsModel.FileName, result =>
        {
            _collections = result;
            coroutinesCount--;
        }));

        coroutinesCount++;
        _coroutineManager.StartCoroutine(LoadAsync<LocalizationModel>(LocalizationModel.FileName, result =>
        {
            _localization = result;
            coroutinesCount--;
        }));
        
        coroutinesCount++;
        _coroutineManager.StartCoroutine(LoadAsync<PaidItemsModel>(PaidItemsModel.FileName, result =>
        {
            _paidItems = result;
            coroutinesCount--;
        }));

        coroutinesCount++;
        _coroutineManager.StartCoroutine(LoadAsync<MusicsModel>(MusicsModel.FileName, result =>
        {
            _musics = result;
            coroutinesCount--;
        }));
        
        coroutinesCount++;
        _coroutineManager.StartCoroutine(LoadAsync<SettingsModel>(SettingsModel.FileName, result =>
        {
            _settings = result;
            coroutinesCount--;
        }));
        
        coroutinesCount++;
        _coroutineManager.StartCoroutine(LoadAsync<OurGamesModel>(OurGamesModel.FileName, result =>
        {
            _ourGames = result;
            coroutinesCount--;
        }));

        coroutinesCount++;
        _coroutineManager.StartCoroutine(LoadAsync<ServersModel>(ServersModel.FileName, result =>
        {
            _servers = result;
            coroutinesCount--;
        }));
        
        coroutinesCount++;
        _coroutineManager.StartCoroutine(LoadAsync<EventsModel>(EventsModel.FileName, result =>
        {
            _events = result;
            coroutinesCount--;
        }));

        // Checked once per frame. The callback, which Initialize uses to set IsInitialized, runs
        // only after every decrement has happened.
        yield return new WaitUntil(() => coroutinesCount <= 0);

        callback?.Invoke();
    }
    
    /// <summary>
    /// Tries the binary format first on a worker task. If that produced null and the file exists,
    /// it reads the same file as text through WWW and parses it as JSON. Errors from the binary
    /// read are logged rather than thrown, and the callback receives null when neither format
    /// yields an object.
    /// </summary>
    private IEnumerator LoadAsync<T>(string path, Action<T> callback)
    {
        var localPath = GetLocalPath(path);
        var obj = default(T);

        var task = Task.Run(() =>
        {
            try
            {
                lock (_objectForLockRead)
                {
                    // FileMode.Open throws when the file is missing; the catch turns that into a
                    // logged error and a null result.
                    using (Stream stream = File.Open(localPath, FileMode.Open))
                    {
                        BinaryFormatter bformatter = new BinaryFormatter();
                        obj = (T) bformatter.Deserialize(stream);
                        stream.Close();
                    }
                }
            }
            catch (Exception e)
            {
                DebugManager.LogError(e);
            }
        });
        
        // Polls each frame, so the coroutine waits without blocking Unity's main thread.
        yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted);

        var objectOnDevice = obj;
        
        if (objectOnDevice == null && File.Exists(localPath))
        {
            using (var reader = new WWW("file:///" + localPath))
            {
                yield return new WaitUntil(() => reader.isDone);
                objectOnDevice = JsonParser.Instance.ParseObject<T>(reader.text, true);
            }
        }

        callback?.Invoke(objectOnDevice);
    }

    #endregion

    /// <summary>
    /// Serializes obj into path.new, then swaps it over path and keeps the previous file as
    /// path.old. When no file exists yet, the new one is simply moved into place.
    /// </summary>
    private void WriteFile(string path, object obj)
    {
        // Saves also run on worker tasks: a save of a file being written waits for that write,
        // then writes its newer state.
        lock (_savedItems)
        {
            // Loops because PulseAll wakes every waiter. Each waiter rechecks the set, so only one
            // of several writes waiting on the same path claims it.
            while (_savedItems.Contains(path))
            {
                System.Threading.Monitor.Wait(_savedItems);
            }

            _savedItems.Add(path);
        }

        try
        {
            using (Stream stream = File.Open(path + ".new", FileMode.Create))
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(stream, obj);
                stream.Close();
            }

            // The old file at path is untouched until this swap, so an interrupted write leaves
            // partial data only in path.new.
            if (File.Exists(path) && File.Exists(path + ".new"))
            {
                File.Replace(path + ".new", path, path + ".old");
            }
            else if (File.Exists(path + ".new"))
            {
                File.Move(path + ".new", path);
            }
        }
        catch (Exception e)
        {
            DebugManager.LogError(e);
        }
        finally
        {
            // Runs even after an exception, so a failed write never leaves the path marked and its
            // waiters blocked.
            lock (_savedItems)
            {
                _savedItems.Remove(path);
                System.Threading.Monitor.PulseAll(_savedItems);
            }
        }
    }
    
    private static string GetLocalPath(string path, bool streamingPath = false)
    {
        var directory = Path.Combine(streamingPath
            ? Application.streamingAssetsPath
            : Application.persistentDataPath, "data");
        
        if (!streamingPath && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        
        return Path.Combine(directory, path);
    }

    /// <summary>
    /// Zenject calls this during teardown. User data is saved synchronously so the write finishes
    /// before disposal continues.
    /// </summary>
    public void LateDispose()
    {
        SaveUserData();
    }
}
