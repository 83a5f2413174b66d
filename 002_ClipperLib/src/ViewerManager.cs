/*
 * Runs the tap-to-color viewer for the image whose key is in RuntimeGameConfig.ImageItemKey.
 * Initialize asks FileManager to load the image asset and subscribes to the symbol and
 * sharing-zoom signals; LoadAssetImage then injects and initializes the loaded asset and hides the
 * splash screen. Tick turns a mouse release over an unused layer image into a delayed check, so a
 * quick second tap near the first cancels it. A passing check fires ActionLayerImageSignal for one
 * image, for all images with the tapped key, or for every image, depending on the selected
 * symbol's type. Dispose removes the subscriptions made in Initialize.
 */
using System.Linq;
using UnityEngine;
using Zenject;

public class ViewerManager : IInitializable, System.IDisposable, ITickable
{
    [Inject]
    private RuntimeGameConfig _runtimeGameConfig;

    [Inject]
    private GameConfig _gameConfig;

    [Inject]
    private CoroutineManager _coroutineManager;

    [Inject]
    private FileManager _fileManager;

    [Inject]
    private StorageManager _downloadManager;

    [Inject]
    private DatabaseManager _databaseManager;

    [Inject]
    private ViewerCameraManager _pinchZoom;

    [Inject]
    private NativePopupManager _nativePopupManager;

    [Inject]
    private TutorialManager _tutorialManager;

    [Inject]
    private VibroManager _vibroManager;

    [Inject]
    private UISplashScreen _splashScreen;

    [Inject]
    private SetSymbolSignal _setSymbolSignal;

    [Inject]
    private UseSymbolSignal _useSymbolSignal;

    [Inject]
    private ActionLayerImageSignal _actionLayerImageSignal;

    [Inject]
    private ProgressSymbolSignal _progressSymbolSignal;

    [Inject]
    private EndViewerSignal _endViewerSignal;

    [Inject]
    private PlayViewerTweenSignal _playViewerTweenSignal;

    [Inject]
    private OnSharingZoominSignal _onSharingZoominSignal;

    [Inject]
    private OnSharingZoomoutSignal _onSharingZoomoutSignal;

    /// <summary>
    /// The symbol that taps apply with; while it is null, Tick ignores taps. It changes only
    /// through SetSymbol.
    /// </summary>
    private LayerSymbolItem _currentSymbol;
    /// <summary>
    /// Selection saved by OnSharingZoomin and restored by OnSharingZoomout; it may hold null.
    /// </summary>
    private LayerSymbolItem _saveCurrentSymbol;
    private ImageModel _imageItem;
    /// <summary>
    /// Set only by LoadAssetImage after a successful load; the MagicWard and AllIn paths read its
    /// images and symbols.
    /// </summary>
    private AssetImage _assetImage;
    /// <summary>
    /// Handle of the pending tap check started by CheckClick; null when no check is waiting.
    /// </summary>
    private Coroutine _clickCheckedCoroutine;
    /// <summary>
    /// World position of the most recently started check. CheckClick compares it to spot double
    /// taps, and the coroutine compares it to decide whether it still owns the handle.
    /// </summary>
    private Vector2 _lastClickPostition;

    public void Initialize()
    {
        // With no key, nothing is loaded, but the signal subscriptions below still happen.
        if (!string.IsNullOrEmpty(RuntimeGameConfig.ImageItemKey))
        {
            _imageItem = _runtimeGameConfig.Images.GetImage(RuntimeGameConfig.ImageItemKey);

            if (_imageItem != null)
            {
                // LoadAssetImage runs only when the model names an asset; an empty Asset leaves
                // _assetImage null.
                if (!string.IsNullOrEmpty(_imageItem.Asset))
                {
                    _fileManager.LoadImageAsset(_imageItem.Asset, _gameConfig.AssetImagePosition, LoadAssetImage);
                }

                // Tutorial sessions are not logged as a coloring start.
                if (!TutorialManager.Activate)
                {
                    AnalyticsManager.LogColoringStart(RuntimeGameConfig.ImageItemKey);
                }
            }
        }

        // Subscribing happens whether or not an image was found, matching the unconditional
        // Unlisten calls in Dispose.
        _setSymbolSignal.Listen(SetSymbol);
        _progressSymbolSignal.Listen(OnProgressSymbol);

        _onSharingZoominSignal.Listen(OnSharingZoomin);
        _onSharingZoomoutSignal.Listen(OnSharingZoomout);
    }

