using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;

/// <summary>
/// Settings panel that slides between a closed page 0 and an open page 1 of a scroll snap. It
/// writes each toggler's changes into the runtime settings, registers a hardware back action while
/// open, and hides two developer actions behind rapid tapping. Zenject calls Initialize and
/// Dispose, while Awake only wires button listeners.
/// </summary>
public class UISettingsMenu : MonoBehaviour, IInitializable, System.IDisposable
{
    /// <summary>
    /// The current page of this scroll snap is the menu's open state: page 1 means open and page 0
    /// means closed.
    /// </summary>
    [SerializeField]
    private ScrollSnapBase _scrollSnap;
    [SerializeField]
    private Toggler _vibrationRightToggler;
    [SerializeField]
    private Toggler _vibrationWrongToggler;
    [SerializeField]
    private Toggler _oneHandToggler;
    [SerializeField]
    private Toggler _soundsToggler;
    [SerializeField]
    private Toggler _musicsToggler;
    [SerializeField]
    private Button _contactUsButton;
    [SerializeField]
    private Button _helpCenterButton;
    /// <summary>
    /// Holds the unread support message count; its parent object is the badge that is shown or
    /// hidden.
    /// </summary>
    [SerializeField]
    private Text _zendeskMessagesCountText;
    [SerializeField]
    private Button _tutorialButton;
    [SerializeField]
    private Button _shareButton;
    [SerializeField]
    private Button _policyButton;
    [SerializeField]
    private Button _restorePurchasesButton;
    [SerializeField]
    private Button _backButton;
    [SerializeField]
    private Button _ourAppsButton;
    [SerializeField]
    private Button _developmentModeButton;
    [SerializeField]
    private Button _clearCache;

    [Inject]
    private GameConfig _gameConfig;
    [Inject]
    private RuntimeGameConfig _runtimeGameConfig;
    [Inject]
    private IAPManager _iapManager;
    [Inject]
    private SceneLoader _sceneLoader;
    [Inject]
    private SuperBlurFast _blur;
    [Inject]
    private BackButtonManager _backButtonManager;
    [Inject]
    private LocalizationManager _localizationManager;
    [Inject]
    private UIOurGamesList _ourGamesList;
    [Inject]
    private CoroutineManager _coroutineManager;
    [Inject]
    private ZendeskManager _zendeskManager;
    [Inject]
    private OnZendeskMessageCountUpdateSignal _onZendeskMessageCountUpdateSignal;

    /// <summary>
    /// Set only by the registered back action, so the slide to page 0 that it starts skips
    /// RemoveAction in OnSelectionPageChanged.
    /// </summary>
    private bool _manualClose;
    /// <summary>
    /// When true, the GameObject stays inactive while the menu is closed: it is hidden one frame
    /// after Start and after each slide to page 0 ends, and reactivated in Open.
    /// </summary>
    [SerializeField]
    protected bool _disableIfClose = true;

    /// <summary>
    /// Identity key under which this menu's back action is registered, checked and removed in the
    /// back button manager.
    /// </summary>
    protected object _backObject = new object();
    /// <summary>
    /// Counts taps per developer button within the current 3-second window. An entry is removed
    /// when the window expires short of 10 taps or when the action runs.
    /// </summary>
    private Dictionary<DevelopmentButton, int> _developmentButtonsClickCount = new Dictionary<DevelopmentButton, int>();
    /// <summary>
    /// Holds at most one running window timer per button, so repeated taps never start extra
    /// timers.
    /// </summary>
    private Dictionary<DevelopmentButton, Coroutine> _developmentButtonsActivatorCoroutine = new Dictionary<DevelopmentButton, Coroutine>();

    /// <summary>
    /// Open and Close use this to ignore requests for the state the menu is already in.
    /// </summary>
    public bool HasClose
    {
        get
        {
            return _scrollSnap.CurrentPage == 1;
        }
    }

