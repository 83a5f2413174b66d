/*
 * Base for back actions triggered by the button or the Escape key, which can require several
 * presses within a timeout before the subclass's OnClick runs. Each press raises a counter and, if
 * no check is pending, starts CheckClickCoroutine on the injected CoroutineManager.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

[RequireComponent(typeof(Button))]
public abstract class UIPressBackToAction : MonoBehaviour {
    [SerializeField]
    protected Button _button;
    [SerializeField]
    protected bool _clickAction = true;
    [SerializeField]
    protected int _countClickToAction = 1;
    [SerializeField]
    protected float _timeout = 1f;
    private int _currentCountClicks;
    private float _currentTimeot;
    [Inject]
    protected CoroutineManager _coroutineManager;

    protected abstract void OnClick();

    private Coroutine _currentCoroutine;

    protected virtual void Awake() {
        // With _clickAction off, only the Escape key counts.
        if (_clickAction) {
            _button.onClick.AddListener(CkeckClick);
        }
    }

    protected virtual void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            CkeckClick();
        }
    }

    /// <summary>
    /// With _countClickToAction above 1, the presses must arrive within _timeout seconds of the
    /// first; the count resets to zero after the timeout and after the action.
    /// </summary>
    protected virtual System.Collections.IEnumerator CheckClickCoroutine() {
        // With 2 presses required and a 1 s timeout, a press at 0 s starts the wait, a second
        // press at 0.4 s raises the count to 2, and OnClick runs at 1 s. With the default of 1,
        // the first press already meets the count, so OnClick runs at once.
        if (_currentCountClicks < _countClickToAction) {
            yield return new WaitForSeconds(_timeout);
            if (_currentCountClicks >= _countClickToAction) {
                OnClick();
            }
        } else {
            OnClick();
        }
        _currentCountClicks = 0;
        _currentCoroutine = null;
    }

    protected virtual void CkeckClick() {
        _currentCountClicks++;
        if (_currentCoroutine == null) {
            _currentCoroutine = _coroutineManager.StartCoroutine(CheckClickCoroutine());
        }
    }
}