    private void LoadAssetImage(AssetImage image)
    {
        if (image != null)
        {
            _assetImage = image;

            // The loaded asset comes from outside the container, so its GameObject is injected
            // through the scene's SceneContext before Initialize is called on it.
            var sceneContext = Object.FindObjectOfType<SceneContext>();
            sceneContext.Container.InjectGameObject(image.gameObject);

            _assetImage.Initialize();

            if (TutorialManager.Activate)
            {
                // The tutorial's Initialize step is checked 0.5 seconds later by
                // TutorialActiovate, running on the CoroutineManager.
                _coroutineManager.StartCoroutine(TutorialActiovate());
            }

            // The viewer tween starts only after the splash screen finishes hiding.
            _splashScreen.Hide(() =>
            {
                _playViewerTweenSignal.Fire();
            });
        }
        else
        {
            // On a failed load an error popup is shown, and its confirm callback fires
            // EndViewerSignal; the second callback is null.
            _nativePopupManager.ShowPopup(GameEnums.LocalizationKey.IMAGELIST_DOWNLOAD_IMAGE_ERROR_TITLE,
                GameEnums.LocalizationKey.IMAGELIST_DOWNLOAD_IMAGE_ERROR_CONTENT,
                () =>
                {
                    _endViewerSignal.Fire();
                },
                null);
        }
    }

    private System.Collections.IEnumerator TutorialActiovate()
    {
        yield return new WaitForSeconds(0.5f);
        _tutorialManager.CheckAction(GameEnums.TutorialAction.Initialize);
    }

    public void Dispose()
    {
        // Leaving an image that is not in CompletedImages logs the key and the seconds since the
        // scene loaded.
        if (!_runtimeGameConfig.CompletedImages.ContainsKey(RuntimeGameConfig.ImageItemKey))
        {
            AnalyticsManager.LogColoringLeave(RuntimeGameConfig.ImageItemKey, Time.timeSinceLevelLoad);
        }

        _setSymbolSignal.Unlisten(SetSymbol);
        _progressSymbolSignal.Unlisten(OnProgressSymbol);
        _onSharingZoominSignal.Unlisten(OnSharingZoomin);
        _onSharingZoomoutSignal.Unlisten(OnSharingZoomout);
    }

    /// <summary>
    /// Any EventSystem raycast hit at the mouse position counts as UI, so a tap on a button or
    /// panel never reaches the image layers.
    /// </summary>
    private bool IsPointerOverUIObject()
    {
        var mousePosition = Input.mousePosition;
        var eventDataCurrentPosition = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { position = new Vector2(mousePosition.x, mousePosition.y) };
        var results = new System.Collections.Generic.List<UnityEngine.EventSystems.RaycastResult>();
        UnityEngine.EventSystems.EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
        return results.Count > 0;
    }

