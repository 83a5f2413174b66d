/*
 * Runs one coloring picture: its fill regions (LayerImageItem children) and its palette symbols. A
 * tap on a region starts that region's hide coroutine and records the region's index and click
 * point in the saved mask under RuntimeGameConfig.ImageItemKey. It also adds play time and
 * schedules a delayed save plus screenshot. Using a symbol recomputes per-symbol and whole-picture
 * progress, which either moves to the next unfinished symbol or, once every region is filled, runs
 * the finish sequence. Initialize must fill _images before any signal handler indexes into it,
 * since mask keys are positions in that list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

public class AssetImage : MonoBehaviour, IInitializable
{
    /// <summary>
    /// Regions of the picture; a region's position in this list is its key in the saved mask, so
    /// reordering it breaks restored progress.
    /// </summary>
    [SerializeField] private List<LayerImageItem> _images;
    /// <summary>
    /// Palette symbols; Initialize drops those without a material before handing the rest to the
    /// symbol panel.
    /// </summary>
    [SerializeField] private List<LayerSymbolItem> _generateSymbols = new List<LayerSymbolItem>();
    [SerializeField] private List<MeshRenderer> _svgMeshes = new List<MeshRenderer>();

    [Inject] private GameConfig _gameConfig;
    [Inject] private RuntimeGameConfig _runtimeGameConfig;
    [Inject] private ScreenCaptureManager _screenCaptureManager;
    [Inject] private FileManager _fileManager;
    [Inject] private UISymbolsPanel _symbolPanel;
    [Inject] private ScreenshotCamera _screenshotCamera;
    [Inject] private CoroutineManager _coroutineManager;

    [Inject] private ActionLayerImageSignal _actionLayerImageSignal;
    [Inject] private SetSymbolSignal _setSymbolSignal;
    [Inject] private UseSymbolSignal _useSymbolSignal;
    [Inject] private ProgressSymbolSignal _progressSymbolSignal;
    [Inject] private SaveDataSignal _saveDataSignal;
    [Inject] private CompleteImageSignal _doneImageSignal;
    [Inject] private ProgressImageSignal _progressImageSignal;
    [Inject] private UnlockMusicSignal _unlockMusicSignal;
    [Inject] private ShowSharingMenuSignal _showSharingMenuSignal;
    [Inject] private PlayViewerTweenSignal _playViewerTweenSignal;
    [Inject] private ContinueColoringImageSignal _continueColoringImageSignal;
    [Inject] protected FindLayerImageBySymbolSignal _findLayerImageBySymbolSignal;
    [Inject] protected ColoringReplayPlaySignal _coloringReplayPlaySignal;
    [Inject] protected ColoringReplayStopSignal _coloringReplayStopSignal;
    [Inject] protected ColoringReplayFinishSignal _coloringReplayFinishSignal;
    [Inject] private IAPManager _iapManager;

    [Inject] private PlayResultSignal _playConfettiSignal;

    /// <summary>
    /// Set when a new region is recorded; gates the screenshot in SaveAssetImageData and the symbol
    /// reset in CancelImageResultMask.
    /// </summary>
    private bool _isSymbolUsed = false;
    /// <summary>
    /// True while a delayed save is pending, so a burst of fills starts only one RealtimeSaveData
    /// coroutine.
    /// </summary>
    private bool _updateImage = false;
    /// <summary>
    /// Set after a restart so the next recorded fill replaces the old saved model instead of adding
    /// to it.
    /// </summary>
    private bool _restartImage = false;
    /// <summary>
    /// Latched once the finish page is started, so completion runs only once per session.
    /// </summary>
    private bool _isComplete = false;
    /// <summary>
    /// Level time at which the current timing window began; each recorded fill adds the time since
    /// then to the saved total.
    /// </summary>
    private float _timeSession;
    private bool _replayActive;
    /// <summary>
    /// Handles of running hide coroutines, kept so a replay can stop them all.
    /// </summary>
    private readonly List<Coroutine> _hideImageItemCoroutines = new List<Coroutine>();

    // Magic Methods
    private void Start()
    {
        //signals
        _useSymbolSignal.Listen(OnUseSymbol);
        _actionLayerImageSignal.Listen(OnActionLayerImage);
    }

    private void OnDisable()
    {
        _useSymbolSignal.Unlisten(OnUseSymbol);
        _saveDataSignal.Unlisten(SaveAssetImageData);
        _continueColoringImageSignal.Unlisten(ContinueMenuShowResult);
        _actionLayerImageSignal.Unlisten(OnActionLayerImage);
        _playViewerTweenSignal.Unlisten(OnPlayViewerTween);
        _findLayerImageBySymbolSignal.Unlisten(OnFindLayerImageBySymbol);
        _coloringReplayPlaySignal.Unlisten(ColoringReplayPlay);
        _coloringReplayStopSignal.Unlisten(ColoringReplayStop);
    }

    // Public Methods
    public void AddSVGRenderer(MeshRenderer meshRenderer)
    {
        _svgMeshes.Add(meshRenderer);
    }
    public void AddSymbol(LayerSymbolItem item)
    {
        _generateSymbols.Add(item);
    }
    public List<LayerImageItem> GetImages()
    {
        // Returns the live list, so a caller's changes alter the indices used by the saved mask.
        return _images;
    }
    public List<LayerSymbolItem> GetSymbols()
    {
        return _generateSymbols;
    }
    public void Initialize()
    {
        //signals
        _saveDataSignal.Listen(SaveAssetImageData);
        _playViewerTweenSignal.Listen(OnPlayViewerTween);
        _continueColoringImageSignal.Listen(ContinueMenuShowResult);
        _findLayerImageBySymbolSignal.Listen(OnFindLayerImageBySymbol);
        _coloringReplayPlaySignal.Listen(ColoringReplayPlay);
        _coloringReplayStopSignal.Listen(ColoringReplayStop);

        // Children are appended in hierarchy order, which fixes each region's mask index.
        foreach (LayerImageItem punchzoneImage in gameObject.GetComponentsInChildren<LayerImageItem>())
        {
            _images.Add(punchzoneImage);
            punchzoneImage.Initialize();
        }

        // Outside the tutorial, regions already in the saved mask are hidden and marked used
        // before play starts.
        if (!TutorialManager.Activate)
        {
            if (_runtimeGameConfig.ProgressImages.Images != null)
            {
                if (_runtimeGameConfig.ProgressImages.Images.ContainsKey(RuntimeGameConfig.ImageItemKey))
                {
                    UserDataModel.ProgressImagesModel.SavedImageModel SavedImageModel =
                        _runtimeGameConfig.ProgressImages.Images[RuntimeGameConfig.ImageItemKey];

                    if (SavedImageModel != null)
                    {
                        if (SavedImageModel.Mask != null)
                        {
                            SetImageResultMask(SavedImageModel.Mask.Keys.ToList());
                        }
                    }
                }
            }
        }

        // The filter is copied with ToList because removing from _generateSymbols while
        // enumerating the lazy query would throw.
        foreach (var symbol in _generateSymbols.Where(s => !s.HasMaterial()).ToList())
        {
            _generateSymbols.Remove(symbol);
            Destroy(symbol);
        }
        
        _symbolPanel.SetSymbols(_generateSymbols);
    }

    // signals
    private void OnPlayViewerTween()
    {
        _timeSession = Time.timeSinceLevelLoad;
        if (!TutorialManager.Activate)
        {
            if (_runtimeGameConfig.ProgressImages.Images != null)
            {
                if (_runtimeGameConfig.ProgressImages.Images.ContainsKey(RuntimeGameConfig.ImageItemKey))
                {
                    UserDataModel.ProgressImagesModel.SavedImageModel SavedImageModel =
                        _runtimeGameConfig.ProgressImages.Images[RuntimeGameConfig.ImageItemKey];
                    if (SavedImageModel!=null)
                    {
                        if (SavedImageModel.Mask != null)
                        {
                            // Continue and Restart are one-shot modes; each is consumed here and
                            // the mode goes back to Coloring.
                            switch (RuntimeGameConfig.ImageColoringMode)
                            {
                                case GameEnums.ImageColoringMode.Continue:
                                    ContinueMenuShowResult(true);
                                    RuntimeGameConfig.ImageColoringMode = GameEnums.ImageColoringMode.Coloring;
                                    break;
                                case GameEnums.ImageColoringMode.Restart:
                                    ContinueMenuShowResult(false);
                                    RuntimeGameConfig.ImageColoringMode = GameEnums.ImageColoringMode.Coloring;
                                    break;
                                default:
                                    // Opening a picture with saved progress in plain mode only
                                    // shows the sharing menu, as CompleteImage if every region is
                                    // filled.
                                    if(!CheckGlobalProgress())
                                    {
                                        _showSharingMenuSignal.Fire(UISharingMenu.Status.AlreadyStarted);
                                    }
                                    else
                                    {
                                        _showSharingMenuSignal.Fire(UISharingMenu.Status.CompleteImage);
                                    }
                                    break;
                            }

                            // Returns without calling ActivateNextSymbol, because the Continue and
                            // Restart paths already call it inside ContinueMenuShowResult.
                            return;
                        }
                    }
                }
            }

            // Reached when no saved mask exists; the first unfinished symbol is selected.
            ActivateNextSymbol();
        }
    }
    /// <summary>
    /// A true result continues from the saved mask; a false result restarts the picture.
    /// </summary>
    private void ContinueMenuShowResult(bool result)
    {
        if (_runtimeGameConfig.ProgressImages.Images != null)
        {
            if (result)
            {
                ActivateNextSymbol();
                // The saved model already holds the earlier fill time and each fill adds to it, so
                // the session restarts here and the next delta covers only the new play time.
                _timeSession = Time.timeSinceLevelLoad;

                List<int> usedSymbolsMask =
                    _runtimeGameConfig.ProgressImages.Images[RuntimeGameConfig.ImageItemKey].Mask.Keys.ToList();
                // Fires the use-symbol signal once per restored region, so OnUseSymbol recomputes
                // progress and marks fully filled symbols complete.
                UsageSymbolsFromMask(usedSymbolsMask);
            }
            else
            {
                List<int> maskList = _runtimeGameConfig.ProgressImages.Images[RuntimeGameConfig.ImageItemKey].Mask.Keys.ToList();
                // Restart shows every saved region again, but the saved mask itself is left intact
                // until the next fill replaces it.
                CancelImageResultMask(maskList );
                ActivateNextSymbol();
            }
        }
        else
        {
            ActivateNextSymbol();
        }
        _restartImage = !result;
        _isComplete = false;
    }
    private void OnFindLayerImageBySymbol(LayerSymbolItem symbol, Action<LayerImageItem> callback)
    {
        // Only symbols of this picture are answered; the callback gets the first unfilled region
        // with the same key and is not called when none is left.
        if (_generateSymbols.Contains(symbol))
        {
            LayerImageItem punchzoneImage = _images.FirstOrDefault(i => i.Key == symbol.Key && !i.IsUsed);
            if (punchzoneImage != null)
            {
                callback(punchzoneImage);
            }
        }
    }
    private void SaveAssetImageData(Action callback)
    {
        // A screenshot is taken only if a region was recorded this session; otherwise the callback
        // runs at once.
        if (_isSymbolUsed)
        {
            foreach (var generateSymbol in _generateSymbols)
            {
                // Symbol textures are hidden only around the capture and restored right after it;
                // the callback runs when the file manager reports back, and its argument is
                // ignored.
                generateSymbol.HideTexture();
            }
            Texture2D screenCaptureToTexture = _screenCaptureManager.OnScreenCaptureFromCamera(_gameConfig.UserScreenshotsResolution, _screenshotCamera.Camera);
            _fileManager.SaveScreenshot(_runtimeGameConfig.Images.Images[RuntimeGameConfig.ImageItemKey].Image, screenCaptureToTexture, 
                _=>callback());
            foreach (var generateSymbol in _generateSymbols)
            {
                generateSymbol.ResetTexture();
            }
        }
        else
        {
            callback();
            
        }
    }
    private void OnActionLayerImage(LayerImageItem image, Vector3 clickPoint)
    {
        // The hide animation starts at the tap point before any bookkeeping, and its handle is
        // kept so a replay can stop it.
        _hideImageItemCoroutines.Add(_coroutineManager.StartCoroutine(image.HideImageItemCoroutine(clickPoint, true)));
        int imageIndex = _images.IndexOf(image);

        UserDataModel.ProgressImagesModel.SavedImageModel SavedImageModel = null;
        if (_runtimeGameConfig.ProgressImages.Images == null)
        {
            _runtimeGameConfig.ProgressImages.Images = new Dictionary<string, UserDataModel.ProgressImagesModel.SavedImageModel>();
        }
        if (_runtimeGameConfig.ProgressImages.Images.ContainsKey(RuntimeGameConfig.ImageItemKey))
        {
            SavedImageModel = _runtimeGameConfig.ProgressImages.Images[RuntimeGameConfig.ImageItemKey];

            // After a restart, the stale entry is swapped for an empty one. For example, if the
            // old mask is {0, 3, 5} and the player then taps region 2, the new mask is just {2}.
            if (_restartImage || SavedImageModel == null || SavedImageModel.Mask == null)
            {
                _restartImage = false;
                SavedImageModel = new UserDataModel.ProgressImagesModel.SavedImageModel
                {
                    Mask = new Dictionary<int, float[]>(_images.Count)
                };

                _runtimeGameConfig.ProgressImages.Images[RuntimeGameConfig.ImageItemKey] = SavedImageModel;
            }
        }
        else
        {
            SavedImageModel = new UserDataModel.ProgressImagesModel.SavedImageModel
            {
                Mask = new Dictionary<int, float[]>(_images.Count)
            };
            _runtimeGameConfig.ProgressImages.Images.Add(RuntimeGameConfig.ImageItemKey, SavedImageModel);
        }
        if (SavedImageModel != null)
        {
            if (SavedImageModel.Mask != null)
            {
                // Tapping an index already in the mask adds no time and schedules no save.
                if (!SavedImageModel.Mask.ContainsKey(imageIndex))
                {
                    SavedImageModel.Mask.Add(imageIndex, new[] { clickPoint.x, clickPoint.y, clickPoint.z });
                    SavedImageModel.Timestamp = DateTime.Now.ToUniversalTime().Ticks;
                    // If the window began at 10 s and the tap comes at 25 s, 15 s is added and the
                    // next window starts at 25 s.
                    SavedImageModel.Time += Time.timeSinceLevelLoad - _timeSession;
                    _timeSession = Time.timeSinceLevelLoad;
                    _isSymbolUsed = true;
                    // The first fill starts a 5-second timer; later fills before it fires are only
                    // recorded and saved along with it.
                    if (!_updateImage)
                    {
                        _updateImage = true;
                        _coroutineManager.StartCoroutine(RealtimeSaveData());
                
                    }
                }
            }
        }
    }
    /// <summary>
    /// Waits 5 seconds, saves user data, then waits until no replay is running before taking the
    /// screenshot. The flag is cleared before saving, so a fill made after that point schedules a
    /// fresh save.
    /// </summary>
    private IEnumerator RealtimeSaveData()
    {
        yield return new WaitForSeconds(5f);
        if (_updateImage)
        {
            _updateImage = false;
            _runtimeGameConfig.SaveUserData(true);

            yield return new WaitUntil(() => !_replayActive);

            SaveAssetImageData(() => { });
        }
    }
    /// <summary>
    /// Stops outstanding hide coroutines and resets every region to visible and unfilled, then
    /// replays the saved mask. Without a saved entry, the coroutine gets null and only waits before
    /// finishing.
    /// </summary>
    private void ColoringReplayPlay()
    {
        if (_runtimeGameConfig.ProgressImages.Images.ContainsKey(RuntimeGameConfig.ImageItemKey))
        {
            ColoringReplayStopCoroutines();
            
            foreach (var image in _images)
            {
                image.IsUsed = false;
                image.SetLayer(GameEnums.Layers.Default);
                image.Initialize();
                image.gameObject.SetActive(true);
            }
            
            _replayActive = true;
            
            UserDataModel.ProgressImagesModel.SavedImageModel SavedImageModel =
                _runtimeGameConfig.ProgressImages.Images[RuntimeGameConfig.ImageItemKey];
            _hideImageItemCoroutines.Add(_coroutineManager.StartCoroutine(ColoringReplayPlayCoroutine(SavedImageModel.Mask)));
        }
        else
        {
            _hideImageItemCoroutines.Add(_coroutineManager.StartCoroutine(ColoringReplayPlayCoroutine(null)));
        }
    }
    private IEnumerator ColoringReplayPlayCoroutine(Dictionary<int, float[]> mask)
    {
        yield return new WaitForSeconds(0.5f);

        if (mask != null)
        {
            foreach (var item in mask)
            {
                // Entries whose index is outside _images, or whose point has fewer than two
                // coordinates, are skipped without a delay.
                if (item.Key < _images.Count && item.Value.Length > 1)
                {
                    // Only x and y of the saved point are used, and the second argument is false
                    // here but true for a live tap.
                    _hideImageItemCoroutines.Add(_coroutineManager.StartCoroutine(_images[item.Key].HideImageItemCoroutine(new UnityEngine.Vector2(item.Value[0], item.Value[1]), false)));
                    // Spacing is 1/mask.Count seconds, so the whole replay takes about one second;
                    // for example, four entries play 0.25 s apart.
                    yield return new WaitForSeconds(1f/mask.Count);
                }
            }
        }
        
        // The final picture is held for 2 seconds, then the saved state is restored and the finish
        // signal is fired.
        yield return new WaitForSeconds(2f);
        ResetImagesAfterColoringReplay();
        _coloringReplayFinishSignal.Fire();
    }
    private void ColoringReplayStop()
    {
        // Stopping restores the same state as a finished replay but does not fire the finish
        // signal.
        ColoringReplayStopCoroutines();
        ResetImagesAfterColoringReplay();
    }
    private void ColoringReplayStopCoroutines()
    {
        foreach (var coroutine in _hideImageItemCoroutines)
        {
            _coroutineManager.StopCoroutine(coroutine);
        }
        _hideImageItemCoroutines.Clear();
    }
    /// <summary>
    /// If a restart is pending, every region is shown unfilled. Otherwise the regions in the saved
    /// mask are hidden and marked used again, and the rest stay as the replay left them.
    /// </summary>
    private void ResetImagesAfterColoringReplay()
    {
        _replayActive = false;
        if (_restartImage)
        {
            foreach (var image in _images)
            {
                image.Initialize();
                image.IsUsed = false;
                image.gameObject.SetActive(true);
            }
        }
        else
        {
            if (_runtimeGameConfig.ProgressImages.Images.ContainsKey(RuntimeGameConfig.ImageItemKey))
            {
                UserDataModel.ProgressImagesModel.SavedImageModel SavedImageModel = _runtimeGameConfig.ProgressImages.Images[RuntimeGameConfig.ImageItemKey];
                foreach (var item in SavedImageModel.Mask)
                {
                    if (item.Key < _images.Count && item.Value.Length > 1)
                    {
                        var image = _images[item.Key];
                        image.IsUsed = true;
                    
                        image.gameObject.SetActive(false);
                    }
                }
            }
        }
    }
    private void OnUseSymbol(LayerSymbolItem symbol)
    {
        // Per-symbol progress is the share of regions with this key that are used; for example, 3
        // of 4 used gives 0.75.
        List<LayerImageItem> punchzoneImages = _images.FindAll(i => i.Key == symbol.Key);

        if (punchzoneImages.Count > 0)
        {
            float progressPercent = (float)punchzoneImages.FindAll(i => i.IsUsed).Count / punchzoneImages.Count;
            _progressSymbolSignal.Fire(symbol, progressPercent);

            if (progressPercent >= 1f)
            {
                if(!_isComplete)
                {
                    // A filled symbol either completes the picture, which starts the finish page
                    // once, or passes selection to the next unfinished symbol.
                    if (CheckGlobalProgress())
                    {
                        _isComplete = true;
                        _coroutineManager.StartCoroutine(ShowFinishPage());
                    }
                    else
                    {
                        ActivateNextSymbol(symbol);
                    }
                }
                // IsComplete is set only after ActivateNextSymbol, which needs this symbol still
                // in the unfinished list to find its successor.
                symbol.IsComplete = true;
            }
        }
    }
    /// <summary>
    /// Without an argument, the first unfinished symbol is selected. With one, the symbol after it
    /// among unfinished symbols is selected, wrapping around: for [A, B, C] and C, index (2+1)%3 =
    /// 0 gives A. If the argument is the only unfinished symbol, it selects itself.
    /// </summary>
    private void ActivateNextSymbol(LayerSymbolItem symbol = null)
    {
        if (!TutorialManager.Activate)
        {
            LayerSymbolItem symbolItem;
            var symbols = _generateSymbols.Where(i => !i.IsComplete).ToList();
            if (symbol == null)
            {
                if (symbols.Any())
                {
                    symbolItem = symbols.First();
                    _setSymbolSignal.Fire(symbolItem);
                }
            }
            else
            {
                if (symbols.Contains(symbol))
                {
                    int indexSymbol = symbols.IndexOf(symbol);
                    symbolItem = symbols[(indexSymbol + 1) % symbols.Count];
                    _setSymbolSignal.Fire(symbolItem);
                }
            }
        }
    }

    private IEnumerator ShowFinishPage()
    {
        yield return new WaitForSeconds(1f);

        _runtimeGameConfig.ProgressImages.Images[RuntimeGameConfig.ImageItemKey].Completed = true;

        // Only a picture's first completion counts. Without a subscription, every
        // CompleteImagesForUnlockMusic-th completion (the 5th, 10th and so on when it is 5) fires
        // the unlock signal. That signal carries the celebration as its callback, and the method
        // then exits before the analytics call.
        if (!_runtimeGameConfig.CompletedImages.ContainsKey(RuntimeGameConfig.ImageItemKey))
        {
            _runtimeGameConfig.CompletedImages.Add(RuntimeGameConfig.ImageItemKey, DateTime.UtcNow);
            if (!_iapManager.HasSubscription() &&
                _runtimeGameConfig.CompletedImages.Count % _gameConfig.CompleteImagesForUnlockMusic == 0)
            {
                _unlockMusicSignal.Fire(() =>
                {
                    AudioManager.Instance.PlayOneShot(GameEnums.Sounds.CompleteColoring);
                    _showSharingMenuSignal.Fire(UISharingMenu.Status.FinishColoring);
                    _playConfettiSignal.Fire();
                });

                _runtimeGameConfig.SaveUserData(true);
                yield break;
            }
        }

        AnalyticsManager.LogColoringComplete(RuntimeGameConfig.ImageItemKey,
            _runtimeGameConfig.ProgressImages.Images[RuntimeGameConfig.ImageItemKey].Time);

        AudioManager.Instance.PlayOneShot(GameEnums.Sounds.CompleteColoring);
        _showSharingMenuSignal.Fire(UISharingMenu.Status.FinishColoring);
        _playConfettiSignal.Fire();
        _runtimeGameConfig.SaveUserData(true);
    }
    /// <summary>
    /// Fires the picture progress signal on every call and the done signal at 100%. With no regions
    /// the ratio is NaN, which fails the comparison, so it returns false.
    /// </summary>
    public bool CheckGlobalProgress()
    {
        if (_isComplete)
        {
            return true;
        }

        float progressPercent = (float) _images.FindAll(i => i.IsUsed).Count / _images.Count;
        _progressImageSignal.Fire(progressPercent);

        if (progressPercent >= 1f)
        {
            _doneImageSignal.Fire();
            return true;
        }

        return false;
    }
    public void SetImageResultMask(List<int> mask)
    {
        UseImageResultMask(mask, image =>
        {
            image.gameObject.SetActive(false);
            image.IsUsed = true;
        });
    }

    /// <summary>
    /// Shows and unmarks the masked regions; regions and symbols are re-initialized only if
    /// something was recorded this session, and that flag is then cleared.
    /// </summary>
    public void CancelImageResultMask(List<int> mask)
    {
        UseImageResultMask(mask, image =>
        {
            image.gameObject.SetActive(true);
            image.IsUsed = false;
            if (_isSymbolUsed)
            {
                image.Initialize();
            }
        });

        if (_isSymbolUsed)
        {
            _isSymbolUsed = false;
            foreach (LayerSymbolItem symbol in _generateSymbols)
            {
                symbol.Initialize();
            }

            _symbolPanel.SetSymbols(_generateSymbols);
        }
    }

    /// <summary>
    /// First throws if no symbol has a region's key, so every masked region needs a matching
    /// symbol.
    /// </summary>
    public void UsageSymbolsFromMask(List<int> mask)
    {
        UseImageResultMask(mask, (image) =>
        {
            _useSymbolSignal.Fire(_generateSymbols.First(s => s.Key == image.Key));
        });
    }
    
    /// <summary>
    /// Walks regions in list order rather than mask order; mask indices outside the list are
    /// ignored.
    /// </summary>
    private void UseImageResultMask(List<int> mask, Action<LayerImageItem> callback)
    {
        for (int i = 0; i < _images.Count; i++)
        {
            if (mask.Contains(i))
            {
                callback(_images[i]);
            }
        }
    }
}
