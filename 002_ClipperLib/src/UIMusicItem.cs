/*
 * A list entry for one music track that shows the track's name and icon, decides whether it is
 * locked, and plays or pauses its audio. The first instance to wake up becomes a hidden holder of
 * the injected services. Every other instance reaches those services through the underscore
 * properties, which read them from _instance. SetItem assigns the track and picks Locked or
 * Unlocked. The play and pause buttons then move the item through SetStatus, which updates the
 * visuals and calls LoadForPlay or Stop, while two signals make a playing item step back when
 * another track starts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI.Extensions;
using UnityEngine.UI;
using Zenject;

public class UIMusicItem : MonoBehaviour
{
    [SerializeField]
    Button _button;
    [SerializeField]
    Button _playButton;
    [SerializeField]
    Button _pauseButton;
    [SerializeField]
    RectTransform _controllerButtons;
    [SerializeField]
    Text _nameText;
    [SerializeField]
    RawImage _iconImage;
    [SerializeField]
    Image _background;
    [SerializeField]
    UILineRenderer _lineRenderer;
    [SerializeField]
    UIRectTransformTweenRotate _loadingTweener;
    [SerializeField]
    Color _activeColor;
    [SerializeField]
    Color _deactiveColor;

    /// <summary>
    /// Items never read these fields directly; the properties below read them from _instance, so
    /// they only need to be filled on that first instance.
    /// </summary>
    [Inject] LocalizationManager localizationManager;
    [Inject] FileManager fileManager;
    [Inject] GameConfig gameConfig;
    [Inject] RuntimeGameConfig runtimeGameConfig;
    [Inject] IAPManager iapManager;
    [Inject] AudioManager audioManager;
    [Inject] NativePopupManager nativePopupManager;
    [Inject] CoroutineManager coroutineManager;

    [Inject] OnPlayAudioClipSignal onPlayAudioClipSignal;
    [Inject] PlayClickAudioClipSignal playClickAudioClipSignal;


    LocalizationManager _localizationManager { get { return _instance.localizationManager; } }
    FileManager _fileManager { get { return _instance.fileManager; } }
    GameConfig _gameConfig { get { return _instance.gameConfig; } }
    RuntimeGameConfig _runtimeGameConfig { get { return _instance.runtimeGameConfig; } }
    IAPManager _iapManager { get { return _instance.iapManager; } }
    AudioManager _audioManager { get { return _instance.audioManager; } }
    NativePopupManager _nativePopupManager { get { return _instance.nativePopupManager; } }
    CoroutineManager _coroutineManager { get { return _instance.coroutineManager; } }

    OnPlayAudioClipSignal _onPlayAudioClipSignal { get { return _instance.onPlayAudioClipSignal; } }
    PlayClickAudioClipSignal _playClickAudioClipSignal { get { return _instance.playClickAudioClipSignal; } }



    /// <summary>
    /// Shared by every item: the first instance to run Awake, kept inactive.
    /// </summary>
    protected static UIMusicItem _instance;
    Status _currentStatus;
    /// <summary>
    /// The key identifies the track in signals, analytics and the unlock lookup; it stays empty
    /// until SetItem runs.
    /// </summary>
    KeyValuePair<string, MusicsModel.MusicModel> _musicItem;
    /// <summary>
    /// Cached after the first successful load, so later plays skip loading.
    /// </summary>
    AudioClip _audioClip;

    /// <summary>
    /// None is the default value, so the first SetStatus call made from SetItem is never skipped by
    /// the same-status check.
    /// </summary>
    public enum Status : byte
    {
        None = 0,
        Locked = 1,
        Unlocked = 2,
        Loading = 3,
        Plaing = 4,
    }

    public Status CurrentStatus { get { return _currentStatus; } }

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            // The holder is hidden and wires no buttons or signals.
            gameObject.SetActive(false);
        }
        else
        {
            // Only non-holder instances subscribe, so they rely on _instance already existing.
            _playButton.onClick.AddListener(() =>
            {
                AnalyticsManager.PlayMusic(_musicItem.Key);
                // Firing before SetStatus lets any other item that is playing see a different key
                // and fall back through CheckStatus.
                _playClickAudioClipSignal.Fire(_musicItem.Key);
                SetStatus(Status.Plaing);
            });
            _pauseButton.onClick.AddListener(() =>
            {
                SetStatus(Status.Unlocked);
            });
            _onPlayAudioClipSignal.Listen(OnPlayAudioClip);
            _playClickAudioClipSignal.Listen(OnPlayClickAudioClip);
        }
    }

    public void OnDestroy()
    {
        // Only items that received a track unsubscribe; the holder never subscribed.
        if (!string.IsNullOrEmpty(_musicItem.Key))
        {
            _onPlayAudioClipSignal.Unlisten(OnPlayAudioClip);
            _playClickAudioClipSignal.Unlisten(OnPlayClickAudioClip);
        }
    }

    void OnPlayClickAudioClip(string key)
    {
        // The item's own click is ignored, so its play press does not undo itself.
        if (_musicItem.Key != key && _currentStatus == Status.Plaing)
        {
            CheckStatus();
        }  
    }

    void OnPlayAudioClip(AudioClip clip)
    {
        // A clip other than this item's own means another source took over playback, so this item
        // re-checks and leaves the playing state.
        if (_currentStatus == Status.Plaing && clip != _audioClip)
        {
            CheckStatus();
        }     
    }

    public void SetItem(KeyValuePair<string, MusicsModel.MusicModel> musicItem, bool first)
    {
        _musicItem = musicItem;
        // Runs before the icon load, so the name, colours and buttons show at once while the
        // texture arrives later through SetImage.
        CheckStatus();
        _fileManager.LoadMusicTexture(musicItem.Value.Image, SetImage);
        // The first entry in the list hides its line.
        _lineRenderer.enabled = !first;
    }

    public void CheckStatus()
    {
        // Any one of these three unlocks the item; otherwise it is locked.
        if (DebugModeManager.isDebugBuild || _iapManager.HasSubscription() || _runtimeGameConfig.UnlockedMusics.ContainsKey(_musicItem.Key))
        {
            SetStatus(Status.Unlocked);
        }
        else
        {
            SetStatus(Status.Locked);
        }
    }

    void SetImage(Texture2D texture)
    {
        _iconImage.texture = texture;
    }

    public Texture GetImage()
    {
        return _iconImage.texture;
    }

    public void SetStatus(Status status)
    {
        // Pressing play on an item that is already playing does nothing, and the clip is not
        // reloaded.
        if (status == _currentStatus) return;
        // _currentStatus still holds the old state during the switch, and Stop and LoadForPlay
        // test that old value, so it is assigned only after the switch.
        switch (status)
        {
            case Status.Locked:
                _background.enabled = false;
                _iconImage.color = _deactiveColor;
                _nameText.color = _deactiveColor;
                _controllerButtons.gameObject.SetActive(false);
                _nameText.text = _localizationManager.GetValue(GameEnums.LocalizationKey.BuyFromStoreButtonLabel);
                _loadingTweener.Stop(true);
                _loadingTweener.gameObject.SetActive(false);
                break;
            case Status.Unlocked:
                _background.enabled = false;
                _iconImage.color = _activeColor;
                _nameText.color = _activeColor;
                _controllerButtons.gameObject.SetActive(true);
                _playButton.gameObject.SetActive(true);
                _pauseButton.gameObject.SetActive(false);
                _nameText.text = _localizationManager.GetValue(_musicItem.Value.Localization);
                _loadingTweener.Stop(true);
                _loadingTweener.gameObject.SetActive(false);
                Stop();
                break;
            case Status.Plaing:
                // A locked item cannot play, and returning here leaves its status unchanged.
                if (_currentStatus == Status.Locked) return;
                _background.enabled = true;
                _iconImage.color = _activeColor;
                _nameText.color = _activeColor;
                _controllerButtons.gameObject.SetActive(true);
                _playButton.gameObject.SetActive(false);
                _pauseButton.gameObject.SetActive(true);
                _nameText.text = _localizationManager.GetValue(_musicItem.Value.Localization);
                LoadForPlay();
                break;
        }
        _currentStatus = status;
    }

    void LoadForPlay()
    {
        // Playback starts only when coming from Unlocked; for example, moving from None straight
        // to playing updates the buttons but loads nothing.
        if (_currentStatus == Status.Unlocked)
        {
            RuntimeGameConfig.MusicItemKey = _musicItem.Key;
            if (_audioClip == null)
            {
                _loadingTweener.gameObject.SetActive(true);
                _loadingTweener.Play(true, _coroutineManager);
                // The pause button is hidden while loading, and the spinner shows in its place.
                _pauseButton.gameObject.SetActive(false);
                _fileManager.LoadAudio(_musicItem.Value.Sound, result =>
                {
                    if (result != null)
                    {
                        _audioClip = result;
                        // If the user paused during the load, the clip is cached but not played.
                        if (_currentStatus == Status.Plaing)
                        {
                            _loadingTweener.Stop(true);
                            _loadingTweener.gameObject.SetActive(false);
                            _pauseButton.gameObject.SetActive(true);
                            _audioManager.PlayAudio(result);
                        }
                    }
                    else
                    {
                        // On a failed load an item still playing forgets the track and returns to
                        // Unlocked, so play can be pressed again.
                        if (_currentStatus == Status.Plaing)
                        {
                            RuntimeGameConfig.MusicItemKey = string.Empty;
                            SetStatus(Status.Unlocked);
                        }
                        _nativePopupManager.ShowPopup(GameEnums.LocalizationKey.FileLoadErrorPopupTitle, GameEnums.LocalizationKey.FileLoadErrorPopupMessage, null, null);
                    }
                });
            }
            else
            {
                _audioManager.PlayAudio(_audioClip);
            }
        }
    }

    void Stop()
    {
        // Stop acts only when leaving the playing state, and it clears the shared key only if
        // StopAudio reports success.
        if (_currentStatus == Status.Plaing && _audioManager != null)
        {
            if (_audioManager.StopAudio(_audioClip))
            {
                RuntimeGameConfig.MusicItemKey = string.Empty;
            }
        }
    }
}
