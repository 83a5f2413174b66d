/*
 * Downloads remote configuration data from a list of game servers and stores it in the injected
 * RuntimeGameConfig. ReadConfigs runs ReadConfigsCoroutine, which first fetches a versions record.
 * It then starts a GetVersions download for each data set whose stored Timestamp is older than the
 * matching version, or for every data set in debug builds. Each download replaces that data set
 * and stamps it with the version. A local counter tracks outstanding downloads, and the coroutine
 * waits for it to reach zero before its callback sets the static Status to Connected. Every
 * request goes through GetValueCoroutine, which builds the URL and hands it to NetworkManager.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Zenject;

public class DatabaseManager
{
    [Inject] private RuntimeGameConfig _runtimeGameConfig;
    [Inject] private GameConfig _gameConfig;
    [Inject] private CoroutineManager _coroutineManager;

    /// <summary>
    /// Static, so every instance shares it. It starts as Connectivity, and the only change here is
    /// ReadConfigs' callback setting it to Connected. That callback runs whether or not the
    /// internet check in ReadConfigsCoroutine passed.
    /// </summary>
    public static GameEnums.DatabaseStatus Status = GameEnums.DatabaseStatus.Connectivity;

    public void ReadConfigs()
    {
        _coroutineManager.StartCoroutine(ReadConfigsCoroutine(() => Status = GameEnums.DatabaseStatus.Connected));
    }

    #region  Versions

    /// <summary>
    /// Starts the coroutine and returns at once, so callers get the result only through the
    /// callback.
    /// </summary>
    public void GetVersions<T>(GameEnums.RemoteConfig config, Action<T, bool> callback = null) where T : class
    {
        _coroutineManager.StartCoroutine(GetVersionsCoroutine(config, callback));
    }

    /// <summary>
    /// Tries the servers in list order with a 10-second timeout each and stops at the first that
    /// yields a non-null deserialized object; that server becomes RuntimeGameConfig.Server. The
    /// bool given to the callback is true when the answering server differs from the one current on
    /// entry. Example: servers [A, B] with A current; A times out, B answers, so the callback gets
    /// (result, true) and Server becomes B. If no server answers, the callback gets (null, false).
    /// </summary>
    public IEnumerator GetVersionsCoroutine<T>(GameEnums.RemoteConfig config, Action<T, bool> callback = null) where T : class
    {
        // An empty server is replaced with the default before it is captured as oldServer, so the
        // changed flag compares against an actual server value.
        if (string.IsNullOrEmpty(RuntimeGameConfig.Server))
        {
            RuntimeGameConfig.Server = _gameConfig.DefaultServer;
        }
        
        var oldServer = RuntimeGameConfig.Server;
        // Guarantees at least one server to try; an empty list would skip the loop and report
        // failure straight away.
        if (_runtimeGameConfig.Servers.Servers == null || _runtimeGameConfig.Servers.Servers.Count == 0)
        {
            _runtimeGameConfig.Servers.Servers = new List<string>() { _gameConfig.DefaultServer };
        }

        var goodResponse = false;
        foreach (var server in _runtimeGameConfig.Servers.Servers)
        {
            // Yielding on each started coroutine makes the servers be tried one after another
            // rather than in parallel.
            yield return _coroutineManager.StartCoroutine(GetValueCoroutine<T>(server, _gameConfig.GetRemoteConfigValue(config, string.Empty), result =>
            {
                if (result != null)
                {
                    if (callback != null)
                    {
                        callback(result, oldServer != server);
                    }

                    goodResponse = true;
                }
            }, 10));

            // goodResponse is set inside the request callback, which runs before the inner
            // coroutine ends, so it is already current here.
            if (goodResponse)
            {
                RuntimeGameConfig.Server = server;
                yield break;
            }
        }

        // Reached only when no server produced a result.
        if (callback != null)
            callback(null, false);
    }

    #endregion

    /// <summary>
    /// Uses the current RuntimeGameConfig.Server as is, with no default-server fallback and no
    /// explicit timeout.
    /// </summary>
    public void GetValue<T>(string method, Action<T> callback) where T : class
    {
        _coroutineManager.StartCoroutine(GetValueCoroutine(RuntimeGameConfig.Server, method, callback));
    }

    public void GetValue<T>(string server, string method, Action<T> callback) where T : class
    {
        _coroutineManager.StartCoroutine(GetValueCoroutine(server, method, callback));
    }

    /// <summary>
    /// The URL is server, ServerApi and method joined by plain concatenation with no separator
    /// added. A timeout of -1, or any value not above zero, keeps the UnityWebRequest default.
    /// </summary>
    public IEnumerator GetValueCoroutine<T>(string server, string method, Action<T> callback, int timeout = -1) where T : class
    {
        yield return _coroutineManager.StartCoroutine(NetworkManager.GetRequestCoroutine(server + _gameConfig.ServerApi + method, callback, timeout));
    }

    /// <summary>
    /// Requests are made only when InternetManager reports a connection; otherwise the callback
    /// runs straight away.
    /// </summary>
    public IEnumerator ReadConfigsCoroutine(Action callback)
    {
        if (InternetManager.CheckInternetConnection())
        {
            var startedCoroutines = 0;

            // The versions record is awaited before anything else because every later comparison
            // reads _runtimeGameConfig.Versions. If it fails, the previously stored Versions stay
            // in use.
            yield return _coroutineManager.StartCoroutine(GetVersionsCoroutine<VersionsModel>(GameEnums.RemoteConfig.db_versions,
            (result, _) =>
            {
                if (result != null)
                {
                    _runtimeGameConfig.Versions = result;
                }
            }));

            // Each data set adds one to the counter, then removes it either in its download
            // callback or at once when no download is needed. GetVersions calls back on failure
            // too (with null), so failed downloads also bring the counter down.
            startedCoroutines++;

            // Example: stored Timestamp 3 and Versions.Servers 5 starts a download; equal values
            // of 5 skip it.
            if (DebugModeManager.isDebugBuild || _runtimeGameConfig.Servers.Timestamp < _runtimeGameConfig.Versions.Servers)
            {
                // GetVersions returns immediately, so the remaining data sets are requested while
                // this one is still running.
                GetVersions<ServersModel>(GameEnums.RemoteConfig.db_servers,
                (result, _) =>
                {
                    if (result != null)
                    {
                        // Stamping the result with its version number is what lets a later run
                        // skip the download while the version is unchanged.
                        result.Timestamp = _runtimeGameConfig.Versions.Servers;
                        // Replacing Servers also changes the server list that later GetVersions
                        // loops iterate over.
                        _runtimeGameConfig.Servers = result;
                    }

                    startedCoroutines--;
                });
            } 
            else
            {
                startedCoroutines--;
            }

            startedCoroutines++;

            if (DebugModeManager.isDebugBuild || _runtimeGameConfig.Categories.Timestamp < _runtimeGameConfig.Versions.Categories)
            {
                GetVersions<CategoriesModel>(GameEnums.RemoteConfig.db_categories,
                (result, _) =>
                {
                    if (result != null)
                    {
                        result.Timestamp = _runtimeGameConfig.Versions.Categories;
                        _runtimeGameConfig.Categories = result;
                    }

                    startedCoroutines--;
                });
            } 
            else
            {
                startedCoroutines--;
            }

            startedCoroutines++;

            if (DebugModeManager.isDebugBuild || _runtimeGameConfig.Collections.Timestamp < _runtimeGameConfig.Versions.Collections)
            {
                GetVersions<CollectionsModel>(GameEnums.RemoteConfig.db_collections,
                (result, _) =>
                {
                    if (result != null)
                    {
                        result.Timestamp = _runtimeGameConfig.Versions.Collections;
                        _runtimeGameConfig.Collections = result;
                    }

                    startedCoroutines--;
                });
            } 
            else
            {
                startedCoroutines--;
            }

            startedCoroutines++;

            if (DebugModeManager.isDebugBuild || _runtimeGameConfig.Localization.Timestamp < _runtimeGameConfig.Versions.Localization)
            {
                GetVersions<LocalizationModel>(GameEnums.RemoteConfig.db_localization,
                (result, _) =>
                {
                    if (result != null)
                    {
                        result.Timestamp = _runtimeGameConfig.Versions.Localization;
                        _runtimeGameConfig.Localization = result;
                    }

                    startedCoroutines--;
                });
            }
            else
            {
                startedCoroutines--;
            }

            startedCoroutines++;

            if (DebugModeManager.isDebugBuild || _runtimeGameConfig.PaidItems.Timestamp < _runtimeGameConfig.Versions.PaidItems)
            {
                GetVersions<PaidItemsModel>(GameEnums.RemoteConfig.db_paid_items,
                (result, _) =>
                {
                    if (result != null)
                    {
                        result.Timestamp = _runtimeGameConfig.Versions.PaidItems;
                        _runtimeGameConfig.PaidItems = result;
                    }

                    startedCoroutines--;
                });
            } else
            {
                startedCoroutines--;
            }

            startedCoroutines++;

            if (DebugModeManager.isDebugBuild || _runtimeGameConfig.Musics.Timestamp < _runtimeGameConfig.Versions.Musics)
            {
                GetVersions<MusicsModel>(GameEnums.RemoteConfig.db_musics,
                (result, _) =>
                {
                    if (result != null)
                    {
                        result.Timestamp = _runtimeGameConfig.Versions.Musics;
                        _runtimeGameConfig.Musics = result;
                    }

                    startedCoroutines--;
                });
            } 
            else
            {
                startedCoroutines--;
            }

            startedCoroutines++;

            if (DebugModeManager.isDebugBuild || _runtimeGameConfig.OurGames.Timestamp < _runtimeGameConfig.Versions.OurGames)
            {
                GetVersions<OurGamesModel>(GameEnums.RemoteConfig.db_our_games,
               (result, _) =>
               {
                   if (result != null)
                   {
                       result.Timestamp = _runtimeGameConfig.Versions.OurGames;
                       _runtimeGameConfig.OurGames = result;
                   }

                   startedCoroutines--;
               });
            }
            else
            {
                startedCoroutines--;
            }

            startedCoroutines++;

            if (DebugModeManager.isDebugBuild || _runtimeGameConfig.Images.Timestamp < _runtimeGameConfig.Versions.Images)
            {
                GetVersions<ImagesModel>(GameEnums.RemoteConfig.db_images,
                (result, _) =>
                {
                    if (result != null)
                    {
                        result.Timestamp = _runtimeGameConfig.Versions.Images;
                        _runtimeGameConfig.Images = result;
                    }

                    startedCoroutines--;
                });
            }
            else
            {
                startedCoroutines--;
            }

            startedCoroutines++;

            if (DebugModeManager.isDebugBuild || _runtimeGameConfig.Events.Timestamp < _runtimeGameConfig.Versions.Events)
            {
                GetVersions<EventsModel>(GameEnums.RemoteConfig.db_events,
                (result, _) =>
                {
                    if (result != null)
                    {
                        result.Timestamp = _runtimeGameConfig.Versions.Events;
                        _runtimeGameConfig.Events = result;
                    }

                    startedCoroutines--;
                });
            }
            else
            {
                startedCoroutines--;
            }

            // Waits with no time limit of its own; each outstanding GetVersions ends only after
            // trying every server with its 10-second timeout.
            yield return new WaitUntil(() => startedCoroutines <= 0);
        }

        // Runs on both the online and offline paths.
        callback();
    }
}
