/*
 * Shows or hides a back button as a ScrollRect scrolls, by fading it with a UICanvasAlphaTween and
 * switching its CanvasGroup. Initialize must run first: it records a y threshold and subscribes to
 * the scroll's value changes. Each change then picks show or hide from the tracked rect's
 * position, the scroll velocity and the scroll direction since the previous change. Each show or
 * hide runs as a coroutine on the injected CoroutineManager.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

public class UIAdvancedBackButton : MonoBehaviour {
    [SerializeField]
    private Button _button;
    [SerializeField]
    private ScrollRect _scrollRect;
    [SerializeField]
    private CanvasGroup _canvasGroup;
    [SerializeField]
    private UICanvasAlphaTween _tweener;
    [Inject]
    private CoroutineManager _coroutineManager;

    private Coroutine _showHideCoroutine;
    private RectTransform _rect;
    private float _startPosition;
    /// <summary>
    /// Normalized position from the previous scroll event, used to tell the scroll direction.
    /// </summary>
    private Vector2 _currentPosition = Vector2.one; 

    public Button.ButtonClickedEvent onClick {
        get {
            return _button.onClick;
        }
    }

    /// <summary>
    /// startRect sets the y threshold; while trackedRect is at or below it, the button stays
    /// hidden.
    /// </summary>
    public void Initialize(RectTransform startRect, RectTransform trackedRect) {
        _rect = trackedRect;
        _startPosition = startRect.position.y;
        _scrollRect.onValueChanged.AddListener(OnScrollRectValueChange);
    }

    private void OnScrollRectValueChange(Vector2 position) {
        if (_rect == null) {
            return;
        }

        // A clamped scroll always hides the button and skips the other checks, but still records
        // the position.
        if (_scrollRect.movementType == ScrollRect.MovementType.Clamped) {
            Activate(false);
            _currentPosition = position;
            return;
        }

        if (_rect.position.y <= _startPosition) {
            Activate(false);
        } else if (Mathf.Abs(_scrollRect.velocity.y) <= _rect.sizeDelta.y) {
            // Slow scrolling shows the button: with a tracked rect 200 tall, a vertical velocity
            // of -150 passes (150 <= 200), while -900 falls through to the direction checks.
            Activate(true);
        } else if (_currentPosition.y < position.y) {            
            // ScrollRect's normalized y grows toward the top of the content, so a rising value
            // shows the button during a fast scroll back up.
            Activate(true);
        } else if (position.y > 0) {
            Activate(false);
        } 
        
  
        _currentPosition = position;
    }

    private void Activate(bool activate) {
        // Stopping the pending coroutine means only the latest show or hide request takes effect.
        if (_showHideCoroutine != null) {
            _coroutineManager.StopCoroutine(_showHideCoroutine);
        }

        _showHideCoroutine = _coroutineManager.StartCoroutine(ActivateCoroutine(activate));
    }

    private IEnumerator ActivateCoroutine(bool activate) {
        // Nothing happens when the CanvasGroup is already in the requested state; a hide waits one
        // frame before it applies.
        if (_canvasGroup.interactable != activate) {
            if (!activate) {
                yield return null;
            }
            _canvasGroup.blocksRaycasts = _canvasGroup.interactable = activate;
            _tweener.Play(activate, null);
        }

        _showHideCoroutine = null;
    }
}
