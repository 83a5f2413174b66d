/*
 * Shows an image preview that the user can unlock by watching a rewarded ad or by subscribing
 * through the injected UIPaidBanner. Either OpenBanner overload checks for a connection first;
 * with none, it shows a popup and calls closeCallback at once. The ImageModel overload loads the
 * picture from a file through the SetImage chain and hides the ad banner. Opening starts a
 * five-second countdown that hides the close button, and closing stops it and clears the close
 * callback. _callback goes to the rewarded ad and is run directly after a successful subscription.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;

public class UIPremiumImageBanner : UIScrollSnapBanner
{
    public const string PrefabName = "UIPremiumImageBanner";

    [SerializeField]
    private RawImage _rawImage;
    [SerializeField]
    private Text _titleText;
    [SerializeField]
    private Button _rewardAdsButton;
    [SerializeField]
    private Button _subscriptionButton;
    [SerializeField]
    private Text _timerText;
    [SerializeField]
    private MaskableGraphic _backgroundImage;
    [SerializeField]
    private UIImageColorTween _backgroundTweener;
    [SerializeField]
    private ScrollSnapBase _rewardedScrollSnap;

    [Inject]
    protected AdsManager _adsManager;
    [Inject]
    protected UIPaidBanner _banner;
    [Inject]
    protected SuperBlurFast _blur;
    [Inject]
    protected GameConfig _gameConfig;
    [Inject]
    protected RuntimeGameConfig _runtimeGameConfig;
    [Inject]
    protected FileManager _fileManager;
    [Inject]
    protected NativePopupManager _nativePopupManager;
    [InjectOptional]
    protected TutorialManager _tutorialManager;


    protected Coroutine _timerCoroutine;

    protected Action _callback;
    protected Action _closeCallback;

    private string _imageId;
    private bool _hasBanner;

    protected override void Awake()
    {
        base.Awake();

        _rewardAdsButton.onClick.AddListener(OnRewardAdsClick);
        _subscriptionButton.onClick.AddListener(OnSubscriptionClick);
        _onOpenedBanner.AddListener(OnOpenBanner);
        _onClosedBanner.AddListener(OnCloseBanner);
        _rewardedScrollSnap.OnSelectionChangeEndEvent.AddListener(OnRewardSelectionChangeEndEvent);
    }

    public void OpenBanner(string imageId, Texture texture, Action callback, Action closeCallback = null)
    {
        if (CheckInternet())
        {
            _imageId = imageId;

            _callback = callback;
            _closeCallback = closeCallback;
            _rawImage.texture = texture;

            base.OpenBanner();
        }
        else
        {
            if (closeCallback != null)
            {
                closeCallback();
            }
        }
    }

    public void OpenBanner(string imageId, ImageModel imageItem, Action callback, Action closeCallback = null)
    {
        if (CheckInternet())
        {
            _imageId = imageId;

            _callback = callback;
            _closeCallback = closeCallback;
            LoadScreenshot(imageId, imageItem);

            base.OpenBanner();
            _hasBanner = true;
            _adsManager.HideBanner();
        }
        else
        {
            if (closeCallback != null)
            {
                closeCallback();
            }
        }
    }

    private bool CheckInternet()
    {
        if (InternetManager.CheckInternetConnection())
        {
            return true;
        }
        else
        {
            _nativePopupManager.ShowPopup(GameEnums.LocalizationKey.NommanetNoConnectionTitle, GameEnums.LocalizationKey.NommanetNoConnectionInfo, null, null);
            return false;
        }
    }

    private void LoadScreenshot(string imageKey, ImageModel imageItem)
    {
        // The flag is true when the key has an entry in the progress images; a null Images map
        // counts as false.
        _fileManager.LoadScreenshotFile(imageItem.Image, _runtimeGameConfig.ProgressImages.Images != null && _runtimeGameConfig.ProgressImages.Images.ContainsKey(imageKey), SetImage);
    }

    /// <summary>
    /// Picks the user-screenshot format and resolution when the flag is true and the default ones
    /// otherwise; the resulting texture lands in SetImage(Texture2D).
    /// </summary>
    protected virtual void SetImage(byte[] bytes, bool userScreenshot)
    {
        if (userScreenshot)
        {
            SetImage(bytes, _gameConfig.ScreenshotsImageFormat, _gameConfig.UserScreenshotsResolution);
        }
        else
        {
            SetImage(bytes, _gameConfig.ScreenshotsDefaultImageFormat, _gameConfig.ScreenshotsResolution);
        }
    }

    protected virtual void SetImage(byte[] bytes, TextureFormat format, int[] size)
    {
        _fileManager.LoadTextureFromBytes(bytes, format, size, SetImage);
    }

    protected virtual void SetImage(Texture2D texture)
    {
        _rawImage.texture = texture;
    }

    /// <summary>
    /// Empty and without a base call, so nothing is done here on a purchase event.
    /// </summary>
    protected override void OnBuySubscription(GameEnums.PaymentKeys key)
    {

    }

    /// <summary>
    /// While the countdown runs, the close request is refused and re-registered with the
    /// back-button manager, so the banner stays open. Once the timer has ended, the close callback
    /// runs once before the base close.
    /// </summary>
    protected override void OnCloseClick()
    {
        if (_timerCoroutine != null)
        {
            _backButtonManager.AddAction(OnCloseClick, _backObject, 1);
            return;
        }
        else
        {
            if (_closeCallback != null)
            {
                _closeCallback();
                _closeCallback = null;
            }
            base.OnCloseClick();
        }
    }

    protected void OnRewardAdsClick()
    {
        AudioManager.Instance.PlayOneShot(GameEnums.Sounds.CloseSound);
        // Both callbacks go to the ad manager and the banner closes right away. Without a rewarded
        // ad available, the rewarded scroll is sent back to the opened page.
        if (_adsManager.CanRewardAd())
        {
            AnalyticsManager.LogRewardedImage(_imageId);
            _adsManager.PlayRewardAd(_callback, _closeCallback);
            CloseBanner();
        }
        else
        {
            _rewardedScrollSnap.ChangePage(_openedPage);
        }
    }

    protected void OnSubscriptionClick()
    {
        AudioManager.Instance.PlayOneShot(GameEnums.Sounds.CloseSound);
        // The main scroll moves to page 2 while the paid banner is open. A purchase runs _callback
        // once and closes this banner; a plain close scrolls back to the opened page.
        _scrollSnap.ChangePage(2);
        _banner.OpenBanner((result) =>
        {
            if (result)
            {
                if (_callback != null)
                {
                    _callback();
                    _callback = null;
                }
                CloseBanner();
            }
            else
            {
                _scrollSnap.ChangePage(_openedPage);
            }
        });
    }

    protected void OnOpenBanner()
    {
        _blur.ActivateOnlyRaw();
        _backgroundTweener.Play(true, _coroutineManager);
        // The background catches raycasts only while the banner is open.
        _backgroundImage.raycastTarget = true;
        _timerCoroutine = _coroutineManager.StartCoroutine(TimerCoroutine(5));
    }

    protected void OnCloseBanner()
    {
        _closeCallback = null;
        _backgroundTweener.Play(false, _coroutineManager);
        _backgroundImage.raycastTarget = false;
        _blur.DeactivateOnlyRaw();
        // Stopping the countdown here keeps it from turning the close button back on after
        // closing, and clearing the handle lets the next OnCloseClick go through.
        if (_timerCoroutine != null)
        {
            _coroutineManager.StopCoroutine(_timerCoroutine);
            _timerCoroutine = null;
        }
        // _hasBanner is set only by the ImageModel overload, which hid the ad banner; closing shows
        // it again where the viewer shows it: in the picture, outside the tutorial, without a
        // subscription.
        if(_hasBanner)
        {
            _hasBanner = false;
            if (_tutorialManager != null && !TutorialManager.Activate && !_iapManager.HasSubscription())
            {
                _adsManager.ShowBanner();
            }
        }
    }

    /// <summary>
    /// For time 5 the label reads 5, 4, 3, 2 and 1 for one second each. Then the close button
    /// returns and the handle is cleared, so OnCloseClick stops refusing.
    /// </summary>
    protected virtual IEnumerator TimerCoroutine(float time)
    {
        _closeButton.gameObject.SetActive(false);
        _timerText.transform.parent.gameObject.SetActive(true);
        while (time > 0)
        {
            _timerText.text = Mathf.RoundToInt(time).ToString();
            yield return new WaitForSeconds(1);
            time--;
        }

        _closeButton.gameObject.SetActive(true);
        _timerText.transform.parent.gameObject.SetActive(false);
        _timerCoroutine = null;
    }

    protected virtual void OnRewardSelectionChangeEndEvent(int page)
    {
        // Any settle on page 1 of the rewarded scroll is sent back to page 0.
        if (page == 1)
        {
            _rewardedScrollSnap.ChangePage(0);
        }
    }
}
