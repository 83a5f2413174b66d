/*
 * Shows one colour symbol of the picture as a button with a progress bar, fades and scales the
 * symbol with camera zoom, and on a long press selects it and flies the camera to where that
 * symbol sits in the image. The prefab template (the instance with no symbol at Awake) stores
 * itself in a static field and deactivates; clones made by UISymbolPage read their injected
 * signals and managers through that template. Progress signals fill the bar, and reaching 1 marks
 * the item done, shrinks and moves it out, then hides it and rebuilds the parent layout. Pointer
 * down asks for the matching layer image, pointer up cancels the pending search, the pulse effect
 * and any camera motion.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

public class UISymbolItem : UIActionItem, IPointerDownHandler, IPointerUpHandler
{
    #region Fields
    [SerializeField] protected Slider _progressBar;
    [SerializeField] protected Image _progressBarBackground;
    [SerializeField] protected Image _progressBarImage;

    [SerializeField] protected Image                   _pressedBackground;
    [SerializeField] protected UIImageColorTween       _pressedBackgroundColorTweener;
    [SerializeField] protected UIRectTransformTweenScale _pressedBackgroundScaleTweener;

    // DI
    [Inject] protected ProgressSymbolSignal    progressSymbolSignal = null;
    [Inject] protected CameraZoomSignal        zoomSignal           = null;
    [Inject] protected FindLayerImageBySymbolSignal findLayerImageBySymbolSignal = null;
    [Inject] private CameraManager         cameraManager        = null;
    [Inject] private ViewerCameraManager   pinchZoom            = null;
    // DI

    private static UISymbolItem _instance;

    protected bool  _done;
    protected float _currentZoom;

    private bool  _pointerDown;
    private Coroutine _backgroundPressedEffectCoroutine;
    private Coroutine _searchSymbolCoroutine;
    private bool  _zooming;

    #endregion

    #region Properties
    /// <summary>
    /// These properties read the template's injected fields, so clones created by Instantiate use
    /// the template's services rather than their own fields.
    /// </summary>
    private ProgressSymbolSignal    _progressSymbolSignal    { get { return _instance.progressSymbolSignal; } }
    private CameraZoomSignal        _zoomSignal              { get { return _instance.zoomSignal; } }
    private FindLayerImageBySymbolSignal _findLayerImageBySymbolSignal { get { return _instance.findLayerImageBySymbolSignal; } }
    private CameraManager           _cameraManager           { get { return _instance.cameraManager; } }
    private ViewerCameraManager     _pinchZoom               { get { return _instance.pinchZoom; } }
    #endregion

    #region Functions
    #region Mono
    protected override void Awake()
    {
        base.Awake();
        // Only the template has no symbol yet at Awake; it becomes the shared instance and is
        // hidden so it never shows as an item.
        if (_symbol == null)
        {
            _instance = this;
            gameObject.SetActive(false);
        }
    }
    #endregion

    public override void SetSymbol(LayerSymbolItem symbol, int index)
    {
        base.SetSymbol(symbol, index);

        _rawImage.texture = symbol.Texture;

        _backgroundImage.color = _symbol.Color;

        UIColoringEffect coloringEffect = _rawImage.GetComponent<UIColoringEffect>() ?? _rawImage.gameObject.AddComponent<UIColoringEffect>();

        if(coloringEffect != null)
        {
            // Grey level with 0.3/0.59/0.11 weights decides contrast: white (1,1,1) gives 1.0 >
            // 0.6, so a half-transparent black overlay and darkened bars are used; pure red
            // (1,0,0) gives 0.3, so a white overlay and lightened bars.
            float greyColorValue = _symbol.Color.r * 0.3f + _symbol.Color.g * 0.59f + _symbol.Color.b * 0.11f;

            if(greyColorValue > 0.6f)
            {
                coloringEffect.SetColor(new Color(0, 0, 0, 0.5f));
                _progressBarImage.color = Color.Lerp(_symbol.Color, Color.black, 0.35f);
                _progressBarBackground.color = Color.Lerp(_symbol.Color, Color.black, 0.15f);
            }
            else
            {
                coloringEffect.SetColor(Color.white);
                _progressBarImage.color = Color.Lerp(_symbol.Color, Color.white, 0.3f);
                _progressBarBackground.color = Color.Lerp(_symbol.Color, Color.white, 0.5f);
            }

            // The pressed highlight takes the bar background colour at half alpha, and the colour
            // tweener is reinitialised so it animates from this new colour.
            _pressedBackground.color = new Color(   _progressBarBackground.color.r,
                                            _progressBarBackground.color.g,
                                            _progressBarBackground.color.b, 0.5f);

            _pressedBackgroundColorTweener.InitializeValues();
        }

        // Starts at zoom 1 so the symbol's opacity and material zoom match the fully zoomed-out
        // state before any zoom signal arrives.
        OnZoomingTexture(1);

        _zoomSignal.Listen(OnZoomingTexture);
        _progressSymbolSignal.Listen(OnProgressSymbol);
    }

    /// <summary>
    /// Maps zoom 0..1 to symbol opacity (SymbolsOpacity.y at 0 to .x at 1, clamped to 0..1) unless
    /// this symbol is selected, and to material zoom by evaluating the curve at 1 - zoom within
    /// MinMaxMaterialZoom; the last zoom is kept to restore opacity on deselect.
    /// </summary>
    protected virtual void OnZoomingTexture(float zoom)
    {
        _currentZoom = zoom;
        if (!_isActive)
        {
            _symbol.SetOpacity(Mathf.Clamp01(Mathf.Lerp(_gameConfig.SymbolsOpacity.y, _gameConfig.SymbolsOpacity.x, zoom)));
        }
        zoom = Mathf.Lerp(_gameConfig.MinMaxMaterialZoom.x, _gameConfig.MinMaxMaterialZoom.y, _gameConfig.MaterialZoomCurve.Evaluate(1 - zoom));
        _symbol.SetZoom(zoom);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // The template has no symbol and never subscribed, so only real items reset their symbol
        // and unsubscribe.
        if (_symbol != null)
        {
            OnZoomingTexture(1);
            _zoomSignal.Unlisten(OnZoomingTexture);
            _progressSymbolSignal.Unlisten(OnProgressSymbol);
        }
    }

    #region SIGNALS
    protected override void OnSetSymbol()
    {
        // In the tutorial only the first two items are selectable, each when its own tutorial step
        // (SymbolSelect for index 0, Symbol2Select for index 1) is expected.
        if (!TutorialManager.Activate ||
            (_index == 0 && _tutorialManager.CheckAction(GameEnums.TutorialAction.SymbolSelect)) ||
            (_index == 1 && _tutorialManager.CheckAction(GameEnums.TutorialAction.Symbol2Select)))
        {
            AudioManager.Instance.PlayOneShot(GameEnums.Sounds.Symbol);
            base.OnSetSymbol();
        }
    }

    protected override void OnSetSymbol(LayerSymbolItem symbol)
    {
        // A finished symbol ignores selection changes; the selected one is fully opaque, the
        // others go back to zoom-based opacity.
        if (!_done)
        {
            base.OnSetSymbol(symbol);
            if (_isActive)
            {
                _symbol.SetOpacity(1);
            }
            else
            {
                OnZoomingTexture(_currentZoom);
            }
        }
    }

    protected virtual void OnProgressSymbol(LayerSymbolItem symbol, float progress)
    {
        // Matches by Key and ignores updates once done; progress of 1 or more ends the item and
        // deselects it before the completion effect runs.
        if (_symbol.Key == symbol.Key && !_done)
        {
            _coroutineManager.StartCoroutine(OnProgressSetCoroutine(progress));
            if (progress >= 1)
            {
                _done = true;
                _isActive = false;
                _coroutineManager.StartCoroutine(OnCompleteSymbolEffect());
            }
        }
    }

    protected virtual IEnumerator OnProgressSetCoroutine(float progress)
    {
        // Raises the bar by Time.deltaTime per frame until it reaches the target, so filling from
        // 0 to 1 takes about one second.
        while (_progressBar.value < progress)
        {
            _progressBar.value += Time.deltaTime;
            yield return null;
        }
    }

    protected virtual IEnumerator OnCompleteSymbolEffect()
    {
        bool isFinish = false;
        _shadowImage.enabled = false;
        // The scale-to-zero callback sets isFinish; the coroutine waits for both the move and the
        // scale before hiding the item.
        OnScaleSymbolItem(_symbol, Vector2.zero, false, 5, () => { isFinish = true; });

        if (_moovingCoroutine != null)
        {
            _coroutineManager.StopCoroutine(_moovingCoroutine);
        }

        yield return _coroutineManager.StartCoroutine(MoovingEffectCoroutine(_container.localPosition, (_finishPosition - _startPosition), false));

        yield return new WaitUntil(()=>isFinish);

        gameObject.SetActive(false);

        // Rebuilding the parent layout lets the remaining items close the gap left by the hidden
        // one.
        LayoutRebuilder.MarkLayoutForRebuild(transform.parent.GetComponent<RectTransform>());
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!_done && !TutorialManager.Activate)
        {
            _pointerDown = true;
            // The signal returns the matching layer image through StartSearching, which starts the
            // long-press wait.
            _findLayerImageBySymbolSignal.Fire(_symbol, StartSearching);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        _pointerDown = false;
        if(_searchSymbolCoroutine != null)
        {
            _coroutineManager.StopCoroutine(_searchSymbolCoroutine);
            _searchSymbolCoroutine = null;
        }
        StopBackgroundPressedEffect();
        if (_zooming)
        {
            _zooming = false;
            _cameraManager.OnZoomingStop();
            _cameraManager.OnTranslateStop();
        }
    }

    #region HUD
    private void StartSearching(LayerImageItem image)
    {
        // Ignores a second callback while a search is already pending.
        if(_searchSymbolCoroutine == null)
        {
            _searchSymbolCoroutine = _coroutineManager.StartCoroutine(SearchSymbolCoroutine(image));
        }
    }

    private IEnumerator SearchSymbolCoroutine(LayerImageItem image)
    {
        // A hold under 0.5 s does nothing, since pointer up stops this coroutine or clears
        // _pointerDown; on a longer hold an unselected symbol is selected and given another 0.5 s
        // first.
        yield return new WaitForSeconds(.5f);
        if (_pointerDown)
        {
            if (!_isActive)
            {
                OnSetSymbol();
                yield return new WaitForSeconds(.5f);
            }

            StopBackgroundPressedEffect();
            _backgroundPressedEffectCoroutine = _coroutineManager.StartCoroutine(BackgroundPressedEffectCoroutine());

            Vector3 size = image.GetSize();
            Vector3 center = image.GetCenter();
            // Target zoom is twice the image's largest side times the camera scale, clamped to the
            // ortho range and divided by its maximum. Example: size 3x5, scale 1 gives 10; with
            // range 2..20 it becomes 10/20 = 0.5.
            float zoomValue = Mathf.Max(size.x, size.y) * _cameraManager.GetScaleCoef() * 2;
            zoomValue = Mathf.Clamp(zoomValue, _pinchZoom.CameraMinMaxOrthoZoom.x, _pinchZoom.CameraMinMaxOrthoZoom.y) / _pinchZoom.CameraMinMaxOrthoZoom.y;
            // _zooming lets pointer up stop the camera zoom and translation started here.
            _zooming = true;
            _cameraManager.OnZooming(_pinchZoom.ZoomCoef > zoomValue, zoomValue, -1, Mathf.Abs(zoomValue - _pinchZoom.ZoomCoef));
            _cameraManager.OnTranslate( _pinchZoom.ZoomCoef > zoomValue, center, -1);
        }
        _searchSymbolCoroutine = null;
    }


    /// <summary>
    /// Stops the pulse and snaps both tweeners back with Stop(true); nothing happens if no pulse is
    /// running.
    /// </summary>
    private void StopBackgroundPressedEffect()
    {
        if(_backgroundPressedEffectCoroutine != null)
        {
            _coroutineManager.StopCoroutine(_backgroundPressedEffectCoroutine);
            _backgroundPressedEffectCoroutine = null;
            _pressedBackgroundColorTweener.Stop(true);
            _pressedBackgroundScaleTweener.Stop(true);
        }
    }

    private IEnumerator BackgroundPressedEffectCoroutine()
    {
        _pressedBackgroundColorTweener.Stop(true);
        _pressedBackgroundScaleTweener.Stop(true);

        // Pulses the highlight one second on, one second off while the pointer stays down.
        while (_pointerDown)
        {
            _pressedBackgroundColorTweener.Play(true);
            _pressedBackgroundScaleTweener.Play(true);
            yield return new WaitForSeconds(1f);
            _pressedBackgroundColorTweener.Stop(true);
            _pressedBackgroundScaleTweener.Stop(true);
            yield return new WaitForSeconds(1f);
        }

        _backgroundPressedEffectCoroutine = null;
    }
    #endregion
    #endregion
    #endregion
}
