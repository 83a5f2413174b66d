/*
 * Initialize subscribes to the IAP and Firebase signals, copies the push key into a static field,
 * and starts WaitLoadingConfigs on CoroutineManager; Dispose unsubscribes. Each signal handler
 * only sets its flag, whatever its result, so a failed setup still lets startup continue. The push
 * setup is static and guarded, so it runs at most once per process.
 */
using System.Collections;
using UnityEngine;
using Zenject;

/// <summary>
/// Starts the app: waits for the saved config, the database, Firebase and IAP, then sets up push
/// notifications and opens the home screen or the tutorial.
/// </summary>
public class InitializeManager : IInitializable, System.IDisposable
{
    [Inject]
    private SceneLoader _sceneLoader = null;
    [Inject]
    private RuntimeGameConfig _runtimeGameConfig = null;
    [Inject]
    private GameConfig _gameConfig = null;
    [Inject]
    private DatabaseManager _databaseManager = null;
    [Inject]
    private CoroutineManager _coroutineManager = null;
    [Inject]
    private UISplashScreen _splashScreen = null;
    [Inject]
    private IAPInitializeSignal _iapInitializeSignal;
    [Inject]
    private FirebaseInitializeSignal _firebaseInitializeSignal;

    /// <summary>
    /// Set on any signal, whether it reports success or failure.
    /// </summary>
    private bool _iapInitialize = false;
    private bool _firebaseInitialize = false;

    public void Initialize()
    {
        _iapInitializeSignal.Listen(OnIAPInitialize);
        _firebaseInitializeSignal.Listen(OnFirebaseInitialize);

        // Copied into a static field so the static OneSignalSetup can read it.
        _oneSignalKey = _gameConfig.OneSignalKey;

        Input.multiTouchEnabled = false;

        _coroutineManager.StartCoroutine(WaitLoadingConfigs());
        Application.targetFrameRate = _gameConfig.FrameRate;

        _splashScreen.Show(false);
    }

    public void Dispose()
    {
        _iapInitializeSignal.Unlisten(OnIAPInitialize);
        _firebaseInitializeSignal.Unlisten(OnFirebaseInitialize);
    }

    private void OnIAPInitialize(bool result)
    {
        _iapInitialize = true;
    }

    /// <summary>
    /// Static guard, so any later call returns at once.
    /// </summary>
    static bool _oneSignalInitialized = false;

    static string _oneSignalKey = null;

    public static void OneSignalSetup(bool checkInit = true)
    {
        if(_oneSignalInitialized)
        {
            return;
        }

        _oneSignalInitialized = true;

        PlayerPrefs.SetInt("onesignal", 1);

        OneSignal.StartInit(_oneSignalKey, null).HandleNotificationOpened(HandleNotificationOpened).EndInit();

        // If you want to accept notifications while the app is in focus
        // Set this here to avoid alert dialog from requiring response during game
        OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.Notification;
    }

    private void OnFirebaseInitialize(bool result)
    {
        _firebaseInitialize = true;
    }

    public static void HandleNotificationOpened(OSNotificationOpenedResult result)
    {
        // Each level is null-checked. A notification whose extra data has a "zendesk" key opens
        // the requests view, and every click is logged.
        if(result != null && result.notification != null && result.notification.payload != null && result.notification.payload.additionalData != null && result.notification.payload.additionalData.ContainsKey("zendesk"))
        {
            ZendeskManager.ShowAllRequestStatic();
        }
        AnalyticsManager.LogNotificationClick();
    }

    private IEnumerator WaitLoadingConfigs()
    {
        DatabaseManager.Status = GameEnums.DatabaseStatus.Connectivity;
        // The remote read uses the saved catalogues (the server list among them), so they load first.
        yield return new WaitUntil(() => RuntimeGameConfig.IsInitialized);
        _databaseManager.ReadConfigs();

        // Waits with no time limit until the database reports Connected.
        yield return new WaitWhile(delegate { return DatabaseManager.Status != GameEnums.DatabaseStatus.Connected; });

        // Each wait also ends once 30 seconds have passed since the scene loaded. That time counts
        // from the load, not from this step, so a late step may not wait at all.
        yield return new WaitUntil(delegate { return (_firebaseInitialize || Time.timeSinceLevelLoad > 30); });

        yield return new WaitUntil(delegate { return (_iapInitialize || Time.timeSinceLevelLoad > 30); });

        OneSignalSetup();

        // Home opens only when the tutorial count is above zero and more than one image is loaded.
        // Otherwise the count is raised and the viewer opens the remote tutorial image.
        if(_runtimeGameConfig.UserData.TutorialComplete > 0 && _runtimeGameConfig.Images.Images != null && _runtimeGameConfig.Images.Images.Count > 1)
        {
            _sceneLoader.LoadScene(GameEnums.Scenes.Home);
        }
        else
        {
            _runtimeGameConfig.UserData.TutorialComplete++;
            RuntimeGameConfig.ViewMode = GameEnums.ImageListMode.Tutorial;
            _sceneLoader.LoadViewer(_gameConfig.GetRemoteConfigValue(GameEnums.RemoteConfig.tutorial_image, string.Empty), false);
        }
    }
}
