/*
 * Abstract scroll-snap banner for a free trial. Awake deactivates the object unless
 * _iapManager.NonSubscriptions() is true; otherwise it hooks the optional trial button to TryFree,
 * which buys _freeKey.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;

public abstract class UIFreeTrialBanner : UIScrollSnapBanner
{
    [SerializeField]
    protected Button _tryFreeTrialButton;
    [SerializeField]
    protected GameEnums.PaymentKeys _freeKey;

    protected override void Awake()
    {
        base.Awake();
        if (!_iapManager.NonSubscriptions())
        {
            gameObject.SetActive(false);
        }
        else if (_tryFreeTrialButton != null)
        {
            _tryFreeTrialButton.onClick.AddListener(TryFree);
        }
    }

    protected virtual void TryFree()
    {
        BuySubscription(_freeKey);
    }
}