    private void Awake()
    {
        _restorePurchasesButton.onClick.AddListener(OnRestorePurchasesClick);
        _contactUsButton.onClick.AddListener(OnContactUsClick);
        _helpCenterButton.onClick.AddListener(OnHelpCenterClick);
        _shareButton.onClick.AddListener(OnShareClick);
        _tutorialButton.onClick.AddListener(OnTutorialClick);
        _ourAppsButton.onClick.AddListener(OnOurAppsButtonClick);
        _policyButton.onClick.AddListener(OnPolicyClick);
        // On devices without vibration, the parent rows of both vibration toggles are hidden.
        if (!VibroWrapper.IsVibroAvailable())
        {
            _vibrationRightToggler.Disable();
            _vibrationWrongToggler.Disable();
        }
        // The panel's back button passes _backObject to the back button manager instead of calling
        // Close itself.
        _backButton.onClick.AddListener(() =>
        {
            AudioManager.Instance.PlayOneShot(GameEnums.Sounds.Button);
            _backButtonManager.OnClick(_backObject);
        });
        _developmentModeButton.onClick.AddListener(() => {
            OnDevelopmentButtonClick(DevelopmentButton.DEBUG_MODE, DevelopmentModeActivate);
        });
        _clearCache.onClick.AddListener(() => {
            OnDevelopmentButtonClick(DevelopmentButton.CLEAR_CACHE, ClearCacheActivate);
        });

        // The page-changed event keeps blur and the back action in step, while the change-end
        // event deactivates the object only after the slide finishes.
        _scrollSnap.OnSelectionPageChangedEvent.AddListener(OnSelectionPageChanged);
        _scrollSnap.OnSelectionChangeEndEvent.AddListener(OnSelectionChangeEnd);
    }

    private IEnumerator Start()
    {
        // Waits one frame after Start before deactivating, so the menu begins hidden and is shown
        // only by Open.
        if (_disableIfClose)
        {
            yield return null;
            gameObject.SetActive(false);
        }
    }

    public void Initialize()
    {
        // Each toggler starts from the stored setting and writes every later change straight into
        // _runtimeGameConfig.Settings. Dispose saves these values.
        _vibrationRightToggler.Initialize(_runtimeGameConfig.Settings.VibrationRight, _coroutineManager, (result) =>
        {
            _runtimeGameConfig.Settings.VibrationRight = result;
        });
        _vibrationWrongToggler.Initialize(_runtimeGameConfig.Settings.VibrationWrong, _coroutineManager, (result) =>
        {
            _runtimeGameConfig.Settings.VibrationWrong = result;
        });
        _oneHandToggler.Initialize(_runtimeGameConfig.Settings.OneHandControl, _coroutineManager, (result) =>
        {
            _runtimeGameConfig.Settings.OneHandControl = result;
        });
        _soundsToggler.Initialize(_runtimeGameConfig.Settings.Sounds, _coroutineManager, (result) =>
        {
            _runtimeGameConfig.Settings.Sounds = result;
        });
        _musicsToggler.Initialize(_runtimeGameConfig.Settings.Musics, _coroutineManager, (result) =>
        {
            _runtimeGameConfig.Settings.Musics = result;
        });

        _ourGamesList.Initialize(_runtimeGameConfig.OurGames.Items, null);
        // The badge subscription is undone in Dispose.
        _onZendeskMessageCountUpdateSignal.Listen(OnZendeskMessageCountUpdate);
    }

    public void Dispose()
    {
        _runtimeGameConfig.SaveSettings(true);
        _onZendeskMessageCountUpdateSignal.Unlisten(OnZendeskMessageCountUpdate);
    }

    private void OnZendeskMessageCountUpdate(int count)
    {
        // A count of zero or below hides the badge and leaves the old text in place.
        if (count > 0)
        {
            _zendeskMessagesCountText.text = count.ToString();
            _zendeskMessagesCountText.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            _zendeskMessagesCountText.transform.parent.gameObject.SetActive(false);
        }
    }

    public void Open()
    {
        // Resets the flag so that a previous back-button close does not suppress RemoveAction on
        // the next slide to page 0.
        _manualClose = false;
        if (!HasClose)
        {
            // HasAction guards against registering the same back action twice under _backObject.
            if (!_backButtonManager.HasAction(_backObject))
            {
                _backButtonManager.AddAction(() =>
                {
                    _manualClose = true;
                    Close();
                }, _backObject, (int)GameEnums.BackButtonPriority.UISettingsMenu);
            }
            // The object is activated before ChangePage so the opening slide is visible.
            if (_disableIfClose)
            {
                gameObject.SetActive(true);
            }
            AnalyticsManager.LogSettingsTapped();
            _scrollSnap.ChangePage(1);
            _blur.ActivateOnlyRaw();
        }
    }

    public void Close()
    {
        // Only starts the slide to page 0; blur, back action and deactivation are handled by the
        // scroll snap event handlers.
        if (HasClose)
        {
            _scrollSnap.ChangePage(0);
        }
    }

