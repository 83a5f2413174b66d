/*
 * Base for subscription banners, which are hidden while the player has a subscription and shown
 * otherwise, with open and close buttons and back-button handling. Subclasses implement OpenBanner
 * and CloseBanner. The opened and closed events register and unregister OnCloseClick with
 * BackButtonManager under _backObject. A purchase signal re-checks the subscription, which hides
 * the banner once bought.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

public abstract class UIBannerManager : MonoBehaviour, IInitializable, System.IDisposable
{
    [SerializeField]
    protected Button _openButton;
    [SerializeField]
    protected Button _closeButton;

    [SerializeField]
    protected string _id;

    [Inject]
    protected IAPManager _iapManager;
    [Inject]
    protected BackButtonManager _backButtonManager;
    [Inject]
    protected OnBuySubscriptionSignal _onBuySubscriptionSignal;

    protected bool _manualClose;


    /// <summary>
    /// Its identity is the key for this banner's back-button action.
    /// </summary>
    protected object _backObject = new object();

    protected UnityEvent _onOpenedBanner = new UnityEvent();
    protected UnityEvent _onClosedBanner = new UnityEvent();

    public abstract void OpenBanner();
    public abstract void CloseBanner();

    protected virtual void Awake()
    {
        // Runs before any listeners are wired, so a subscriber's banner is deactivated at once.
        CheckSubscription();

        if (_openButton != null)
        {
            _openButton.onClick.AddListener(() =>
            {
                AudioManager.Instance.PlayOneShot(GameEnums.Sounds.PressButton);
                OnOpenClick();
            });
        }

        if (_closeButton != null)
        {
            _closeButton.onClick.AddListener(() =>
            {
                AudioManager.Instance.PlayOneShot(GameEnums.Sounds.PressButton);
                // The close button goes through BackButtonManager with the same key, so it shares
                // one path with the back action.
                _backButtonManager.OnClick(_backObject);
            });
        }

        _onOpenedBanner.AddListener(() =>
        {
            _manualClose = false;

            AnalyticsManager.LogSubscrOpened(_id);
            _backButtonManager.AddAction(OnCloseClick, _backObject);
        });

        _onClosedBanner.AddListener(() =>
        {
            // A close started by OnCloseClick skips the removal; any other close, a subscription
            // included, removes the registration added on open.
            if (!_manualClose)
            {
                _backButtonManager.RemoveAction(_backObject);
            }
        });
    }

    public virtual void Initialize()
    {
        _onBuySubscriptionSignal.Listen(OnBuySubscription);
    }

    public virtual void Dispose()
    {
        _onBuySubscriptionSignal.Unlisten(OnBuySubscription);
    }

    protected virtual void CheckSubscription()
    {
        SetSubscription(_iapManager.HasSubscription());
    }

    protected virtual void SetSubscription(bool status)
    {
        // With a subscription the closed event fires before hiding, which drops the back-button
        // registration.
        gameObject.SetActive(!status);
        if (status)
        {
            _onClosedBanner.Invoke();
            gameObject.SetActive(false);
        }
    }

    protected virtual void OnOpenClick()
    {
        OpenBanner();
    }

    protected virtual void OnCloseClick()
    {
        _manualClose = true;
        CloseBanner();
    }

    protected virtual void BuySubscription(GameEnums.PaymentKeys key)
    {
        AudioManager.Instance.PlayOneShot(GameEnums.Sounds.PressButton);
        _iapManager.BuySubscription(key, _id);
    }

    /// <summary>
    /// Passes the given id instead of _id.
    /// </summary>
    protected virtual void BuySubscription(GameEnums.PaymentKeys key, string id)
    {
        AudioManager.Instance.PlayOneShot(GameEnums.Sounds.PressButton);
        _iapManager.BuySubscription(key, id);
    }

    protected virtual void OnBuySubscription(GameEnums.PaymentKeys key)
    {
        CheckSubscription();
    }
}
