/*
 * Wraps the Appodeal SDK for banner, interstitial and rewarded-video ads, and is also the SDK's
 * listener for all three ad types. Zenject calls Initialize, which configures and starts the SDK
 * unless the player has a subscription. Game code then calls PlayAd, PlayRewardAd or ShowBanner,
 * and the results come back through the on... callbacks. Rewarded videos keep state between calls:
 * PlayRewardAd stores the reward and cancel actions, onRewardedVideoFinished sets a flag, and the
 * close callback uses that flag to pick which action runs. In debug builds no ads are shown, and
 * callbacks run at once.
 */
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;
using System.Collections;
using UnityEngine;
using Zenject;

public class AdsManager : MonoBehaviour, IInitializable, System.IDisposable, IBannerAdListener, IInterstitialAdListener, IRewardedVideoAdListener
{
    public const string PrefabName = "UIAdsManager";

    /// <summary>
    /// Set by Initialize, so it stays null until Zenject has initialized an instance.
    /// </summary>
    private static AdsManager _instance;
    public static AdsManager Instance
    {
        get { return _instance; }
    }

    [SerializeField]
    private Canvas _canvas;

    [Inject]
    private GameConfig _gameConfig;
    [Inject]
    private IAPManager _iapManager;
    [Inject]
    protected CoroutineManager _coroutineManager;
    [Inject]
    private OnRewardedVideoLoadedSignal _onRewardedVideoLoadedSignal;
    [Inject]
    protected OnRewardedVideoShowSignal _onRewardedVideoShowSignal;

    [InjectOptional]
    private ScreenManager _screenManager;

    /// <summary>
    /// Stored by PlayRewardAd and run from onRewardedVideoClosed; they stay in place until the next
    /// PlayRewardAd call replaces them.
    /// </summary>
    private System.Action _rewardCallback;
    private System.Action _rewardCancelCallback;
    /// <summary>
    /// Set by PlayAd(callback) and cleared after it runs once, either from onInterstitialShown or
    /// at once when no interstitial can be shown.
    /// </summary>
    private System.Action _interCallback;

    /// <summary>
    /// Handle of the five-second watchdog that starts when a rewarded video is requested.
    /// </summary>
    private Coroutine _waitingRewardVideo;

    private bool _isInitialize;
    /// <summary>
    /// Set by onRewardedVideoFinished, then read and reset by the close handler, so the reward
    /// depends on the SDK reporting completion before the video closes.
    /// </summary>
    private bool _onRewardedVideoFinished;


    public void Initialize()
    {
        // The instance is claimed whenever SDK setup has not happened yet, so a later call checks
        // the subscription again.
        if (_instance == null || !_isInitialize)
        {
            _instance = this;

            // With an active subscription, no ad type is initialized and _isInitialize stays
            // false.
            if (!_isInitialize && !_iapManager.HasSubscription())
            {
                _isInitialize = true;

                // Debug builds put the SDK in test mode with verbose logging.
                if (DebugModeManager.isDebugBuild)
                {
                    Appodeal.setTesting(true);
                    Appodeal.setLogLevel(Appodeal.LogLevel.Verbose);
                }

                Appodeal.disableLocationPermissionCheck();
                Appodeal.disableWriteExternalStoragePermissionCheck();
                Appodeal.muteVideosIfCallsMuted(true);
                Appodeal.setTabletBanners(DisplayInfo.IsTablet);
                Appodeal.setBannerBackground(true);
                Appodeal.setSmartBanners(false);

                // All three ad types are started in one bit mask, and the listeners are registered
                // after that.
                Appodeal.initialize(_gameConfig.AppodealAndroidAppKey,
                    Appodeal.INTERSTITIAL | Appodeal.BANNER | Appodeal.REWARDED_VIDEO);
                Appodeal.setBannerCallbacks(this);
                Appodeal.setInterstitialCallbacks(this);
                Appodeal.setRewardedVideoCallbacks(this);
            }
        }
    }

    public void Dispose()
    {
        // Hides the banner when the container disposes this object.
        HideBanner();
    }

    public void PlayAd()
    {
        DebugManager.Log("PlayAd: " + Appodeal.INTERSTITIAL);

        // Debug builds skip the interstitial entirely.
        if (DebugModeManager.isDebugBuild)
        {
            return;
        }

        if (!ShowInterstitial())
        {
            DebugManager.LogWarning("ShowInterstitial");
        }
    }

