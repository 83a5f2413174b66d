/*
 * Base behaviour for a selectable symbol button in a UI strip. After SetSymbol binds a symbol and
 * its position index, a click fires the set-symbol signal. Every bound item that has not since
 * been disabled hears that signal and resizes toward the enabled or disabled size from GameConfig.
 * The first viewer-tween signal slides each item's container into place, staggered by index.
 * Injected services are read through a static reference to the first item that ran Awake, and all
 * coroutines run on the shared CoroutineManager rather than on the item itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

public abstract class UIActionItem : MonoBehaviour {

    [SerializeField] protected Vector3 _startPosition = new Vector3(0f, -100f, 0f);
    [SerializeField] protected Vector3 _finishPosition = Vector3.zero;
    [SerializeField] protected RawImage _rawImage;
    [SerializeField] protected Button _button;
    [SerializeField] protected Image _backgroundImage;
    [SerializeField] protected RectTransform _container;
    [SerializeField] protected RectTransform _rectTransform;
    [SerializeField] protected Image _shadowImage;
    [SerializeField] protected float _movementSpeed = 2f;
    [Inject] protected GameConfig gameConfig;
    [Inject] protected CoroutineManager coroutineManager;
    [Inject] protected TutorialManager tutorialManager;
    [Inject] protected SetSymbolSignal setSymbolSignal;
    [Inject] private PlayViewerTweenSignal playViewerTweenSignal;

    /// <summary>
    /// Set by the first Awake; the protected service properties below read from this instance, not
    /// from the calling item's own injected fields.
    /// </summary>
    private static UIActionItem _instance;
    protected LayerSymbolItem _symbol;
    protected bool _isActive;
    protected Coroutine _scalingCoroutine;
    protected Coroutine _moovingCoroutine;
    protected int _index;
    protected bool _firstStart = true;

    protected GameConfig _gameConfig { get { return _instance.gameConfig; } }
    protected CoroutineManager _coroutineManager { get { return _instance.coroutineManager; } }
    protected TutorialManager _tutorialManager { get { return _instance.tutorialManager; } }
    protected SetSymbolSignal _setSymbolSignal { get { return _instance.setSymbolSignal; } }
    private PlayViewerTweenSignal _playViewerTweenSignal { get { return _instance.playViewerTweenSignal; } }

    protected virtual void Awake() {
        if(_instance == null) {
            _instance = this;
        }
    }

    public virtual void SetSymbol(LayerSymbolItem symbol, int index) {
        _index = index;
        _symbol = symbol;
        _button.onClick.AddListener(OnSetSymbol);
        _setSymbolSignal.Listen(OnSetSymbol);
        _playViewerTweenSignal.Listen(PlayViewerTween);
    }

    /// <summary>
    /// Unsubscribes only once SetSymbol has stored a non-null symbol.
    /// </summary>
    protected virtual void OnDisable() {
        if(_symbol != null) {
            _setSymbolSignal.Unlisten(OnSetSymbol);
            _playViewerTweenSignal.Unlisten(PlayViewerTween);
        }
    }

    protected virtual void PlayViewerTween() {
        if(_firstStart) {
            _firstStart = false;
            if(_coroutineManager != null) {
                _moovingCoroutine = _coroutineManager.StartCoroutine(MoovingEffectCoroutine(_startPosition, _finishPosition, true));
            }
        }
    }

    /// <summary>
    /// Waits _index / 10 seconds first (index 3 waits 0.3 s). Each frame t is the progress so far
    /// plus deltaTime times speed, so t grows by about deltaTime * speed per frame; at speed 2 the
    /// default 100-unit path takes roughly half a second. Vector3.Lerp clamps t, the loop stops
    /// within one unit of the target, and equal start and finish positions skip it.
    /// </summary>
    protected virtual IEnumerator MoovingEffectCoroutine(Vector3 startPosition, Vector3 finishPosition, bool waiting) {
        _container.localPosition = startPosition;
        if(waiting) {
            yield return new WaitForSeconds((float)_index / 10f);
        }
        float distance = Vector3.Distance(startPosition, finishPosition);
        float startDistance = distance;
        while(distance > 1f) {
            _container.localPosition = Vector3.Lerp(startPosition, finishPosition, Time.deltaTime * _movementSpeed + (1f - distance / startDistance));
            yield return null;
            // The coroutine lives on CoroutineManager, so it can outlast this item; it stops if
            // the container has been destroyed.
            if(_container == null) {
                yield break;
            }
            distance = Vector3.Distance(_container.localPosition, finishPosition);
        }
    }

    protected virtual void OnSetSymbol() {
        _setSymbolSignal.Fire(_symbol);
    }

    protected virtual void OnSetSymbol(LayerSymbolItem symbol) {
        _isActive = symbol == _symbol;
        if(_isActive) {
            OnScaleSymbolItem(symbol, _gameConfig.UISymbolEnabledSize, true);
        } else {
            OnScaleSymbolItem(symbol, _gameConfig.UISymbolDisabledSize, false);
        }
    }

    /// <summary>
    /// Stops any running resize first, so two coroutines never drive sizeDelta at once.
    /// </summary>
    protected virtual void OnScaleSymbolItem(LayerSymbolItem symbol, Vector2 scale, bool fakeScale = false, float speed = 10f, Action callback = null) {
        if(_scalingCoroutine != null) {
            _coroutineManager.StopCoroutine(_scalingCoroutine);
        }
        _scalingCoroutine = _coroutineManager.StartCoroutine(OnScaleSymbolItemCoroutine(scale, fakeScale, speed, callback));
    }

    /// <summary>
    /// Each frame closes speed * deltaTime of the remaining gap, easing out: at speed 10 and 60 fps
    /// that is about 17 % per frame. With fakeScale it first overshoots to 105 % of the target and
    /// then settles back. Marking the parent for rebuild lets its layout reflow the siblings during
    /// the resize.
    /// </summary>
    protected virtual IEnumerator OnScaleSymbolItemCoroutine(Vector2 scale, bool fakeScale, float speed, Action callback = null) {
        if(fakeScale) {
            Vector2 faceScaleValue = scale * 1.05f;
            while(Vector2.Distance(_rectTransform.sizeDelta, faceScaleValue) > 1f) {
                _rectTransform.sizeDelta = Vector2.Lerp(_rectTransform.sizeDelta, faceScaleValue, Time.deltaTime * speed);
                LayoutRebuilder.MarkLayoutForRebuild(this.transform.parent.GetComponent<RectTransform>());
                yield return null;
            }
        }

        while(Vector2.Distance(_rectTransform.sizeDelta, scale) > 1f) {
            _rectTransform.sizeDelta = Vector2.Lerp(_rectTransform.sizeDelta, scale, Time.deltaTime * speed);
            LayoutRebuilder.MarkLayoutForRebuild(this.transform.parent.GetComponent<RectTransform>());
            yield return null;
        }

        if(callback != null) {
            callback();
        }
    }
}