    /// <summary>
    /// Also runs when the user swipes the panel, not only through Open and Close, so the back
    /// action is registered here as well under the same HasAction guard.
    /// </summary>
    private void OnSelectionPageChanged(int page)
    {
        if (page == 0)
        {
            _blur.DeactivateOnlyRaw();
            if (!_manualClose)
            {
                _backButtonManager.RemoveAction(_backObject);
            }
        }
        else
        {
            _manualClose = false;
            if (!_backButtonManager.HasAction(_backObject))
            {
                _backButtonManager.AddAction(() =>
                {
                    _manualClose = true;
                    Close();
                }, _backObject, (int)GameEnums.BackButtonPriority.UISettingsMenu);
            }
        }
    }

    private void OnSelectionChangeEnd(int page)
    {
        // Deactivation waits for the end of the slide so the closing movement can play.
        if (page == 0 && _disableIfClose)
        {
            gameObject.SetActive(false);
        }
    }

    private void OnRestorePurchasesClick()
    {
        AudioManager.Instance.PlayOneShot(GameEnums.Sounds.Button);
        _iapManager.RestorePurchases();
        AnalyticsManager.LogSettingsPurchasesRestored();
    }

    private void OnContactUsClick()
    {
        AudioManager.Instance.PlayOneShot(GameEnums.Sounds.Button);
        _zendeskManager.ContactUs();
        AnalyticsManager.LogSettingsContactUsTapped();
    }

    private void OnHelpCenterClick()
    {
        AudioManager.Instance.PlayOneShot(GameEnums.Sounds.Button);
        _zendeskManager.OpenHelp();
        AnalyticsManager.LogSettingsHelpCenterTapped();
    }

    private void OnShareClick()
    {
        AudioManager.Instance.PlayOneShot(GameEnums.Sounds.Button);
        var shareText = _localizationManager.GetValue(GameEnums.LocalizationKey.share_text);
        var shareLink = _localizationManager.GetValue(GameEnums.LocalizationKey.store_link);
        NativeShare.Share(shareText, null, null, shareLink, "text/html", true, "Select sharing app");
        AnalyticsManager.LogSettingsSharingApp();
    }

    private void OnOurAppsButtonClick()
    {
        AudioManager.Instance.PlayOneShot(GameEnums.Sounds.Button);
        // When no links are loaded, the click only plays the sound.
        if (_runtimeGameConfig.OurGames.Links != null)
        {
            Application.OpenURL(_runtimeGameConfig.OurGames.Links.Android);
            AnalyticsManager.LogSettingsAboutUsTapped();
        }
    }

    private void OnPolicyClick()
    {
        AudioManager.Instance.PlayOneShot(GameEnums.Sounds.Button);
        // Uses an empty string when the remote config has no privacy policy link.
        Application.OpenURL(_gameConfig.GetRemoteConfigValue(GameEnums.RemoteConfig.link_privacy_policy, string.Empty));
        AnalyticsManager.LogSettingsPrivacyTapped();
    }

    private void OnTutorialClick()
    {
        AudioManager.Instance.PlayOneShot(GameEnums.Sounds.Button);
        // The static view mode is set before the viewer loads, so the viewer opens in tutorial
        // mode.
        RuntimeGameConfig.ViewMode = GameEnums.ImageListMode.Tutorial;
        _sceneLoader.LoadViewer(_gameConfig.GetRemoteConfigValue(GameEnums.RemoteConfig.tutorial_image, string.Empty), false);
        // Incremented on every tutorial opened from settings, not just the first.
        _runtimeGameConfig.UserData.TutorialComplete++;
        AnalyticsManager.LogSettingsTutorialTapped();
    }

    /// <summary>
    /// Runs a developer action after 10 taps on the same button within one 3-second window. The
    /// first tap starts the window and later taps only add to the count.
    /// </summary>
    private void OnDevelopmentButtonClick(DevelopmentButton button, System.Action callback)
    {
        var clickCount = 0;
        _developmentButtonsClickCount.TryGetValue(button, out clickCount);
        clickCount++;
        _developmentButtonsClickCount[button] = clickCount;

        Coroutine corutineActivator = null;
        _developmentButtonsActivatorCoroutine.TryGetValue(button, out corutineActivator);
        // Trace: tap 1 gives count 1 and starts the timer, taps 2 to 9 only count, and tap 10
        // within the window takes the else branch.
        if (clickCount < 10)
        {
            if (corutineActivator == null)
            {
                corutineActivator = _coroutineManager.StartCoroutine(DevelopmentButtonActivatorCoroutine(button, callback));
                _developmentButtonsActivatorCoroutine[button] = corutineActivator;
            }
        }
        else
        {
            // Stops the timer so it cannot reset the count or run the action again after this
            // point.
            if (corutineActivator != null)
            {
                _coroutineManager.StopCoroutine(corutineActivator);
                if (_developmentButtonsActivatorCoroutine.ContainsKey(button))
                    _developmentButtonsActivatorCoroutine.Remove(button);
            }
            callback();
        }
    }