    public void PlayAd(System.Action callback)
    {
        DebugManager.Log("PlayAd: " + Appodeal.INTERSTITIAL);

        // In debug builds the callback runs at once, so callers carry on as if the ad had played.
        if (DebugModeManager.isDebugBuild)
        {
            callback();
            return;
        }

        // Stored before showing because onInterstitialShown runs it; if nothing can be shown, it
        // runs here and is cleared, so the caller still continues.
        _interCallback = callback;
        if (!ShowInterstitial())
        {
            DebugManager.LogWarning("ShowInterstitial");
            _interCallback();
            _interCallback = null;
        }
    }

    public bool CanRewardAd()
    {
        // Reports true in debug builds so reward buttons stay usable without the SDK.
        if (DebugModeManager.isDebugBuild)
        {
            return true;
        }
        // Both checks use the device-specific rewarded placement from GetPlacement.
        return Appodeal.isLoaded(Appodeal.REWARDED_VIDEO) && Appodeal.canShow(Appodeal.REWARDED_VIDEO, GetPlacement(Appodeal.REWARDED_VIDEO));
    }

    public void PlayRewardAd(System.Action rewardCallback, System.Action cancelCallback = null)
    {
        DebugManager.Log("PlayRewardAd: " + Appodeal.REWARDED_VIDEO);

        _rewardCallback = rewardCallback;
        _rewardCancelCallback = cancelCallback;
        // Debug builds grant the reward at once; the cancel callback is never called on this path.
        if (DebugModeManager.isDebugBuild)
        {
            _rewardCallback();
            return;
        }

        // If no video can be shown, ShowRewardedVideo does nothing and neither callback runs.
        ShowRewardedVideo();
    }

    public void ShowRewardedVideo()
    {
        if (CanRewardAd())
        {
            System.Action show = () =>
            {
                // The canvas stays enabled while the video plays, and OnRewardedVideoHide disables
                // it again.
                _canvas.enabled = true;
                Appodeal.show(Appodeal.REWARDED_VIDEO, GetPlacement(Appodeal.REWARDED_VIDEO));
                // If onRewardedVideoShown does not arrive within five seconds,
                // WaitingRewardVideoCoroutine hides the video and restores the screen.
                _waitingRewardVideo = _coroutineManager.StartCoroutine(WaitingRewardVideoCoroutine());
            };
            // The ScreenManager is optional: without one the orientation is left as it is.
            if (_screenManager != null)
            {
                _screenManager.SupportAllOrientation(show);
            }
            else
            {
                show();
            }
        }
    }

    public bool ShowInterstitial()
    {
        // Shows only when an interstitial is loaded and the placement allows it; the return value
        // tells PlayAd whether to wait for onInterstitialShown.
        if (Appodeal.isLoaded(Appodeal.INTERSTITIAL) && Appodeal.canShow(Appodeal.INTERSTITIAL, GetPlacement(Appodeal.INTERSTITIAL)))
        {
            Appodeal.show(Appodeal.INTERSTITIAL, GetPlacement(Appodeal.INTERSTITIAL));
            return true;
        }
        return false;
    }

    public void ShowBanner()
    {
        if (DebugModeManager.isDebugBuild)
        {
            return;
        }
        Appodeal.show(Appodeal.BANNER, GetPlacement(Appodeal.BANNER));
    }

    private string GetPlacement(int id)
    {
        // Each ad type maps to a phone or tablet placement name in the config, chosen by
        // DisplayInfo.IsPhone; for example, on a tablet REWARDED_VIDEO reads
        // Placements[Rewarded_tablet].
        switch (id)
        {
            case Appodeal.BANNER:
                return _gameConfig.Placements[DisplayInfo.IsPhone ? GameEnums.Placements.Banner_phone : GameEnums.Placements.Banner_tablet];
            case Appodeal.INTERSTITIAL:
                return _gameConfig.Placements[DisplayInfo.IsPhone ? GameEnums.Placements.InterTap_phone : GameEnums.Placements.InterTap_tablet];
            case Appodeal.REWARDED_VIDEO:
                return _gameConfig.Placements[DisplayInfo.IsPhone ? GameEnums.Placements.Rewarded_phone : GameEnums.Placements.Rewarded_tablet];
            default:
                return string.Empty;
        }
    }

    public void HideBanner()
    {
        // Both the banner and the banner view are hidden.
        Appodeal.hide(Appodeal.BANNER);
        Appodeal.hideBannerView();
    }

    #region Banner callback handlers

