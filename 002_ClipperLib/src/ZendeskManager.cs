/*
 * Wraps the help-desk SDK. The first instance to initialize becomes a singleton that survives
 * scene loads, configures the SDK with an anonymous identity, and opens the help center or request
 * list, attaching device and user custom fields each time. Update polls hourly for request updates
 * and reports the new count, measured against a baseline, through
 * OnZendeskMessageCountUpdateSignal. Both counts live in user prefs, so they survive restarts, and
 * opening help or requests resets the reported count to 0.
 */
using System;
using System.Collections;
using ZendeskSDK;
using UnityEngine;
using Zenject;

public class ZendeskManager : MonoBehaviour, IInitializable, System.IDisposable
{
    [Inject]
    private GameConfig _gameConfig;
    [Inject]
    private LocalizationManager _localizationManager;
    [Inject]
    private UserPrefsManager _userPrefsManager;
    [Inject]
    private OnZendeskMessageCountUpdateSignal _onZendeskMessageCountUpdateSignal;

    public static int Count { get; private set; }
    private static bool waitFocus;

    /// <summary>
    /// Poll interval in seconds; the first poll is due once Time.time passes 2.
    /// </summary>
    private float _pauseTime = 3600;
    private float _nextTime = 2;

    /// <summary>
    /// Baseline count from the last time the user viewed requests; the reported number is the
    /// current count minus this.
    /// </summary>
    private int _prevMessagesCount
    {
        get { return  _userPrefsManager.GetInt(GameEnums.UserPrefsKeys.ZendeskPrevMessagesCount, 0); }
        set { _userPrefsManager.SetInt(GameEnums.UserPrefsKeys.ZendeskPrevMessagesCount, value); }
    }

    private int _messagesCount
    {
        get { return  _userPrefsManager.GetInt(GameEnums.UserPrefsKeys.ZendeskMessagesCount, 0); }
        set { _userPrefsManager.SetInt(GameEnums.UserPrefsKeys.ZendeskMessagesCount, value); }
    }

    private static ZendeskManager _instance = null;

    public static ZendeskManager Instance
    {
        get
        {
            return _instance;
        }
    }

