/*
 * Holds several banner layouts and shows one at random each time it opens. Awake hides every
 * layout and wires its close and buy buttons. Names and prices come from the game config and are
 * overwritten by store data once the IAP signal reports ready; the free-trial key is skipped.
 * OpenBanner(Action<bool>) stores a callback that is called once, with true on a purchase or false
 * on close, and then cleared. The first instance to initialize becomes Instance and is kept across
 * scene loads.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;
using System.Linq;
using UnityEngine.Purchasing;
using System;

public class UIPaidBanner : UIScrollSnapBanner
{
    public const string PrefabName = "UIPaidBanner";

    /// <summary>
    /// One layout. Parent is shown or hidden as a whole, and name becomes _id and the purchase
    /// label. IsFree layouts are left out of the draw while NonSubscriptions() is false.
    /// </summary>
    [System.Serializable]
    public struct Banner
    {
        [System.Serializable]
        public struct BuyButton
        {
            public GameEnums.PaymentKeys Key;
            public Button Button;
            public Text NameText;
            public Text PriceText;
        }

        public GameObject Parent;
        public Button CloseButton;
        public List<BuyButton> Buttons;
        public string name;
        public bool IsFree;
    }

    private static UIPaidBanner _instance;

    [SerializeField]
    private List<Banner> _banners;

    [Inject]
    protected SuperBlurFast _blur;

    [Inject]
    private LocalizationManager _localizationManager;
    [Inject]
    private RuntimeGameConfig _runtimeGameConfig;
    [Inject]
    private GameConfig _gameConfig;
    [Inject]
    private IAPInitializeSignal _iapInitializeSignal;
    [Inject]
    private PaidBannerViewSignal _paidBannerViewSignal;

    protected Action<bool> _closeCallback;

    protected bool _initialized;
    protected Banner _currentBanner;

    public static UIPaidBanner Instance
    {
        get
        {
            return _instance;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        foreach (var banner in _banners)
        {
            banner.Parent.SetActive(false);
            banner.CloseButton.onClick.AddListener(() =>
            {
                AudioManager.Instance.PlayOneShot(GameEnums.Sounds.CloseSound);
                CloseBanner();
            });

            foreach (var button in banner.Buttons)
            {
                // Each foreach iteration has its own banner and button copies, so every listener
                // buys its own key under its own layout name.
                button.Button.onClick.AddListener(() =>
                {
                    BuySubscription(button.Key, banner.name);
                });
            }

            // OnIAPInitialize sets _initialized, so this config fill runs on the first layout's
            // pass only, and not at all when the list is empty.
            if (!_initialized)
            {
                OnIAPInitialize(false);
            }
        }
        _onOpenedBanner.AddListener(OnOpenBanner);
        _onClosedBanner.AddListener(OnCloseBanner);
    }

    public override void Initialize()
    {
        base.Initialize();
        // Only the first instance is stored and kept across scene loads; every instance still
        // listens for the IAP signal.
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }

        _iapInitializeSignal.Listen(OnIAPInitialize);
    }

    public override void Dispose()
    {
        base.Dispose();
        _iapInitializeSignal.Unlisten(OnIAPInitialize);
    }

    public void OpenBanner(Action<bool> closeCallback)
    {
        _closeCallback = closeCallback;
        base.OpenBanner();
    }

    protected virtual void OnIAPInitialize(bool active)
    {
        _initialized = true;

        foreach (var banner in _banners)
        {
            foreach (var button in banner.Buttons)
            {
                // The free-trial button keeps its inspector text.
                if (button.Key == GameEnums.PaymentKeys.Free7Days)
                {
                    continue;
                }

                //fake data
                string paymentKey = string.Empty;
                // Config values are written first. When there is no payment key or paid item, the
                // button text stays as it was.
                _gameConfig.Payments.TryGetValue(button.Key, out paymentKey);
                if (!string.IsNullOrEmpty(paymentKey))
                {
                    PaidItemModel paidItem = null;

                    _runtimeGameConfig.PaidItems.Items.TryGetValue(paymentKey, out paidItem);

                    if (paidItem != null)
                    {
                        button.PriceText.text = paidItem.Price;
                        if (paidItem.Localization != null)
                        {
                            button.NameText.text = _localizationManager.GetValue(paidItem.Localization);
                        }
                    }
                }

                ProductMetadata product = _iapManager.GetProductInfo(button.Key);
                // Store data wins when active and the product exists. The name changes only if the
                // trimmed title is non-empty: " (App)" trims to nothing, so the config name stays.
                // The price is always replaced.
                if (active && product != null)
                {
                    if (!string.IsNullOrEmpty(product.localizedTitle))
                    {
                        string title = product.localizedTitle;
                        if (!string.IsNullOrEmpty(title) && title.Contains(" ("))
                        {
                            title = title.Remove(title.IndexOf(" ("));
                        }

                        if (!string.IsNullOrEmpty(title))
                        {
                            button.NameText.text = title;
                        }
                    }
                    button.PriceText.text = product.localizedPriceString;
                }
            }
        }
    }

    protected override void OnBuySubscription(GameEnums.PaymentKeys key)
    {
        // Cleared after reporting success, so a later close does not also report false.
        if (_closeCallback != null)
        {
            _closeCallback(true);
            _closeCallback = null;
        }
        base.OnBuySubscription(key);
    }

    protected void OnCloseBanner()
    {
        _paidBannerViewSignal.Fire(false);
        _blur.Deactivate();
        if (_closeCallback != null)
        {
            _closeCallback(false);
            _closeCallback = null;
        }
    }

    protected void OnOpenBanner()
    {
        _paidBannerViewSignal.Fire(true);
        _blur.Activate();

        int index = 0;
        // While NonSubscriptions() is true any layout can be drawn. Otherwise one is drawn from
        // the non-free layouts and mapped back to its index in _banners. Random.Range with int
        // bounds excludes the maximum, so 3 layouts give 0, 1 or 2.
        if (_iapManager.NonSubscriptions())
        {
            index = UnityEngine.Random.Range(0, _banners.Count);
        }
        else
        {
            var paidBanners = _banners.Where(i => !i.IsFree).ToList();

            index = UnityEngine.Random.Range(0, paidBanners.Count);

            index = _banners.IndexOf(paidBanners[index]);
        }

        for (int i = 0; i < _banners.Count; i++)
        {
            _banners[i].Parent.SetActive(i == index);
            if (i == index)
            {
                // _id is set to the shown layout's name before it is logged.
                _id = _banners[i].name;
                AnalyticsManager.LogSubscrOpened(_id);

                // In a paid layout the free-trial button shows only while NonSubscriptions() is
                // true, and the paid button in slot 1 shows only while it is false, so the two
                // swap. Paid buttons in other slots are left as they are.
                if (!_banners[i].IsFree)
                {
                    bool value = _iapManager.NonSubscriptions();

                    for (int j = 0; j < _banners[i].Buttons.Count; j++)
                    {
                        var btn = _banners[i].Buttons[j];
                        switch (btn.Key)
                        {
                            case GameEnums.PaymentKeys.Free7Days:
                                btn.Button.gameObject.SetActive(value);
                                break;
                            case GameEnums.PaymentKeys.Paid1Week:
                            case GameEnums.PaymentKeys.Paid1Month:
                            case GameEnums.PaymentKeys.Paid1Year:
                                if (j == 1)
                                {
                                    btn.Button.gameObject.SetActive(!value);
                                }
                                break;
                        }
                    }
                }
            }
        }
    }
}