    public void onBannerLoaded(bool isPrecache)
    {
        DebugManager.Log("onBannerLoaded: " + isPrecache);
    }

    public void onBannerLoaded()
    {
        DebugManager.Log("onBannerLoaded");
    }

    public void onBannerFailedToLoad()
    {
        DebugManager.Log("onBannerFailedToLoad");
    }

    public void onBannerShown()
    {
        DebugManager.Log("onBannerShown");
    }

    public void onBannerClicked()
    {
        AnalyticsManager.LogBannerAdClick();
        DebugManager.Log("onBannerClicked");
    }

    #endregion

    #region Rewarded Video callback handlers

    public void onRewardedVideoLoaded(bool precache)
    {
        // Tells subscribers that a rewarded video is ready.
        _onRewardedVideoLoadedSignal.Fire();
        DebugManager.Log("onRewardedVideoLoaded: " + precache);
    }

    public void onRewardedVideoFailedToLoad()
    {
        DebugManager.Log("onRewardedVideoFailedToLoad");
    }

    private IEnumerator WaitingRewardVideoCoroutine()
    {
        // onRewardedVideoShown stops this coroutine, so reaching the line after the wait means the
        // video never started.
        yield return new WaitForSeconds(5);

        DebugManager.Log("Rewarded video not loaded");

        Appodeal.hide(Appodeal.REWARDED_VIDEO);
        // Restores the canvas and audio without a callback, so neither the reward nor the cancel
        // action runs.
        OnRewardedVideoHide();
    }

    public void onRewardedVideoShown()
    {
        // Stops the watchdog so it cannot hide a video that did start.
        if (_waitingRewardVideo != null)
        {
            _coroutineManager.StopCoroutine(_waitingRewardVideo);
        }

        // Game audio is paused here and resumed by OnRewardedVideoHide.
        AudioManager.Instance.Pause();
        _onRewardedVideoShowSignal.Fire();

        AnalyticsManager.LogRewardedAdShow();
        DebugManager.Log("onRewardedVideoShown");
    }

    public void onRewardedVideoClosed(bool finished)
    {
        // Reward or cancel is chosen from the flag set by onRewardedVideoFinished, and only after
        // orientation and audio are restored.
        OnRewardedVideoHide(() =>
        {
            if (_onRewardedVideoFinished)
            {
                // Reset here so the next video starts as unfinished; after a cancel the flag is
                // already false.
                _onRewardedVideoFinished = false;

                AnalyticsManager.LogRewardedAdSuccess();

                if (_rewardCallback != null)
                {
                    _rewardCallback();
                }
            }
            else if (_rewardCancelCallback != null)
            {
                _rewardCancelCallback();
            }
        });
    }

    /// <summary>
    /// Restoring autorotation comes first; the canvas, audio and callback steps run inside the
    /// ScreenManager continuation, or at once when no ScreenManager is bound.
    /// </summary>
    private void OnRewardedVideoHide(System.Action callback = null)
    {
        System.Action hide = () =>
        {
            if (_canvas != null && _canvas.enabled)
            {
                _canvas.enabled = false;
            }
            AudioManager.Instance.UnPause();

            if (callback != null)
            {
                callback();
            }
        };
        if (_screenManager != null)
        {
            _screenManager.ResetAutorotate(hide);
        }
        else
        {
            hide();
        }
    }

    public void onRewardedVideoFinished(double amount, string name)
    {
        // Only records completion; the reward is paid when the video closes.
        _onRewardedVideoFinished = true;

        DebugManager.Log("onRewardedVideoFinished: amount = " + amount + "; name = " + name);
    }

    #endregion

    #region Interstitial callback handlers

    public void onInterstitialLoaded(bool isPrecache)
    {
        DebugManager.Log("onInterstitialLoaded: " + isPrecache);
    }

    public void onInterstitialFailedToLoad()
    {
        DebugManager.Log("onInterstitialFailedToLoad");
    }

    public void onInterstitialShown()
    {
        AnalyticsManager.LogInterAdShow();
        DebugManager.Log("onInterstitialShown");

        // The stored callback runs when the ad appears, not when it closes.
        if (_interCallback != null)
        {
            _interCallback();
            _interCallback = null;
        }
    }

    public void onInterstitialClosed()
    {
        DebugManager.Log("onInterstitialClosed");
    }

    public void onInterstitialClicked()
    {
        AnalyticsManager.LogInterAdClick();
        DebugManager.Log("onInterstitialClicked");
    }
    #endregion
}
