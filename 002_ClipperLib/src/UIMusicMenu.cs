/*
 * Music menu that builds one UIMusicItem per music in the runtime config, cloned from a template
 * into the scroll content. It drives two snap panels: on the main panel, page 0 is hidden, page 1
 * is the list and page 2 is the paid banner; on the reveal panel, page 0 shows a newly unlocked
 * music and page 1 is its dismissed state. _hasClose is true while the list or the reveal is
 * showing, and Open, Close and the page-change handlers toggle it. Zenject calls Initialize to
 * build the items and subscribe to signals, and Dispose to unsubscribe. Close buttons and the back
 * key share actions keyed by _backObject and _backUnlockedObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;

public class UIMusicMenu : MonoBehaviour, IInitializable, IDisposable {
    /// <summary>
    /// When true, both panels are deactivated while hidden and reactivated one frame before they
    /// are paged.
    /// </summary>
    [SerializeField] protected bool _disableIfClose = true;
    [SerializeField] private ScrollSnapBase _scrollSnap;
    [SerializeField] private ScrollRect _scrollRect;
    [SerializeField] private Button _closeButton;
    [SerializeField] private Button _openAllButton;
    [SerializeField] private UIMusicItem _baseItem;
    [SerializeField] private ScrollSnapBase _scrollSnapUnlocked;
    [SerializeField] private RawImage _unlockedImage;
    [SerializeField] private Text _unlockedNameText;
    [SerializeField] private Button _unlockedOkButton;
    [SerializeField] private Button _unlockedCloseButton;
    [SerializeField] private UICanvasAlphaTween[] _buttonTweeners;
    [SerializeField] private Text _unlockedCountText;
    [Inject] private CoroutineManager _coroutineManager;
    [Inject] private RuntimeGameConfig _runtimeGameConfig;
    [Inject] private SuperBlurFast _blur;
    [Inject] private LocalizationManager _localizationManager;
    [Inject] private UIPaidBanner _banner;
    [Inject] private IAPManager _iapManager;
    [Inject] private AdsManager _adsManager;
    [Inject] protected BackButtonManager _backButtonManager;
    [Inject] private OnBuySubscriptionSignal _onBuySubscriptionSignal;
    [Inject] private UnlockMusicSignal _unlockMusicSignal;
    [Inject] private PlayViewerTweenSignal _playViewerTweenSignal;
    [Inject] private PaidBannerViewSignal _paidBannerViewSignal;
    private Action _unlockCallback;
    private bool _hasClose;
    /// <summary>
    /// Keyed by model object, so lookups with the config's values find the matching item.
    /// </summary>
    private readonly Dictionary<MusicsModel.MusicModel, UIMusicItem> _musicItems = new Dictionary<MusicsModel.MusicModel, UIMusicItem>();
    protected object _backObject = new object();
    protected object _backUnlockedObject = new object();

    public bool HasClose { get { return _hasClose; } }
    
    private void Awake() {
        _closeButton.onClick.AddListener(()=> {
                AudioManager.Instance.PlayOneShot(GameEnums.Sounds.Button);
                _backButtonManager.OnClick(_backObject);
        });
        _unlockedOkButton.onClick.AddListener(()=> {
                AudioManager.Instance.PlayOneShot(GameEnums.Sounds.Button);
                _backButtonManager.OnClick(_backUnlockedObject);
        });
        _unlockedCloseButton.onClick.AddListener(()=> {
                AudioManager.Instance.PlayOneShot(GameEnums.Sounds.Button);
                _backButtonManager.OnClick(_backUnlockedObject);
        });
        _openAllButton.onClick.AddListener(OpenAll);
        _scrollSnap.OnSelectionPageChangedEvent.AddListener(OnSelectionPageChangedEvent);
        _scrollSnap.OnSelectionChangeEndEvent.AddListener(OnSelectionChangeEndEvent);
    }

    /// <summary>
    /// Waits one frame so the panels run their first frame active before being hidden.
    /// </summary>
    private IEnumerator Start() {
        if(_disableIfClose) {
            yield return null;
            _scrollSnap.gameObject.SetActive(false);
            _scrollSnapUnlocked.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Items are built only when the config has musics, but the open-all check and the signal
    /// subscriptions always happen.
    /// </summary>
    public void Initialize() {
        if(_runtimeGameConfig.Musics.Items != null &&
        _runtimeGameConfig.Musics.Items.Count > 0) {
            Initialize(_runtimeGameConfig.Musics.Items);
            CheckNewUnlockedMusics();
        }
        CheckSubscription();
        _unlockMusicSignal.Listen(OnUnlockMusic);
        _playViewerTweenSignal.Listen(OnPlayViewerTween);
        _onBuySubscriptionSignal.Listen(OnBuySubscription);
    }

    public void Dispose() {
        _unlockMusicSignal.Unlisten(OnUnlockMusic);
        _playViewerTweenSignal.Unlisten(OnPlayViewerTween);
        _onBuySubscriptionSignal.Unlisten(OnBuySubscription);
    }

    /// <summary>
    /// Hides the open-all button's parent when subscribed or when no item is locked; nothing here
    /// shows it again.
    /// </summary>
    private void CheckSubscription() {
        if(_iapManager.HasSubscription()) {
            _openAllButton.transform.parent.gameObject.SetActive(false);
        } else if(!_musicItems.Any(m => m.Value.CurrentStatus == UIMusicItem.Status.Locked)){
            _openAllButton.transform.parent.gameObject.SetActive(false);
        }
    }

    private void CheckNewUnlockedMusics() {
        if(RuntimeGameConfig.NewUnlockedMusics > 0) {
            _unlockedCountText.text = RuntimeGameConfig.NewUnlockedMusics.ToString();
            _unlockedCountText.transform.parent.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Picks a random music missing from UnlockedMusics: with three locked, Random.Range(0, 3)
    /// yields 0 to 2. The lazy query is re-run by Any, Count and ElementAt, but nothing changes
    /// between them. If a music is found and has an item, it is marked unlocked, stamped with UTC
    /// time, saved and revealed, and the callback waits until the reveal is dismissed. Otherwise
    /// the callback runs at once.
    /// </summary>
    private void OnUnlockMusic(Action callback) {
        if(_runtimeGameConfig.Musics.Items != null) {
            IEnumerable<KeyValuePair<string, MusicsModel.MusicModel>> lockedUMusics = _runtimeGameConfig.Musics.Items.Where(m => !_runtimeGameConfig.UnlockedMusics.ContainsKey(m.Key));
            if(lockedUMusics.Any()) {
                int index = UnityEngine.Random.Range(0, lockedUMusics.Count());
                KeyValuePair<string, MusicsModel.MusicModel> currentMusic = lockedUMusics.ElementAt(index);
                if(_musicItems.ContainsKey(currentMusic.Value)) {
                    _musicItems[currentMusic.Value].SetStatus(UIMusicItem.Status.Unlocked);
                    // The filter above guarantees the key is absent from UnlockedMusics, so Add
                    // never meets a duplicate.
                    _runtimeGameConfig.UnlockedMusics.Add(currentMusic.Key, DateTime.UtcNow);
                    _runtimeGameConfig.SaveUserData();
                    _unlockCallback = callback;
                    OpenUnlockedPage(currentMusic.Value);
                    // Counts unlocks since the list was last opened; OpenCoroutine resets the
                    // count and hides the badge.
                    RuntimeGameConfig.NewUnlockedMusics++;
                    CheckNewUnlockedMusics();
                    AnalyticsManager.LogUnlockMusic(currentMusic.Key);
                    return;
                }
            }
        }
        callback();
    }

    /// <summary>
    /// Outside the tutorial, marks the current music as playing and shows the button tweeners.
    /// </summary>
    private void OnPlayViewerTween() {
        if(!TutorialManager.Activate && !string.IsNullOrEmpty(RuntimeGameConfig.MusicItemKey)) {
            KeyValuePair<string, MusicsModel.MusicModel> music = _runtimeGameConfig.Musics.Items.FirstOrDefault(m => m.Key == RuntimeGameConfig.MusicItemKey);
            if(music.Value != null && _musicItems.ContainsKey(music.Value)) {
                _musicItems[music.Value].SetStatus(UIMusicItem.Status.Plaing);
                foreach(UICanvasAlphaTween item in _buttonTweeners) {
                    item.Play(true, _coroutineManager);
                }
            }
        }
    }

    private void OpenUnlockedPage(MusicsModel.MusicModel musicItem) {
        _coroutineManager.StartCoroutine(OpenUnlockedPageCoroutine(musicItem));
    }

    /// <summary>
    /// The item lookup succeeds because OnUnlockMusic already checked it. Setting _hasClose lets
    /// Close and Open treat the reveal as the open view.
    /// </summary>
    private IEnumerator OpenUnlockedPageCoroutine(MusicsModel.MusicModel musicItem) {
        if(_disableIfClose) {
            _scrollSnapUnlocked.gameObject.SetActive(true);
            yield return null;
        }
        _backButtonManager.AddAction(OnOkClickUnlocked, _backUnlockedObject);
        _unlockedNameText.text = _localizationManager.GetValue(musicItem.Localization);
        _unlockedImage.texture = _musicItems[musicItem].GetImage();

        _scrollSnapUnlocked.gameObject.SetActive(true);
        _scrollSnapUnlocked.ChangePage(0);
        _hasClose = true;
        _blur.Activate();
    }


    /// <summary>
    /// Runs from the reveal's Ok or close button through the back-button key, and from Close when
    /// the reveal is on page 0.
    /// </summary>
    private void OnOkClickUnlocked() {
        // Dismissing the reveal leaves the menu closed, so the next Open opens the list.
        _hasClose = false;
        _scrollSnapUnlocked.ChangePage(1);
        // Throws if no callback is pending, so this must only run after OnUnlockMusic set one.
        _unlockCallback();
        _unlockCallback = null;
        _blur.Deactivate();
    }

    /// <summary>
    /// Toggles: a closed menu opens and an open one closes. The flag is set before the coroutine
    /// starts, so a second call closes the menu rather than opening it again.
    /// </summary>
    public void Open() {
        if(!_hasClose) {
            _paidBannerViewSignal.Fire(true);
            if(!_iapManager.HasSubscription() && !TutorialManager.Activate) {
                _adsManager.HideBanner();
            }
            _hasClose = true;
            _coroutineManager.StartCoroutine(OpenCoroutine());
        } else {
            Close();
        }
    }

    /// <summary>
    /// Opening clears the new-unlock count and its badge, then pages to the list.
    /// </summary>
    private IEnumerator OpenCoroutine() {
        if(_disableIfClose) {
            _scrollSnap.gameObject.SetActive(true);
            yield return null;
        }
        _backButtonManager.AddAction(OnCloseClick, _backObject);
        _blur.Activate();

        RuntimeGameConfig.NewUnlockedMusics = 0;
        _unlockedCountText.transform.parent.gameObject.SetActive(false);

        _scrollSnap.gameObject.SetActive(true);
        _scrollSnap.ChangePage(1);
    }

    /// <summary>
    /// Registered as the back action under _backObject, so the close button and the back key toggle
    /// the menu the same way.
    /// </summary>
    public void OnCloseClick() {
        if(_hasClose) {
            Close();
        } else {
            Open();
        }
    }

    /// <summary>
    /// Closes whichever view is up, checking the reveal first. A reveal on page 0 is dismissed
    /// through OnOkClickUnlocked, which also runs the pending unlock callback. Otherwise the list
    /// pages to 0, or an open paid banner is closed.
    /// </summary>
    public void Close() {
        if(_hasClose) {
            _hasClose = false;
            _blur.Deactivate();
            if(_scrollSnapUnlocked.CurrentPage == 0) {
                OnOkClickUnlocked();
            } else if(_scrollSnap.CurrentPage == 1) {
                _scrollSnap.ChangePage(0);
            } else if(_scrollSnap.CurrentPage == 2) {
                _banner.CloseBanner();
            }
        }
    }

    /// <summary>
    /// A swipe to page 0 while open counts as closing. Reaching page 0 while closed shows the ad
    /// banner again unless subscribed or in the tutorial, undoing the hide in Open.
    /// </summary>
    private void OnSelectionPageChangedEvent(int page) {
        if(_hasClose) {
            if(page == 0) {
                Close();
            } else if(_disableIfClose) {
                _scrollSnapUnlocked.gameObject.SetActive(false);
            }
        } else if(page == 0 && !_iapManager.HasSubscription() && !TutorialManager.Activate){
            _adsManager.ShowBanner();
        }
    }

    /// <summary>
    /// Once paging settles on page 0, the buttons fade in only if a music is selected, and the list
    /// panel is deactivated when _disableIfClose is set.
    /// </summary>
    private void OnSelectionChangeEndEvent(int page) {
        if(page == 0) {
            foreach(UICanvasAlphaTween item in _buttonTweeners) {
                item.Play(!string.IsNullOrEmpty(RuntimeGameConfig.MusicItemKey), _coroutineManager);
            }
            if(_disableIfClose) {
                _scrollSnap.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Shows the paid banner on page 2. A successful result refreshes the open-all button and every
    /// item's status, and either way the list returns to page 1.
    /// </summary>
    private void OpenAll() {
        AudioManager.Instance.PlayOneShot(GameEnums.Sounds.Button);
        AnalyticsManager.LogUnlockAllMusicTapped();
        _scrollSnap.ChangePage(2);
        _banner.OpenBanner((result)=> {
            if(result) {
                CheckSubscription();
                foreach(KeyValuePair<MusicsModel.MusicModel, UIMusicItem> musicItem in _musicItems) {
                    musicItem.Value.CheckStatus();
                }
            }
            _scrollSnap.ChangePage(1);
        });
    }

    /// <summary>
    /// Destroys any earlier items before rebuilding, so re-initialising does not duplicate them.
    /// Each model must be a distinct object, since Dictionary.Add throws on a duplicate key.
    /// </summary>
    private void Initialize(Dictionary<string, MusicsModel.MusicModel> items) {
        if(_musicItems.Count > 0) {
            foreach (KeyValuePair<MusicsModel.MusicModel, UIMusicItem> item in _musicItems) {
                Destroy(item.Value.gameObject);
            }
            _musicItems.Clear();
        }

        foreach (KeyValuePair<string, MusicsModel.MusicModel> item in items) {
            UIMusicItem musicItem = CreateItem(item);
            if(musicItem != null) {
                _musicItems.Add(item.Value, musicItem);
            }
        }
    }

    private UIMusicItem CreateItem(KeyValuePair<string, MusicsModel.MusicModel> item) {
        UIMusicItem instance = Instantiate(_baseItem, _scrollRect.content);
        if(instance != null) {
            // _musicItems is still empty when the first clone is made, so only that item gets
            // true.
            instance.SetItem(item, _musicItems.Count == 0);
            instance.gameObject.SetActive(true);
            return instance;
        }
        return null;
    }

    /// <summary>
    /// The payment key is not used; any purchase re-runs the open-all check and refreshes every
    /// item.
    /// </summary>
    private void OnBuySubscription(GameEnums.PaymentKeys key) {
        CheckSubscription();
        foreach(KeyValuePair<MusicsModel.MusicModel, UIMusicItem> musicItem in _musicItems) {
            musicItem.Value.CheckStatus();
        }
    }
}
