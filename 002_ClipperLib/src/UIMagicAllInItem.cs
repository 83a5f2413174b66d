/*
 * Symbol item that asks for confirmation before use. Outside the tutorial, a tap with uses left or
 * an active subscription selects the item and opens a dialog: scroll page 0, blur, the zoom-in
 * signal, and CancelUsing registered with the back-button manager. With neither, the tap calls
 * OnAddClick. Confirm closes the dialog without the zoom-out signal and runs the viewer action for
 * this symbol; cancel restores the previously selected symbol.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;

public class UIMagicAllInItem : UIMagicItem {
    [SerializeField] private ScrollSnapBase _scrollSnap;
    [SerializeField] private Button _confirmButton;
    [SerializeField] private Button _cancelButton;
    [Inject] private BackButtonManager _backButtonManager;
    [Inject] private SuperBlurFast _blur;
    [Inject] private ViewerManager _viewerManager;
    [Inject] private OnSharingZoominSignal _onSharingZoominSignal;
    [Inject] private OnSharingZoomoutSignal _onSharingZoomoutSignal;
    protected LayerSymbolItem _oldSymbolItem;
    protected object _backObject = new object();

    public override void SetSymbol(LayerSymbolItem symbol, int index) {
        base.SetSymbol(symbol, index);
        _cancelButton.onClick.AddListener(()=> {
                AudioManager.Instance.PlayOneShot(GameEnums.Sounds.Button);
                // Hands _backObject to the back-button manager, the same key under which
                // OpenDialog registers CancelUsing.
                _backButtonManager.OnClick(_backObject);
        });
        _confirmButton.onClick.AddListener(ConfirmUsingClick);
    }

    protected override void OnSetSymbol() {
        if(TutorialManager.Activate) {
            base.OnSetSymbol();
        } else if(CurrentCount > 0 || _iapManager.HasSubscription()) {
            base.OnSetSymbol();
            OpenDialog();
        } else {
            OnAddClick();
        }
    }

    protected override void OnSetSymbol(LayerSymbolItem symbol) {
        // Every item hears each selection, so this remembers the last other symbol chosen, which
        // CancelUsing re-selects.
        if(symbol != _symbol && symbol != null) {
            _oldSymbolItem = symbol;
        }
        base.OnSetSymbol(symbol);
    }

    protected virtual void OpenDialog() {
        _scrollSnap.ChangePage(0);
        _blur.ActivateOnlyRaw();
        _onSharingZoominSignal.Fire();
        _backButtonManager.AddAction(CancelUsing, _backObject);
    }

    protected virtual void CloseDialog(bool zoomoutInvoke = true) {
        _scrollSnap.ChangePage(1);
        _blur.DeactivateOnlyRaw();
        if(zoomoutInvoke) {
            _onSharingZoomoutSignal.Fire();
        }
    }

    protected virtual void ConfirmUsingClick() {
        AudioManager.Instance.PlayOneShot(GameEnums.Sounds.Button);
        CloseDialog(false);
        _backButtonManager.RemoveAction(_backObject);
        _viewerManager.ClickAction(_symbol, null, Vector2.zero);
    }

    protected virtual void CancelUsing() {
        CloseDialog();
        _setSymbolSignal.Fire(_oldSymbolItem);
    }
}
