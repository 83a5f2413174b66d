/*
 * Reports the outcome of a subscription purchase: one second after the success or error signal, it
 * shows the matching panel and opens itself. Initialize makes the first instance the Instance kept
 * across scenes and subscribes to both signals; Dispose unsubscribes. Both panel buttons go
 * through the back-button manager with _backObject.
 */
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class UISubscriptionResultBanner : UIScrollSnapBanner
{
    public const string PrefabName = "UISubscriptionResultBanner";

    private static UISubscriptionResultBanner _instance;

    [SerializeField]
    protected UIImageColorTween _backgroundTweener;
    [SerializeField]
    protected GameObject _succcessfulPanel;
    [SerializeField]
    protected GameObject _errorPanel;

    [SerializeField]
    protected Button _errorButton;
    [SerializeField]
    protected Button _successfulButton;

    [Inject]
    protected SuperBlurFast _blur;

    [Inject]
    protected OnBuySubscriptionErrorSignal _onBuySubscriptionErrorSignal;
    [Inject]
    protected OnBuySubscriptionSuccessfulSignal _onBuySubscriptionSuccessfulSignal;

    /// <summary>
    /// Key of the last purchase, set by OnBuySubscription and by the success signal; it is passed
    /// on when the success panel is closed.
    /// </summary>
    protected GameEnums.PaymentKeys _currentKey;

    public static UISubscriptionResultBanner Instance
    {
        get
        {
            return _instance;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        _onOpenedBanner.AddListener(OnOpenBanner);
        _onClosedBanner.AddListener(OnCloseBanner);
        _errorButton.onClick.AddListener(delegate { _backButtonManager.OnClick(_backObject); });
        _successfulButton.onClick.AddListener(delegate { _backButtonManager.OnClick(_backObject); });
    }

    protected void OnOpenBanner()
    {
        // Uses the raw-only blur variant and tweens the background in without a coroutine manager.
        _blur.ActivateOnlyRaw();
        _backgroundTweener.Play(true, null);
    }

    protected void OnCloseBanner()
    {
        _backgroundTweener.Play(false, null);
        _blur.DeactivateOnlyRaw();
    }

    public override void Initialize()
    {
        base.Initialize();
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }

        _onBuySubscriptionErrorSignal.Listen(OnBuySubscriptionError);
        _onBuySubscriptionSuccessfulSignal.Listen(OnBuySubscriptionSuccessful);
    }

    public override void Dispose()
    {
        base.Dispose();
        _onBuySubscriptionErrorSignal.Unlisten(OnBuySubscriptionError);
        _onBuySubscriptionSuccessfulSignal.Unlisten(OnBuySubscriptionSuccessful);
    }

    protected virtual void OnBuySubscriptionError()
    {
        _coroutineManager.StartCoroutine(OnBuySubscriptionErrorCoroutine());
    }

    protected virtual IEnumerator OnBuySubscriptionErrorCoroutine()
    {
        // The panels switch only after the one-second wait, and the error panel then replaces the
        // success panel.
        yield return new WaitForSeconds(1);
        _succcessfulPanel.SetActive(false);
        _errorPanel.SetActive(true);
        OnOpenClick();
    }

    protected virtual void OnBuySubscriptionSuccessful(GameEnums.PaymentKeys key)
    {
        _coroutineManager.StartCoroutine(OnBuySubscriptionSuccessfulCoroutine(key));
    }

    protected virtual IEnumerator OnBuySubscriptionSuccessfulCoroutine(GameEnums.PaymentKeys key)
    {
        yield return new WaitForSeconds(1);

        _currentKey = key;
        _succcessfulPanel.SetActive(true);
        _errorPanel.SetActive(false);
        OnOpenClick();
    }

    protected override void OnBuySubscription(GameEnums.PaymentKeys key)
    {
        _currentKey = key;
    }

    protected override void OnCloseClick()
    {
        AudioManager.Instance.PlayOneShot(GameEnums.Sounds.CloseSound);
        // Closing with the success panel active fires _onBuySubscriptionSignal with _currentKey;
        // closing the error panel only plays the sound and closes.
        if (_succcessfulPanel.activeSelf)
        {
            _onBuySubscriptionSignal.Fire(_currentKey);
        }
        base.OnCloseClick();
    }
}
