/*
 * Drives a subscription banner with a row of plan items. Each item's button selects it: its title
 * and price are copied into the shared labels, it is highlighted, a second scroll snap moves to
 * the matching page, and a selector tween slides toward the item's position. Titles and prices
 * come from the store when it reports ready, and otherwise from the game config and runtime paid
 * items. They are filled once in Awake and again on each IAP initialize signal. The buy button
 * purchases whichever item is selected, and opening or closing the banner turns the blur on or
 * off.
 */
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;

public class UIBottomBanner : UIScrollSnapBanner
{
    [SerializeField]
    protected Button _buyButton;
    [SerializeField]
    protected GameObject _rectInGroup;
    [SerializeField]
    protected Text _priceText;
    [SerializeField]
    protected Text _titleText;
    [SerializeField]
    protected Text _descriptionText;
    [SerializeField]
    protected List<SubscriptionItem> _items;

    [SerializeField]
    protected ScrollSnapBase _scrollSnapActive;
    [SerializeField]
    protected UIRectTransformTweenScale _activeTweener;
    [SerializeField]
    protected float _selectorTweenerSpeed;

    [SerializeField]
    protected Animator _vokaAnimator;

    [SerializeField]
    protected UIImageColorTween[] _backgroundTweeners;

    [Inject]
    protected SuperBlurFast _blur;
    [Inject]
    private RuntimeGameConfig _runtimeGameConfig;
    [Inject]
    private GameConfig _gameConfig;
    [Inject]
    private LocalizationManager _localizationManager;
    [Inject]
    private IAPInitializeSignal _iapInitializeSignal;

    /// <summary>
    /// One plan as set up in the inspector; _price is filled by OnIAPInitialize and read by
    /// OnSelectItem.
    /// </summary>
    [System.Serializable]
    public class SubscriptionItem
    {
        [SerializeField]
        internal GameEnums.PaymentKeys _key;
        [SerializeField]
        internal Text _titleText;
        [SerializeField]
        internal Button _button;
        [SerializeField]
        internal UIImageColorTween _colorTweener;
        [SerializeField]
        internal Animator _animator;

        [HideInInspector]
        internal string _price;

        /// <summary>
        /// Changes nothing while the item's button is inactive in the hierarchy; the animator is
        /// optional, but the color tweener is always played.
        /// </summary>
        internal void SetStatus(bool status)
        {
            if (_button.gameObject.activeInHierarchy)
            {
                if (_animator != null)
                {
                    _animator.SetBool("status", status);
                }
                _colorTweener.Play(status, null);
            }
        }
    }

    /// <summary>
    /// Null until the first OnSelectItem, so the buy button does nothing before a selection.
    /// </summary>
    protected SubscriptionItem _currentItem;
    protected Coroutine _currentSelectorCoroutine;
    /// <summary>
    /// Last value given to the selector tween. It is kept between selections, so the next tween
    /// starts where the previous one stopped, which can be slightly past 0 or 1.
    /// </summary>
    protected float _currentSelectorValue;
    protected bool _initialized;

    protected override void Awake()
    {
        base.Awake();
        _onOpenedBanner.AddListener(OnOpenBanner);
        _onClosedBanner.AddListener(OnCloseBanner);
        _buyButton.onClick.AddListener(OnBuyButtonClick);
        // Gives the items config titles and prices before the store reports anything.
        if (!_initialized)
        {
            OnIAPInitialize(false);
        }
    }

    protected virtual void OnBuyButtonClick()
    {
        if (_currentItem != null)
        {
            BuySubscription(_currentItem._key, _id);
        }
    }

