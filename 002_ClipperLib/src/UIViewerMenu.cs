/*
 * Runs the viewer's top buttons (share, music, back), ties the hardware back action to saving and
 * leaving, and controls the top bar tween and ad banner around sharing. Initialize registers
 * SaveBeforeBack with the back button manager under _backObject, wires the buttons and subscribes
 * four signals that Dispose removes. Leaving follows SaveBeforeBack: data is saved through
 * SaveDataSignal, whose callback fires EndViewerSignal, and LoadPreviousScene then returns to the
 * previous scene, after an ad when there is no subscription and no tutorial. In the tutorial with
 * at most one image it instead loads the menu scene directly if online.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class UIViewerMenu : MonoBehaviour, IInitializable, System.IDisposable
{
    #region Fields
    [SerializeField] private UIRectTransformTweenPositition _topTweener;
    [SerializeField] private Button _shareButton;
    [SerializeField] private Button _musicButton;
    [SerializeField] private Button _backButton;

    // DI
    [Inject] private SceneLoader                _sceneLoader = null;
    [Inject] private UIMusicMenu                _musicMenu = null;
    [Inject] private IAPManager                 _iapManager = null;
    [Inject] private AdsManager                 _adsManager = null;
    [Inject] private BackButtonManager          _backButtonManager = null;
    [Inject] private UserPrefsManager           _userPrefsManager = null;
    [Inject] private RuntimeGameConfig          _runtimeGameConfig = null;
    [Inject] private NativePopupManager         _nativePopupManager = null;

    [Inject] private EndViewerSignal            _endViewerSignal = null;
    [Inject] private ShowSharingMenuSignal      _showSharingMenuSignal = null;
    [Inject] private PlayViewerTweenSignal      _playViewerTweenSignal = null;
    [Inject] private OnSharingZoominSignal      _onSharingZoominSignal = null;
    [Inject] private OnSharingZoomoutSignal     _onSharingZoomoutSignal = null;
    [Inject] private SaveDataSignal             _saveDataSignal = null;
    // DI

    private AssetImage _assetImage;
    #endregion

    #region Properties
    /// <summary>
    /// Looked up with FindObjectOfType on first use and cached afterwards.
    /// </summary>
    private AssetImage AssetImage
    {
        get
        {
            return _assetImage != null ? _assetImage : (_assetImage = FindObjectOfType<AssetImage>());
        }
    }
    #endregion

    #region Functions
    /// <summary>
    /// Key under which this menu's back action is registered, so the back button can run it through
    /// the manager.
    /// </summary>
    protected object _backObject = new object();

    public void Initialize()
    {
        _backButtonManager.AddAction(SaveBeforeBack, _backObject, 1);

        // Multi-touch is enabled while the viewer is active and disabled again in Dispose.
        Input.multiTouchEnabled = true;
        _backButton.onClick.AddListener(OnBackButtonClick);
        _shareButton.onClick.AddListener(() => 
        {
            AnalyticsManager.LogSharingClick(RuntimeGameConfig.ImageItemKey);
            // A finished image opens the sharing menu in CompleteImage status, any other in
            // ShareImage status.
            if (AssetImage.CheckGlobalProgress())
            {
                AudioManager.Instance.PlayOneShot(GameEnums.Sounds.Exiting);
                _showSharingMenuSignal.Fire(UISharingMenu.Status.CompleteImage);
            }
            else
            {
                AudioManager.Instance.PlayOneShot(GameEnums.Sounds.Exiting);
                _showSharingMenuSignal.Fire(UISharingMenu.Status.ShareImage);
            }
        });
        _musicButton.onClick.AddListener(() =>
        {
            AudioManager.Instance.PlayOneShot(GameEnums.Sounds.Button);
            _musicMenu.Open(); 
        });

        _endViewerSignal.Listen(LoadPreviousScene);
        _playViewerTweenSignal.Listen(PlayTopButtonsTween);
        _onSharingZoominSignal.Listen(OnSharingZoomin);
        _onSharingZoomoutSignal.Listen(OnSharingZoomout);
    }
    public void Dispose()
    {
        Input.multiTouchEnabled = false;
        _endViewerSignal.Unlisten(LoadPreviousScene);
        _playViewerTweenSignal.Unlisten(PlayTopButtonsTween);
        _onSharingZoominSignal.Unlisten(OnSharingZoomin);
        _onSharingZoomoutSignal.Unlisten(OnSharingZoomout);
        InitializeManager.OneSignalSetup(false);
    }

    private void OnBackButtonClick()
    {
        AudioManager.Instance.PlayOneShot(GameEnums.Sounds.Button);
        // When the manager holds an action for _backObject it runs it, otherwise SaveBeforeBack is
        // called directly.
        if (_backButtonManager.HasAction(_backObject))
        {
            _backButtonManager.OnClick(_backObject);
        }
        else
        {
            SaveBeforeBack();
        }
    }

    private void PlayTopButtonsTween()
    {
        if (!TutorialManager.Activate)
        {
            // Outside the tutorial shows the top buttons and, without a subscription, the ad
            // banner.
            _topTweener.Play(true);
            if (!_iapManager.HasSubscription())
            {
                _adsManager.ShowBanner();
            }
        }
    }

    private void LoadPreviousScene()
    {
        // Without a subscription and outside the tutorial the previous scene loads only after
        // PlayAd calls back.
        if (!_iapManager.HasSubscription() && !TutorialManager.Activate)
        {
            if (_userPrefsManager.GetBoolean(GameEnums.UserPrefsKeys.ShowInterstitial))
            {
                _adsManager.PlayAd(_sceneLoader.BackToPreviousScene);
            }
            else
            {
                _adsManager.PlayAd(_sceneLoader.BackToPreviousScene);
            }
        }
        else
        {
            _sceneLoader.BackToPreviousScene();
        }
    }

    private void OnSharingZoomin()
    {
        _topTweener.Play(false);
    }

    private void OnSharingZoomout()
    {
        PlayTopButtonsTween();
    }

    public void SaveBeforeBack()
    {
        if(TutorialManager.Activate)
        {
            // In the tutorial with no image list or exactly one image, no data is saved: the menu
            // scene loads if online, otherwise a no-internet popup is shown.
            if(_runtimeGameConfig.Images.Images == null || _runtimeGameConfig.Images.Images.Count == 1)
            {
                if (InternetManager.CheckInternetConnection())
                {
                    _sceneLoader.LoadScene(GameEnums.Scenes.Menu);
                }
                else
                {
                    _nativePopupManager.ShowPopup(GameEnums.LocalizationKey.POPUP_TITLE_NO_INTERNET,
                                                  GameEnums.LocalizationKey.POPUP_NO_INTERNET);
                }
                // Registers SaveBeforeBack again under the same key, without the third argument,
                // before returning early.
                _backButtonManager.AddAction(SaveBeforeBack, _backObject);

                return;
            }
        }

        // Saving comes first; EndViewerSignal fires as the save callback, which runs
        // LoadPreviousScene.
        _saveDataSignal.Fire(_endViewerSignal.Fire);
    }
    #endregion
}