    private IEnumerator DevelopmentButtonActivatorCoroutine(DevelopmentButton button, System.Action callback)
    {
        // The tap window is 3 seconds, counted from the first tap of a sequence.
        yield return new WaitForSeconds(3.0f);
        var count = 0;
        _developmentButtonsClickCount.TryGetValue(button, out count);
        // Example: 4 taps in 3 seconds leave a count of 4, which is removed here, so the next tap
        // starts again from 1.
        if (count < 10)
        {
            if (_developmentButtonsClickCount.ContainsKey(button))
                _developmentButtonsClickCount.Remove(button);
        }
        else
        {
            callback();
        }
        // Clearing its own entry lets the next tap start a new timer.
        if (_developmentButtonsActivatorCoroutine.ContainsKey(button))
            _developmentButtonsActivatorCoroutine.Remove(button);
    }

    private void DevelopmentModeActivate()
    {
        // Clearing the count means another 10 taps are needed to toggle again.
        if (_developmentButtonsClickCount.ContainsKey(DevelopmentButton.DEBUG_MODE))
            _developmentButtonsClickCount.Remove(DevelopmentButton.DEBUG_MODE);

        // Flips the debug flag, then reloads the UI scene.
        DebugModeManager.SetDebug(!DebugModeManager.isDebugBuild);
        DebugManager.Log("DevelopmentMode: " + DebugModeManager.isDebugBuild);
        _sceneLoader.LoadScene(GameEnums.Scenes.UI);
    }

    private void ClearCacheActivate()
    {
        if (_developmentButtonsClickCount.ContainsKey(DevelopmentButton.CLEAR_CACHE))
            _developmentButtonsClickCount.Remove(DevelopmentButton.CLEAR_CACHE);

        DebugManager.Log("ClearCache: " + true);
        _sceneLoader.LoadScene(GameEnums.Scenes.UI);

        // Deletes the persistent data folder with all its contents, then all PlayerPrefs, after
        // the scene reload has been requested.
        if (Directory.Exists(Application.persistentDataPath))
        {
            Directory.Delete(Application.persistentDataPath, true);
        }

        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
    }

    #region Helper classes

    /// <summary>
    /// Uses a two-page scroll snap as an on/off switch, with page 0 for on and page 1 for off. It
    /// reports each page change to the owning menu through a callback.
    /// </summary>
    [System.Serializable]
    public class Toggler
    {
        [SerializeField]
        private string _itemId;
        [SerializeField]
        private Button _button;
        [SerializeField]
        private ScrollSnapBase _scrollSnap;
        [SerializeField]
        private UIImageColorTween _tweener;

        private System.Action<bool> _callback;
        private CoroutineManager _coroutineManager;

        public void Initialize(bool state, CoroutineManager coroutineManager, System.Action<bool> callback)
        {
            _coroutineManager = coroutineManager;
            // Example: state true gives starting page 0, so the tweener receives 1 - 0 = 1; state
            // false gives page 1 and a tweener value of 0.
            _scrollSnap.StartingScreen = state ? 0 : 1;
            _tweener.OnTween(1 - _scrollSnap.StartingScreen);
            _callback = callback;
            // Every call adds another click listener and page listener, so each toggler is
            // initialized once.
            _button.onClick.AddListener(() =>
            {
                AudioManager.Instance.PlayOneShot(GameEnums.Sounds.Button);
                OnButtonClick();
            });
            _scrollSnap.OnSelectionPageChangedEvent.AddListener(OnSelectionPageChangedEvent);
        }

        public void Disable()
        {
            // Hides the whole row, not just the button.
            _button.transform.parent.gameObject.SetActive(false);
        }

        private void OnButtonClick()
        {
            // Flips between the two pages; the resulting page event, not this click, applies the
            // new value.
            _scrollSnap.ChangePage(_scrollSnap.CurrentPage == 1 ? 0 : 1);
        }

        private void OnSelectionPageChangedEvent(int page)
        {
            // Fires on any page change, including swipes. It stores the value through the
            // callback, logs it under _itemId and animates the switch.
            bool state = page == 0;
            _callback(state);
            AnalyticsManager.LogSettingsToggle(_itemId, state);
            _tweener.Play(state, _coroutineManager);

        }
    }

    #endregion

    #region Helper enums

    /// <summary>
    /// Keys for the per-button tap counts and timers.
    /// </summary>
    internal enum DevelopmentButton : byte
    {
        DEBUG_MODE,
        CLEAR_CACHE
    }

    #endregion
}