    protected virtual void OnIAPInitialize(bool active)
    {
        // The item buttons get their click handlers on the first call only; a later call (the
        // store ready after the fill in Awake) refreshes titles and prices.
        bool addListeners = !_initialized;
        _initialized = true;

        foreach (var item in _items)
        {
            if (addListeners)
            {
                item._button.onClick.AddListener(() =>
                {
                    AudioManager.Instance.PlayOneShot(GameEnums.Sounds.ClickSound);
                    OnSelectItem(item);
                });
            }

            ProductMetadata product = _iapManager.GetProductInfo(item._key);
            // Store data is used only when the signal says active and the product is known. The
            // title is cut at its first " (", so "Yearly (App)" becomes "Yearly".
            if (active && product != null)
            {
                string title = product.localizedTitle;
                if (!string.IsNullOrEmpty(title) && title.Contains(" ("))
                {
                    title = title.Remove(title.IndexOf(" ("));
                }
                item._titleText.text = title;
                item._price = product.localizedPriceString;
            }
            else
            {
                //fake data
                string paymentKey = string.Empty;
                // When Payments has no entry for the key, the item keeps its previous title and
                // price.
                _gameConfig.Payments.TryGetValue(item._key, out paymentKey);

                if (!string.IsNullOrEmpty(paymentKey))
                {
                    PaidItemModel paidItem = _runtimeGameConfig.PaidItems.GetItem(paymentKey);

                    if (paidItem != null)
                    {
                        item._price = paidItem.Price;
                        if (paidItem.Localization != null)
                        {
                            item._titleText.text = _localizationManager.GetValue(paidItem.Localization);
                        }
                    }
                }
            }
        }

        // Reselects the first item one frame later so the shared labels pick up the new title and
        // price; Unity also runs this IEnumerator as the Start message.
        _coroutineManager.StartCoroutine(Start());
    }

    protected virtual IEnumerator Start()
    {
        yield return null;

        if (_items.Count > 0)
        {
            OnSelectItem(_items[0]);
        }
    }

    public override void Initialize()
    {
        base.Initialize();
        _iapInitializeSignal.Listen(OnIAPInitialize);
    }

    public override void Dispose()
    {
        base.Dispose();
        _iapInitializeSignal.Unlisten(OnIAPInitialize);
    }

    /// <summary>
    /// When subscribed, hides _rectInGroup and turns the blur off; without a subscription only the
    /// rect is shown again.
    /// </summary>
    protected override void SetSubscription(bool status)
    {
        base.SetSubscription(status);
        _rectInGroup.SetActive(!status);
        if (status)
        {
            _blur.Deactivate();
        }
    }

    protected void OnCloseBanner()
    {
        _blur.Deactivate();
    }

    protected void OnOpenBanner()
    {
        _blur.Activate();
    }

    protected override void OnSelectionChangeEnd(int page)
    {
        base.OnSelectionChangeEnd(page);

        // The animator's status is true only while the scroll rests on the opened page.
        if (page == _openedPage)
        {
            _vokaAnimator.SetBool("status", true);
        }
        else
        {
            _vokaAnimator.SetBool("status", false);
        }
    }

    protected virtual void OnSelectItem(SubscriptionItem item)
    {
       _titleText.text =  item._titleText.text;
       _priceText.text = item._price;

        if (_currentItem != null)
        {
            _currentItem.SetStatus(false);
        }

        _currentItem = item;
        _currentItem.SetStatus(true);

        // Stopping the running tween first keeps two coroutines from stepping
        // _currentSelectorValue at once.
        if (_currentSelectorCoroutine != null)
        {
            _coroutineManager.StopCoroutine(_currentSelectorCoroutine);
        }

        // Pages run in reverse item order while the selector targets index/(count-1). With 3
        // items, item 0 goes to page 2 with selector 0, item 1 to page 1 with 0.5, and item 2 to
        // page 0 with 1.
        _scrollSnapActive.ChangePage(_items.Count - 1 - _items.IndexOf(item));
        _currentSelectorCoroutine = _coroutineManager.StartCoroutine(SetSelectorValue(_items.IndexOf(item) / (float)(_items.Count -1)));
      
    }

    /// <summary>
    /// Direction is fixed once at the start. Each frame the tween gets the current value, which
    /// then moves by deltaTime × speed until it passes the target. With a step of 0.04 from 0 to
    /// 0.5, it tweens 0 through 0.48 over 13 frames and leaves the value at 0.52. When the value
    /// already equals the target, one frame runs and steps it just below.
    /// </summary>
    protected virtual IEnumerator SetSelectorValue(float finishValue)
    {
        bool right = _currentSelectorValue < finishValue;
        while (right ? _currentSelectorValue <= finishValue : _currentSelectorValue >= finishValue)
        {
                _activeTweener.OnTween(_currentSelectorValue);
                
                if (right)
                {
                    _currentSelectorValue += Time.deltaTime * _selectorTweenerSpeed;
                }
                else
                {
                    _currentSelectorValue -= Time.deltaTime * _selectorTweenerSpeed;
                }

                yield return null;
        }
        // Cleared so OnSelectItem only stops a coroutine that is still running.
        _currentSelectorCoroutine = null;
    }
}