    public void Initialize()
    {
        // Later instances are ignored; the component stays disabled until the SDK is set up, so
        // Update cannot poll first.
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
            enabled = false;
            Init();
        }
    }

    public void Dispose()
    {
    }

    private void Init()
    {
        ZDKConfig.Initialize(
            gameObject,
            _gameConfig.ZendeskDomain,
            _gameConfig.ZendeskApplicationId,
            _gameConfig.ZendeskClientId);

        ZDKConfig.AuthenticateAnonymousIdentity();


        enabled = true;
    }

    private void OnCountChanged(int count)
    {
        _onZendeskMessageCountUpdateSignal.Fire(count);
    }

    #region EXterior methods
    public void ContactUs()
    {
        // Only the current count is zeroed; the baseline stays, so the next poll still subtracts
        // it.
        _messagesCount = 0;
        OnCountChanged(0);
        SetCustomFields();
        ZDKRequests.ShowRequestList();
    }

    public void OpenHelp()
    {
        // Snapshot before the async fetch; the callback later overwrites both counts with the real
        // number of updated requests, which the hourly poll compares against.
        _prevMessagesCount = _messagesCount;
        OnCountChanged(0);
        waitFocus = true;
        GetUpdatesForDevice((data) =>
        {
            _messagesCount = _prevMessagesCount = (bool)data["hasUpdates"] ? (int)(long)data["updateCount"] : 0;
        });
        SetCustomFields();

        ZDKHelpCenter.ShowHelpCenter(_localizationManager.GetValue(GameEnums.LocalizationKey.Zendesk_FAQId));
    }

    public static void ShowAllRequestStatic()
    {
        Instance.ShowAllRequest();
    }

    private void ShowAllRequest()
    {
        // Takes the same baseline snapshot as OpenHelp, without fetching fresh counts.
        _prevMessagesCount = _messagesCount;
        OnCountChanged(0);
        waitFocus = true;
        SetCustomFields();
        ZDKRequests.ShowRequestList();
    }

    #endregion

    #region Interior Methods

    /// <summary>
    /// On error the callback is never called; only a log line is written.
    /// </summary>
    public void GetUpdatesForDevice(Action<Hashtable> callback)
    {
        ZDKRequestProvider.GetUpdatesForDevice((results, error) =>
        {
            if (error != null)
            {
                DebugManager.Log("GetUpdatesForDevice ERROR: ZDKRequestProvider.GetUpdatesForDevice - " + error.Description);
            }
            else
            {
                DebugManager.Log("GetAllRequestsWithCallBack: ZDKRequestProvider.GetUpdatesForDevice - " + results.Keys.Count);
                callback(results);
            }
        });
    }

    public void GetAllRequests(Action<ArrayList> callback)
    {
        ZDKRequestProvider.GetAllRequests((results, error) =>
        {
            if (error != null)
            {
                DebugManager.Log("GetAllRequests ERROR: ZDKRequestProvider.GetAllRequests - " + error.Description);
            }
            else
            {
                DebugManager.Log("ZendeskSDK.ZDKRequestProvider.GetAllRequests - " + results.Count);
                // The as cast yields null when the results are not an ArrayList.
                callback(results as ArrayList);
            }
        });
    }


    private string GetUserId()
    {
        // Creates a random GUID once and stores it, so the same anonymous id is sent on every
        // later call.
        string userID = _userPrefsManager.GetString(GameEnums.UserPrefsKeys.ZendeskUserId, string.Empty);
        if (string.IsNullOrEmpty(userID))
        {
            userID = Guid.NewGuid().ToString();
            _userPrefsManager.SetString(GameEnums.UserPrefsKeys.ZendeskUserId, userID);
        }

        return userID;
    }

    private void SetCustomFields()
    {
        Hashtable custom_fields = new Hashtable();
        // Keys are the SDK's custom field ids, and every value is sent as a string.
        custom_fields["360005936692"] = GetUserId();

        //360005936732 version device, platfrom
        custom_fields["360005936732"] = Application.version + " Android : " + SystemInfo.operatingSystem;
        //brand
        custom_fields["360005970991"] = SystemInfo.deviceModel;
        //region
        custom_fields["360005971031"] = _localizationManager.GetLocale();
        //connection
        custom_fields["360005971051"] = HelperConnection();
        // The push-service id lookup is isolated, so its failure still lets the other fields be
        // sent.
        try
        {
            custom_fields["360005936632"] = OneSignalUserId;
        }
        catch (Exception error)
        {
            DebugManager.LogError("ZenDeskWrapper SetCustomFields = " + error.Message);
        }

        ZDKConfig.SetCustomFields(custom_fields);
    }

    private void OnZendeskCallback(string results)
    {
        // Drops any response that contains the text null anywhere, not just a null reference.
        if (results != null && !results.Contains("null"))
        {
            DebugManager.Log("OnZendeskCallback = " + results);
            ZDKConfig.CallbackResponse(results);
        }
    }

    void Update()
    {
        // The next poll is scheduled before the async request, so a slow reply does not cause a
        // repeat request on the next frame.
        if (Time.time > _nextTime)
        {
            _nextTime = Time.time + _pauseTime;
            GetUpdatesForDevice(CheckUpdateMessages);
        }
    }

    private void CheckUpdateMessages(Hashtable data)
    {
        try
        {
            // Missing keys or unexpected types throw on the casts and are logged, and a reply
            // without updates fires nothing. Example: with a baseline of 2, an updateCount of 5
            // fires 3.
            bool hasUpdates = (bool)data["hasUpdates"];

            if (hasUpdates)
            {
                long updateCount = (long)data["updateCount"];
                _messagesCount = (int)updateCount;
                OnCountChanged(_messagesCount - _prevMessagesCount);
            }
        }
        catch (Exception error)
        {
            DebugManager.LogError(error);
        }
    }

    static string HelperConnection()
    {
        switch (Application.internetReachability)
        {
            case NetworkReachability.NotReachable:
                return "Not Reachable";
            case NetworkReachability.ReachableViaCarrierDataNetwork:
                return "Mobile";
            case NetworkReachability.ReachableViaLocalAreaNetwork:
                return "WiFi";
            // Any other reachability value is reported as not reachable.
            default:
                return "Not Reachable";
        }
    }

    public static string OneSignalUserId
    {
        get
        {
            var playerState = OneSignal.GetPermissionSubscriptionState();
            // Returns an empty string when the state or its subscription status is missing.
            if (playerState != null && playerState.subscriptionStatus != null)
                return playerState.subscriptionStatus.userId;
            return string.Empty;
        }
    }

    #endregion
}