    public void Tick()
    {
        if (Input.GetMouseButtonUp(0))
        {
            // The tap goes on only when ViewerCameraManager reports a TouchPhase of Canceled or
            // Began; any other phase drops it.
            if (_pinchZoom.TouchPhase == TouchPhase.Canceled || _pinchZoom.TouchPhase == TouchPhase.Began)
            {
                if (!IsPointerOverUIObject())
                {
                    if (_currentSymbol != null)
                    {
                        RaycastHit hit;

                        Vector3 pos = Input.mousePosition;

                        // Positions off the screen are rejected; for example, on a 1080-pixel-wide
                        // screen x = 1080 fails the strict less-than test.
                        if (pos.x >= 0 && pos.x < Screen.width && pos.y >= 0 && pos.y < Screen.height)
                        {
                            Ray ray = Camera.main.ScreenPointToRay(pos);

                            // Only colliders within 1000 units of the main camera along the tap
                            // ray can be hit.
                            if (Physics.Raycast(ray, out hit, 1000))
                            {
                                if (hit.transform != null)
                                {
                                    var layerImageItem = hit.transform.GetComponent<LayerImageItem>();

                                    if (layerImageItem != null)
                                    {
                                        // Layer images that are already used ignore taps.
                                        if (!layerImageItem.IsUsed)
                                        {
                                            // ScreenToWorldPoint returns a Vector3, which becomes
                                            // a Vector2 here and drops z.
                                            CheckClick(_currentSymbol, layerImageItem, Camera.main.ScreenToWorldPoint(pos), hit.transform);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Debounces taps. With no check pending, it starts one. With one pending, a tap within 2 *
    /// ZoomCoef of the last checked position cancels it, so a double tap does nothing; for example,
    /// ZoomCoef 1.5 gives a 3-unit radius, and a tap 2 units away cancels. A farther tap starts its
    /// own check while the earlier one keeps running.
    /// </summary>
    private void CheckClick(LayerSymbolItem symbolItem, LayerImageItem item, Vector2 clickPosition, Transform targetTransform = null)
    {
        if (_clickCheckedCoroutine == null)
        {
            _clickCheckedCoroutine = _coroutineManager.StartCoroutine(ClickCheckedCoroutine(symbolItem, item, clickPosition, targetTransform));
        }
        else
        {
            var distance = Vector2.Distance(_lastClickPostition, clickPosition);
            if (distance < (2.0f * _pinchZoom.ZoomCoef))
            {
                _coroutineManager.StopCoroutine(_clickCheckedCoroutine);
                _clickCheckedCoroutine = null;
            }
            else
            {
                _clickCheckedCoroutine = _coroutineManager.StartCoroutine(ClickCheckedCoroutine(symbolItem, item, clickPosition, targetTransform));
            }
        }
    }

    /// <summary>
    /// Waits for a possible second tap, then judges the tap with ClickChecked. It runs ClickAction
    /// on a pass, or plays the wrong-tap sound with a heavy vibration on a fail.
    /// </summary>
    public System.Collections.IEnumerator ClickCheckedCoroutine(LayerSymbolItem symbolItem, LayerImageItem item, Vector2 clickPosition, Transform targetTransform = null)
    {
        // Set before the first yield, so it is already updated when StartCoroutine returns to
        // CheckClick.
        _lastClickPostition = clickPosition;

        if (!TutorialManager.Activate)
        {
            // For example, a DoubleTapDelay of 0.3 gives a 0.2-second window for a cancelling
            // second tap; tutorial taps skip the wait.
            yield return new WaitForSeconds(_gameConfig.DoubleTapDelay / 1.5f);
        }

        if (ClickChecked(symbolItem, item, targetTransform))
        {
            ClickAction(symbolItem, item, clickPosition, targetTransform);
        }
        else
        {
            AudioManager.Instance.PlayOneShot(GameEnums.Sounds.ColoringWrong);
            _vibroManager.PlayVibroHeavy();
        }

        // The tutorial's check ends inside StartCoroutine, before CheckClick stores its handle;
        // waiting a frame lets the handle clear.
        if (TutorialManager.Activate)
        {
            yield return null;
        }

        // A later tap's check may have taken the handle; only the latest tap's check clears it.
        if (_lastClickPostition == clickPosition)
        {
            _clickCheckedCoroutine = null;
        }
    }

    /// <summary>
    /// Decides whether the selected symbol may act on the tapped image. Outside the tutorial, a
    /// Symbol needs matching keys, while MagicWard and AllIn always pass. In the tutorial, each
    /// type also needs TutorialManager.CheckAction for its step to return true. Any other item type
    /// returns false.
    /// </summary>
    private bool ClickChecked(LayerSymbolItem symbolItem, LayerImageItem item, Transform targetTransform = null)
    {
        switch (symbolItem.ItemType)
        {
            case GameEnums.Symboltems.Symbol:
                {
                    if (item.Key == symbolItem.Key)
                    {
                        // In the tutorial, CheckAction runs only after the keys have matched.
                        if (!TutorialManager.Activate || _tutorialManager.CheckAction(GameEnums.TutorialAction.SymbolAction))
                        {
                            return true;
                        }
                    }
                }
                break;

            case GameEnums.Symboltems.MagicWard:
                {
                    // Since && binds tighter than ||, in the tutorial the tapped key must belong
                    // to the third symbol (index 2), and CheckAction runs only after that match.
                    if (!TutorialManager.Activate
                        || _assetImage.GetSymbols().FindIndex(i => i.Key == item.Key) == 2 && _tutorialManager.CheckAction(GameEnums.TutorialAction.MagicWardAction))
                    {
                        return true;
                    }
                }
                break;

            case GameEnums.Symboltems.AllIn:
                {
                    // Same rule as MagicWard, but with the fourth symbol (index 3) and the AllIn
                    // tutorial action.
                    if (!TutorialManager.Activate
                        || _assetImage.GetSymbols().FindIndex(i => i.Key == item.Key) == 3 && _tutorialManager.CheckAction(GameEnums.TutorialAction.AllInAction))
                    {
                        return true;
                    }
                }
                break;
        }

        return false;
    }

    /// <summary>
    /// Applies a passed tap. Each branch plays the right-tap sound and a light vibration, fires
    /// ActionLayerImageSignal for the affected images, then fires UseSymbolSignal for the consumed
    /// symbols. A null symbol does nothing.
    /// </summary>
    public void ClickAction(LayerSymbolItem symbolItem, LayerImageItem item, Vector2 clickPosition, Transform targetTransform = null)
    {
        if (symbolItem == null)
        {
            return;
        }

        switch (symbolItem.ItemType)
        {
            case GameEnums.Symboltems.Symbol:
                {
                    AudioManager.Instance.PlayOneShot(GameEnums.Sounds.ColoringRight);
                    _vibroManager.PlayVibroLight();

                    // A zero position means no tap point was given, so the current mouse position
                    // is converted instead.
                    if (clickPosition == Vector2.zero)
                    {
                        clickPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                    }

                    // The point is made local to the tapped object, so targetTransform must not be
                    // null on this path.
                    clickPosition = targetTransform.InverseTransformPoint(clickPosition);

                    _actionLayerImageSignal.Fire(item, clickPosition);
                    _useSymbolSignal.Fire(symbolItem);
                }
                break;

            case GameEnums.Symboltems.MagicWard:
                {
                    AudioManager.Instance.PlayOneShot(GameEnums.Sounds.ColoringRight);
                    _vibroManager.PlayVibroLight();

                    // Selects every unused image sharing the tapped image's key.
                    var images = _assetImage.GetImages().Where(i => !i.IsUsed && item.Key == i.Key);
                    foreach (var image in images)
                    {
                        // A transform's own position, expressed in its local space, is its origin,
                        // so each image gets a point at or near zero.
                        clickPosition = image.transform.InverseTransformPoint(image.transform.position);

                        _actionLayerImageSignal.Fire(image, clickPosition);
                    }

                    // Consumes the symbol matching the tapped key and then the MagicWard item
                    // itself; First throws if no symbol has that key.
                    _useSymbolSignal.Fire(_assetImage.GetSymbols().First(s => s.Key == item.Key));
                    _useSymbolSignal.Fire(symbolItem);
                }
                break;

            case GameEnums.Symboltems.AllIn:
                {
                    AudioManager.Instance.PlayOneShot(GameEnums.Sounds.ColoringRight);
                    _vibroManager.PlayVibroLight();

                    // Every unused image is acted on, whatever its key.
                    var images = _assetImage.GetImages().Where(i => !i.IsUsed);
                    foreach (var image in images)
                    {
                        clickPosition = image.transform.InverseTransformPoint(image.transform.position);

                        _actionLayerImageSignal.Fire(image, clickPosition);
                    }

                    // Fires UseSymbolSignal for every symbol of the asset, then for the AllIn
                    // item.
                    foreach (var symbol in _assetImage.GetSymbols())
                    {
                        _useSymbolSignal.Fire(symbol);
                    }

                    _useSymbolSignal.Fire(symbolItem);
                }
                break;
        }
    }

    /// <summary>
    /// Selects a symbol, or deselects when given null. Only Symbol-type items are recolored: the
    /// old one gets SymbolDisabledColor and the new one SymbolEnabledColor. Selecting the current
    /// symbol again does nothing.
    /// </summary>
    private void SetSymbol(LayerSymbolItem symbol)
    {
        if (_currentSymbol != symbol)
        {
            if (_currentSymbol != null && _currentSymbol.ItemType == GameEnums.Symboltems.Symbol)
            {
                _currentSymbol.SetColor(_gameConfig.SymbolDisabledColor);
            }

            _currentSymbol = symbol;

            if (_currentSymbol != null && _currentSymbol.ItemType == GameEnums.Symboltems.Symbol)
            {
                _currentSymbol.SetColor(_gameConfig.SymbolEnabledColor);
            }
        }
    }

    private void OnProgressSymbol(LayerSymbolItem symbol, float value)
    {
    }

    private void OnSharingZoomin()
    {
        // Deselection goes through SetSymbolSignal, so every listener, including this class's
        // SetSymbol, sees it; the saved value may be null.
        _saveCurrentSymbol = _currentSymbol;

        if (_currentSymbol != null)
        {
            _setSymbolSignal.Fire(null);
        }
    }

    private void OnSharingZoomout()
    {
        // Nothing is reselected if no symbol was active when zooming in.
        if (_saveCurrentSymbol != null)
        {
            _setSymbolSignal.Fire(_saveCurrentSymbol);
        }
    }
}
