/*
 * A top free-trial banner that animates its button between two text states as the banner opens and
 * closes. It cross-fades two CanvasGroups and widens the button layout's side padding. Open and
 * close events start a per-frame coroutine, stopping any animation still running, and also move a
 * bottom scroll snap to page 0 or 1. Without either subscription state, the banner and its grid
 * entry are turned off.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;


public class UITopFreeTrialBanner : UIFreeTrialBanner {
    [SerializeField]
    protected CanvasGroup _hiddingButtonText;
    [SerializeField]
    protected CanvasGroup _showingButtonText;
    [SerializeField]
    protected LayoutGroup _buttonLayoutGroup;
    [SerializeField]
    protected ScrollSnapBase _bottomScrollSnap;
    [SerializeField]
    protected VerticalLayoutGroup _bottomTextGrid;
    [SerializeField]
    protected GameObject _rectInGroup;
    [SerializeField]
    protected float _scaledSpeed = 1f;

    private float _startScale;
    private RectTransform _gridRectTransform;
    private Coroutine _updateSizeCoroutine;
    
    protected float _scaledSize;
    protected bool _setScaledSize;

    protected override void Awake() {
        base.Awake();
        if (gameObject.activeSelf) {
            _gridRectTransform = _buttonLayoutGroup.GetComponent<RectTransform>();
            // The starting left padding is the closed-state padding that the closing animation
            // returns to.
            _startScale = _buttonLayoutGroup.padding.left;
            _onOpenedBanner.AddListener(OnOpenBanner);
            _onClosedBanner.AddListener(OnCloseBanner);
        } else {
            // An inactive banner hides its grid entry a frame later instead of hooking the open
            // and close events.
            _coroutineManager.StartCoroutine(DisableGridBanner());
        }
        // The bottom text's top padding shrinks by the safe area's y value.
        _bottomTextGrid.padding.top -= (int)ScreenManager.GetSafeArea().y;
    }

    protected virtual IEnumerator DisableGridBanner() {
        yield return null;
        _rectInGroup.SetActive(false);
    }

    protected override void SetSubscription(bool status) {
        // Without either subscription state, the banner plays its close animation if active, hides
        // itself, and hides its grid entry a frame later.
        if (_iapManager.NonSubscriptions() || _iapManager.HasSubscription()) {
            base.SetSubscription(status);
            _rectInGroup.SetActive(!status);
        } else {
            if (gameObject.activeSelf) {
                OnCloseBanner();
            }
            _coroutineManager.StartCoroutine(DisableGridBanner());
            gameObject.SetActive(false);
        }

        // A true status always starts the closing animation.
        if (status) {
            OnCloseBanner();
        }
    }

    protected override void OnOpenClick() {
        // While the status is set, the open button starts the free trial instead of the base
        // action.
        if (_currentStatus) {
            TryFree();
        } else {
            base.OnOpenClick();
        }
    }

    protected void OnOpenBanner() {
        if (_updateSizeCoroutine != null) {
            _coroutineManager.StopCoroutine(_updateSizeCoroutine);
        }
        _bottomScrollSnap.ChangePage(0);
        _updateSizeCoroutine = _coroutineManager.StartCoroutine(ChangeButtonSizeCoroutine(true));
    }

    protected void OnCloseBanner() {
        if (_updateSizeCoroutine != null) {
            _coroutineManager.StopCoroutine(_updateSizeCoroutine);
        }
        _bottomScrollSnap.ChangePage(1);
        _updateSizeCoroutine = _coroutineManager.StartCoroutine(ChangeButtonSizeCoroutine(false));
    }

    private IEnumerator ChangeButtonSizeCoroutine(bool isOpen) {
        if (!_setScaledSize) {
            var buttonRectTransform = _buttonLayoutGroup.GetComponent<RectTransform>();
            // The open padding is computed once and reused: half of the parent's width minus the
            // button's width and x offset, for example (1000 - 400 - 100) / 2 = 250.
            _scaledSize = ((_buttonLayoutGroup.transform.parent.GetComponent<RectTransform>().rect.width - buttonRectTransform.sizeDelta.x - buttonRectTransform.anchoredPosition.x) / 2);
            _setScaledSize = true;
        }
        float showValue = 0;

        // showValue grows by deltaTime * _scaledSpeed and is clamped to 1. The frame after it
        // reaches 1 applies the end state and the loop breaks, so at speed 1 the animation lasts
        // about a second; closing runs the same values in reverse.
        while (Mathf.Abs(showValue) <= 1) {
            yield return null;
            if (isOpen) {
                UpdatePosition(showValue);
            } else {
                UpdatePosition(1 - showValue);
            }
            if (Mathf.Abs(showValue) < 1) {
                showValue += Time.deltaTime * _scaledSpeed;
                showValue = Mathf.Clamp01(showValue);
            } else {
                break; 
            }
        }
    }

    private void UpdatePosition(float value) {
        // The alphas run past 0 and 1, so each text is fully faded before the end: the hiding text
        // falls to 1 at a value of about 0.083 and to 0 at about 0.917.
        _hiddingButtonText.alpha = Mathf.Lerp(1.1f, -0.1f, value);
        _showingButtonText.alpha = Mathf.Lerp(-0.1f, 1.1f, value);
        var padding = Mathf.RoundToInt(Mathf.Lerp(_startScale, _scaledSize, value));
        _buttonLayoutGroup.padding.left = padding;
        _buttonLayoutGroup.padding.right = padding;
        // Editing the padding fields in place does not mark the layout dirty, so a rebuild is
        // requested here.
        LayoutRebuilder.MarkLayoutForRebuild(_gridRectTransform);
    }
}
