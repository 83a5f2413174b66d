/*
 * Sends named game events, with optional parameters, to Facebook, Firebase and AppMetrica. It also
 * keeps selected counters in player prefs so that a configured milestone event fires once. Zenject
 * calls Initialize, which stores the first instance as a static singleton, keeps it across scenes
 * and starts the Facebook SDK; returning from pause runs that start-up again. The many static Log
 * methods build a parameter dictionary and pass it to LogEvent, which sends the event to each
 * backend inside that backend's own try block. Counter updates go through CheckEvent on the
 * singleton, so Initialize must run before the ad callbacks that use it.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using Firebase.Analytics;
using UnityEngine;
using Zenject;
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;

public class AnalyticsManager : MonoBehaviour, IInitializable, IDisposable
{
    public static bool IsApplicationQuit = false;

    /// <summary>
    /// Set by the first Initialize call only; any later instance leaves it untouched.
    /// </summary>
    private static AnalyticsManager _instance;

    /// <summary>
    /// Both injected configs are read by CheckEvent: this one maps counter enums to pref keys, and
    /// the runtime one holds the milestone rules and the first-start time.
    /// </summary>
    [Inject] private GameConfig     _gameConfig;
    [Inject] private RuntimeGameConfig     _runtimeGameConfig;

    /// <summary>
    /// Static and shared by every static logger. It stays false until the SDK reports it is
    /// initialized, and Facebook calls made while it is false are dropped rather than queued.
    /// </summary>
    private static bool _fbInitialized;
    /// <summary>
    /// Window id of the subscription screen last opened or tapped; later cancel, fail and success
    /// events attach it.
    /// </summary>
    private static string _lastSubscriptionWindowId = string.Empty;

    public static AnalyticsManager Instance
    {
        get { return _instance; }
    }

    private static string lastSubscriptionWindowId
    {
        get {
            // A null stored value is turned into an empty string here, so a null window id passed
            // to LogSubscrTapped is later reported as an empty string.
            if (!string.IsNullOrEmpty(_lastSubscriptionWindowId)) {
                return _lastSubscriptionWindowId;
            } else {
                _lastSubscriptionWindowId = string.Empty;
                return _lastSubscriptionWindowId;
            }
        }
        set {
            _lastSubscriptionWindowId = value;
        }
    }

    public void Initialize()
    {
        // Only the first instance becomes the singleton, survives scene loads and starts Facebook;
        // a second call or a second instance does nothing.
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
            
            InitializeFB();
        }
    }

    public void Dispose()
    {
        // Adds whole seconds since the last level load to the avg_time counter; for example, 125.7
        // seconds adds 125.
        CheckEvent(GameEnums.Events.avg_time, (int)Time.timeSinceLevelLoad);
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // Runs only on resume (pauseStatus false), so Facebook is activated again each time the
        // app returns to the foreground.
        if (!pauseStatus)
        {
            InitializeFB();
        }
    }

    private void InitializeFB()
    {
        // Already initialized: mark the SDK ready and report activation at once.
        if (FB.IsInitialized)
        {
            _fbInitialized = true;
            FB.ActivateApp();
        }
        else
        {
            // Cleared until the Init callback runs, so any event logged in between skips Facebook.
            _fbInitialized = false;
            FB.Init(() =>
            {
                _fbInitialized = true;
                FB.ActivateApp();
                // Runs after the ready flag is set, so the init event also reaches Facebook.
                Instance.LogInitializing();
            });
        }
    }

    /// <summary>
    /// Keeps a per-event counter in player prefs, under the string key the config maps eventId to.
    /// A stored negative value means the milestone has already fired, and the counter is then never
    /// touched again. Otherwise value is added. If the runtime rules hold an entry for the key,
    /// that entry's EventId is logged once the total reaches Count within Days of first start, and
    /// -1 is stored. Example with Count 5 and Days 3: the fifth ad shown on day 2 logs the event
    /// and stores -1.
    /// </summary>
    private void CheckEvent(GameEnums.Events eventId, int value)
    {
        // A null config, or an event the config does not list, makes the call do nothing.
        if (_gameConfig != null && _gameConfig.Events.ContainsKey(eventId))
        {
            var eventKey = _gameConfig.Events[eventId];
            var count = UserPrefsManager.GetInt(eventKey);
            if (count >= 0)
            {
                count += value;
                if (_runtimeGameConfig.Events.Events != null && _runtimeGameConfig.Events.Events.ContainsKey(eventKey))
                {
                    var eventModel = _runtimeGameConfig.Events.Events[eventKey];
                    // The first-start time is stamped lazily, on the first counted event, if it
                    // was never set.
                    if (_runtimeGameConfig.UserData.FirstStart <= DateTime.MinValue) {
                        _runtimeGameConfig.UserData.FirstStart = DateTime.UtcNow;
                    }
                    // Whole days since first start, truncated, so 2.9 days counts as 2; past Days
                    // the total keeps growing but never fires.
                    var spanDays = (int)(DateTime.UtcNow - _runtimeGameConfig.UserData.FirstStart).TotalDays;
                    if (spanDays <= eventModel.Days && count >= eventModel.Count) {
                        count = -1;
                        LogEvent(eventModel.EventId);
                    }
                }
                // Written on every counted call, even when no rule matches, so keys without a rule
                // still accumulate.
                UserPrefsManager.SetInt(eventKey, count);
            }
        }
    }
    
    private void LogInitializing()
    {
        LogEvent("initializie");
    }

    public static void LogPurchase(decimal priceAmount, string priceCurrency, string packageName)
    {
        // Only with network reachability and in a non-debug build; if either check fails, the
        // purchase is recorded nowhere, not even in the debug log.
        if (InternetManager.CheckInternetConnection() && !DebugModeManager.isDebugBuild)
        {
            LogFacebookPurchase(priceAmount, priceCurrency, packageName);
            LogFirebasePurchase(priceAmount, priceCurrency, packageName);
        }
    }

    public static void LogSubscrOpened(string windowId)
    {
        // A null or empty windowId logs nothing and keeps the id stored before.
        if (!string.IsNullOrEmpty(windowId)) {
            lastSubscriptionWindowId = windowId;
            var dict = new Dictionary<string, object>();
            dict["window_id"] = lastSubscriptionWindowId;
            LogEvent("Subscr_opened", parameters: dict);
        }
    }

    public static void LogSubscrTapped(string itemId, string windowId)
    {
        // Unlike LogSubscrOpened, this stores windowId without a check, so an empty id here
        // replaces the one that later cancel, fail and success events report.
        lastSubscriptionWindowId = windowId;
        var dict = new Dictionary<string, object>();
        dict["item_id"] = itemId;
        dict["window_id"] = lastSubscriptionWindowId;
        LogEvent("Subscr_tapped", parameters: dict);
    }

    public static void LogSubscrCancel(string itemId)
    {
        var dict = new Dictionary<string, object>();
        // Reports the window id last stored by an open or tap event, not a value passed in.
        dict["window_id"] = lastSubscriptionWindowId;
        dict["item_id"] = itemId;
        LogEvent("Subscr_cancel", parameters: dict);
    }

    public static void LogSubscrFail(string itemId)
    {
        var dict = new Dictionary<string, object>();
        dict["window_id"] = lastSubscriptionWindowId;
        dict["item_id"] = itemId;
        LogEvent("Subscr_fail", parameters: dict);
    }

    public static void LogSubscrSuccess(string itemId)
    {
        var dict = new Dictionary<string, object>();
        dict["window_id"] = lastSubscriptionWindowId;
        dict["item_id"] = itemId;
        LogEvent("Subscr_success", parameters: dict);
    }

    public static void LogBoosterItemSelect(string imageId, string itemId)
    {
        var dict = new Dictionary<string, object>();
        dict["image_id"] = imageId;
		dict["booster_id"] = itemId;
		LogEvent("booster_tapped", parameters: dict);
    }

    // Коллбеки по бустерам 
    public static void LogBoosterItemUse(string imageId, string itemId)
    {
        var dict = new Dictionary<string, object>();
        dict["image_id"] = imageId;
		dict["booster_id"] = itemId;
		LogEvent("booster_used", parameters: dict);
    }

    public static void LogBoosterItemAdd(string imageId, string itemId)
    {
       var dict = new Dictionary<string, object>();
        dict["image_id"] = imageId;
        dict["booster_id"] = itemId;
        LogEvent("booster_add", parameters: dict);
    }

    // Коллбеки по рекламе
    public static void LogInterAdShow()
    {
        LogEvent("inter_shown");
        // Besides logging, this advances the interstitial counter and a combined ad counter
        // through the singleton, so Initialize must have run first.
        Instance.CheckEvent(GameEnums.Events.avg_inter_shown, 1);
        Instance.CheckEvent(GameEnums.Events.avg_ad_shown, 1);
    }

    public static void LogInterAdClick()
    {
        LogEvent("inter_clicked");
    }

    public static void LogBannerAdClick()
    {
        LogEvent("banner_clicked");
    }

    public static void LogRewardedAdShow()
    {
        // Showing a rewarded ad logs an event only; only a success feeds the ad counters.
        LogEvent("reward_shown");
    }

    public static void LogRewardedAdSuccess()
    {
        LogEvent("reward_success");
        Instance.CheckEvent(GameEnums.Events.avg_reward_success, 1);
        // Same combined avg_ad_shown counter as LogInterAdShow, so one milestone can be reached by
        // any mix; for example, three interstitials and two rewards give 5.
        Instance.CheckEvent(GameEnums.Events.avg_ad_shown, 1);
    }

    public static void LogRewardedAdBooster(string imageId, string itemId)
    {
        var dict = new Dictionary<string, object>();
        dict["booster_id"] = itemId;
        dict["image_id"] = imageId;
		LogEvent("rewardBooster_tapped", parameters: dict);
    }

    public static void LogRewardedImage(string imageId)
    {
        var dict = new Dictionary<string, object>();
        dict["image_id"] = imageId;
		LogEvent("rewardImage_tapped", parameters: dict);
    }

    // Раскраски 
    public static void LogTutorialStart(int count)
    {
        var dict = new Dictionary<string, object>();
        dict["count"] = count;
        
        LogEvent("tutor_opened", parameters: dict);
    }

    public static void LogTutorialComplete(float time)
    {
        var dict = new Dictionary<string, object>();
        dict["time"] = time;
        
        LogEvent("tutor_completed", parameters: dict);
    }

    public static void LogTutorialLeave(float time, int steps)
    {
        var dict = new Dictionary<string, object>();
        dict["time"] = time;
        dict["steps"] = steps;
        
        LogEvent("tutor_skipped", parameters: dict);
    }

    public static void LogImageOpened(string imageId)
    {
        var dict = new Dictionary<string, object>();
        dict["image_id"] = imageId;
		
		LogEvent("image_opened", parameters: dict);
    }

    public static void LogColoringStart(string imageId)
    {
        var dict = new Dictionary<string, object>();
        dict["image_id"] = imageId;
		
		LogEvent("coloring_start", parameters: dict);
    }

    public static void LogColoringLeave(string imageId, float time)
    {
        var dict = new Dictionary<string, object>();
        dict["image_id"] = imageId;
        dict["time"] = time;
        // time goes both into the parameters and into Facebook's numeric value for the event;
        // Firebase and AppMetrica get it only as a parameter.
        LogEvent("coloring_session", time, dict);
    }

    public static void LogColoringComplete(string imageId, float time)
    {
        var dict = new Dictionary<string, object>();
        dict["image_id"] = imageId;
        dict["time"] = time;
        // Uses time twice, in the same way as coloring_session.
        LogEvent("coloring_complete", time, dict);
    }

    // Проигрывание музыки
    public static void PlayMusic(string musicId)
    {
        // Only records a music_play event; nothing here plays audio.
        var dict = new Dictionary<string, object>();
        dict["music_id"] = musicId;
        
        LogEvent("music_play", parameters: dict);
    }

    public static void LogUnlockMusic(string musicId)
    {
        var dict = new Dictionary<string, object>();
        dict["music_id"] = musicId;
        
        LogEvent("music_unlock", parameters: dict);
    }

    public static void LogUnlockAllMusicTapped()
    {
        // An empty dictionary, not null, so Firebase receives an empty parameter array and
        // AppMetrica the dictionary overload.
        var dict = new Dictionary<string, object>();
        
        LogEvent("music_unlock_all_tapped", parameters: dict);
    }

    // Просмотр стр. коллекции, категории или избранных раскрасок
    public static void LogShowCollection(string collectionId)
    {
        var dict = new Dictionary<string, object>();
        dict["collection_id"] = collectionId;
        
		LogEvent("collection_opened", parameters: dict);
    }

    public static void LogShowCategory(string categoryId)
    {
        var dict = new Dictionary<string, object>();
        dict["category_id"] = categoryId;
        
		LogEvent("category_opened", parameters: dict);
    }

    public static void LogShowMyWorks()
    {
        var dict = new Dictionary<string, object>();
        
		LogEvent("myWorksScr_opened", parameters: dict);
    }

    public static void LogShowNewImages()
    {
        var dict = new Dictionary<string, object>();
        
		LogEvent("new_images_opened", parameters: dict);
    }

    // Нажатие на блок новоя коллекция, категория или избранные раскраски
    public static void LogShowCollectionClick(string collectionId)
    {
        var dict = new Dictionary<string, object>();
        dict["collection_id"] = collectionId;
        
		LogEvent("collection_tapped", parameters: dict);
    }

    public static void LogShowCategoryClick(string categoryId)
    {
        var dict = new Dictionary<string, object>();
        dict["category_id"] = categoryId;
        
		LogEvent("category_tapped", parameters: dict);
    }

    public static void LogShowMyWorksClick()
    {
        var dict = new Dictionary<string, object>();
        
		LogEvent("myWorksScr_tapped", parameters: dict);
    }

    public static void LogShowNewImagesClick()
    {
        var dict = new Dictionary<string, object>();

		LogEvent("new_images_tapped", parameters: dict);
    }

    // Рестарт раскраски
    public static void LogRestart(string imageId)
    {
        var dict = new Dictionary<string, object>();
        dict["image_id"] = imageId;
        
		LogEvent("redoBtn_tapped", parameters: dict);
    }

    // Поделиться картинкой
    public static void LogSharingClick(string imageId)
    {
        var dict = new Dictionary<string, object>();
        dict["image_id"] = imageId;
        
		LogEvent("shareBtn_tapped", parameters: dict);
    }

    public static void LogSharingOpened(string imageId)
    {
        var dict = new Dictionary<string, object>();
        dict["image_id"] = imageId;
        
		LogEvent("shareScr_opened", parameters: dict);
    }

    // Сохранение нарисованной картинки
    public static void LogSharingSaveClick(string imageId)
    {
        var dict = new Dictionary<string, object>();
        dict["image_id"] = imageId;
        
		LogEvent("SaveBtn_tapped", parameters: dict);
    }

    public static void LogSharingSaveComplete(string imageId)
    {
        var dict = new Dictionary<string, object>();
        dict["image_id"] = imageId;
        
		LogEvent("Save_success", parameters: dict);
    }

    public static void LogSharing(string imageId, string type)
    {
        var dict = new Dictionary<string, object>();
        dict["image_id"] = imageId;
		dict["type"] = type;
		
		LogEvent("sharing", parameters: dict);
    }

    public static void LogSettingsTapped()
    {
        LogEvent("settings_tapped");
    }

    public static void LogSettingsContactUsTapped()
    {
        LogEvent("contactUs_tapped");
    }

    public static void LogSettingsHelpCenterTapped()
    {
        LogEvent("helpCenter_tapped");
    }

    public static void LogSettingsPurchasesRestored()
    {
        LogEvent("purchases_restored_tapped");
    }

    public static void LogSettingsPrivacyTapped()
    {
        LogEvent("privacy_tapped");
    }

    public static void LogSettingsTermsTapped()
    {
        LogEvent("terms_tapped");
    }

    public static void LogSettingsAboutUsTapped()
    {
        LogEvent("aboutUs_tapped");
    }

    public static void LogSettingsSharingApp()
    {
        LogEvent("sharingApp_tapped");
    }

    public static void LogSettingsTutorialTapped()
    {
        LogEvent("tutorial_tapped");
    }

    public static void LogSettingsToggle(string itemId, bool on)
    {
        var dict = new Dictionary<string, object>();
        dict["item_id"] = itemId;
        // The bool reaches Firebase as the text True or False through ToString, while Facebook and
        // AppMetrica receive this same dictionary.
        dict["enable"] = on;
        LogEvent("settings_toggle", parameters: dict);
    }

    // Нажатие на пуш-уведомление
    public static void LogNotificationClick()
    {
        LogEvent("notification_tapped");
    }

    /// <summary>
    /// Debug builds and empty names skip every backend, but the debug log line is still written.
    /// count is passed to Facebook alone.
    /// </summary>
    private static void LogEvent(string eventName, float? count = null, Dictionary<string, object> parameters = null)
    {
        if (!DebugModeManager.isDebugBuild && !string.IsNullOrEmpty(eventName))
        {
            // Each backend catches its own exceptions, so a failure in one still lets the others
            // send.
            LogFacebookEvent(eventName, count, parameters);
            LogFirebaseEvent(eventName, parameters);
            LogAppMetrica(eventName, parameters);
        }
        
        DebugManager.Log("Log event: " + eventName);
    }

    private static void LogFacebookEvent(string eventName, float? count = null, Dictionary<string, object> parameters = null)
    {
        try
        {
            // Dropped, not queued, while the SDK has not finished initializing.
            if(_fbInitialized)
                FB.LogAppEvent(eventName, count, parameters);
        }
        catch (Exception exception)
        {
            DebugManager.LogError(exception);
        }
    }

    private static void LogFirebaseEvent(string eventName, Dictionary<string, object> parameters = null)
    {
        try
        {
            // Null parameters use the overload without parameters.
            if (parameters != null)
            {
                List<Parameter> paramList = new List<Parameter>(parameters.Count);
                foreach (KeyValuePair<string, object> keyValue in parameters)
                {
                    // Null values are skipped and the rest are sent as strings; for example, an
                    // int count of 3 becomes "3".
                    if (keyValue.Value != null)
                    {
                        string parameterName = keyValue.Key;
                        string parameterValue = keyValue.Value.ToString();
                        paramList.Add(new Parameter(parameterName, parameterValue));
                    }
                }

                FirebaseAnalytics.LogEvent(eventName, paramList.ToArray());
            }
            else
            {
                FirebaseAnalytics.LogEvent(eventName);
            }
        }
        catch (Exception exception)
        {
            DebugManager.LogError(exception);
        }
    }

    private static void LogAppMetrica(string eventName, Dictionary<string, object> parameters = null)
    {
        try
        {
            // Receives the dictionary itself rather than strings, unlike the Firebase path.
            if (parameters != null)
                AppMetrica.Instance.ReportEvent(eventName, parameters);
            else
                AppMetrica.Instance.ReportEvent(eventName);
        }
        catch (Exception exception)
        {
            DebugManager.LogError(exception);
        }
    }
    
    private static void LogFacebookPurchase(decimal priceAmount, string priceCurrency, string packageName)
    {
        try
        {
            // Skipped until the SDK is ready; the debug line below is written either way.
            if (_fbInitialized)
            {
                var purchaseParams = new Dictionary<string, object>(3)
                {
                    {"priceAmount", (float) priceAmount},
                    {"priceCurrency", priceCurrency},
                    {"packageName", packageName}
                };
                // The decimal price is narrowed to float, so an amount like 4.99 is sent as the
                // nearest float value.
                FB.LogPurchase((float) priceAmount, priceCurrency, purchaseParams);
            }
        }
        catch (Exception exception)
        {
            DebugManager.LogError(exception);
        }

        DebugManager.Log($"LogFacebookPurchase");
    }

    private static void LogFirebasePurchase(decimal priceAmount, string priceCurrency, string packageName)
    {
        try
        {
            var purchaseParams = new Dictionary<string, object>(3)
            {
                {"priceAmount", (float) priceAmount},
                {"priceCurrency", priceCurrency},
                {"packageName", packageName}
            };
            // Routed through LogFirebaseEvent, so each value becomes a string under
            // in_app_purchase; it bypasses LogEvent, so no AppMetrica event is produced.
            LogFirebaseEvent("in_app_purchase", purchaseParams);
        }
        catch (Exception exception)
        {
            DebugManager.LogError(exception);
        }

        DebugManager.Log($"LogFirebasePurchase");
    }
    
    private static void LogAppMetricaPurchase(decimal priceAmount, string priceCurrency, string packageName)
    {
        try
        {
            var purchaseParams = new Dictionary<string, object>(3)
            {
                {"priceAmount", (float) priceAmount},
                {"priceCurrency", priceCurrency},
                {"packageName", packageName}
            };
            LogAppMetrica("purchase", purchaseParams);
        }
        catch (Exception exception)
        {
            DebugManager.LogError(exception);
        }

        DebugManager.Log($"LogAppMetricaPurchase");
    }
    
    private static void LogAppodealPurchase(decimal priceAmount, string priceCurrency, string packageName)
    {
        try
        {
            Appodeal.trackInAppPurchase(Mathf.RoundToInt((float) priceAmount), priceCurrency);
        }
        catch (Exception exception)
        {
            DebugManager.LogError(exception);
        }

        DebugManager.Log($"LogAppMetricaPurchase");
    }
}
