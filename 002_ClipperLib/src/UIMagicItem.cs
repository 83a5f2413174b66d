/*
 * Presents one consumable magic item as a selectable symbol whose remaining uses are shown, stored
 * in the runtime config and saved outside the tutorial. Start attaches a LayerSymbolItem to the
 * same object and hands it to SetSymbol, which loads the stored count, decides whether the add
 * button is shown, and subscribes the signal handlers that OnDisable later removes. Selecting the
 * item needs uses left or a subscription; otherwise selection falls through to OnAddClick, which
 * offers a rewarded ad (granting one use through AddMagicItemSignal) or the paid banner. Each use
 * signalled for this item decrements the count unless a subscription makes it free outside the
 * tutorial.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class UIMagicItem : UIActionItem
{
    #region Fields
    [SerializeField] protected GameEnums.Symboltems _magicItem;
    [SerializeField] protected Text _countText;
    [SerializeField] protected Button _addButton;
    [SerializeField] protected bool _setSymbolAfterUsing;

    // DI
    [Inject] protected RuntimeGameConfig _runtimeGameConfig = null;
    [Inject] protected AdsManager _adsManager = null;
    [Inject] protected NativePopupManager _nativePopupManager = null;
    [Inject] protected IAPManager _iapManager = null;
    [Inject] protected UIPaidBanner _banner = null;

    [Inject] protected UseSymbolSignal _useSymbolSignal = null;
    [Inject] protected AddMagicItemSignal _addMagicItemSignal = null;
    [Inject] protected OnRewardedVideoLoadedSignal _onRewardedVideoLoadedSignal = null;
    [Inject] protected OnRewardedVideoShowSignal _onRewardedVideoShowSignal = null;
    // DI
    protected uint                                  _currentCount;
    #endregion

    /// <summary>
    /// Count of remaining uses; setting it refreshes the label and, outside the tutorial, writes
    /// the value into MagicItems (adding the key on first write) and saves user data, so tutorial
    /// changes are never persisted.
    /// </summary>
    protected uint CurrentCount
    {
        get
        {
            return _currentCount;
        }
        set
        {
            _currentCount = value;
            _countText.text = value.ToString();
            if (!TutorialManager.Activate)
            {
                if (_runtimeGameConfig.MagicItems.ContainsKey(_magicItem))
                {
                    _runtimeGameConfig.MagicItems[_magicItem] = value;
                }
                else
                {
                    _runtimeGameConfig.MagicItems.Add(_magicItem, value);
                }
                _runtimeGameConfig.SaveUserData(true);
            }
        }
    }

    #region Functions
    protected virtual void Start()
    {
        // The item is its own symbol: a LayerSymbolItem is added to this object with the item
        // type, and index 0 is used because there is one item per widget.
        LayerSymbolItem symbol = gameObject.AddComponent<LayerSymbolItem>();
        symbol.ItemType = _magicItem;

        SetSymbol(symbol, 0);

        _addButton.onClick.AddListener(OnAddClick);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Mirrors the four Listen calls at the end of SetSymbol; after a disable, the handlers
        // only return when SetSymbol runs again.
        _useSymbolSignal.       Unlisten(OnUseSymbol);
        _addMagicItemSignal.    Unlisten(OnAddMagicItem);
        _onRewardedVideoLoadedSignal.   Unlisten(OnRewardedVideoLoaded);
        _onRewardedVideoShowSignal.     Unlisten(OnRewardedVideoShow);
    }

    public override void SetSymbol(LayerSymbolItem symbol, int index)
    {
        base.SetSymbol(symbol, index);

        // In the tutorial the count is forced to 0; with a subscription the counter's parent is
        // hidden since uses are unlimited; otherwise the stored count is loaded when one exists.
        if (!TutorialManager.Activate)
        {
            if (!_iapManager.HasSubscription())
            {
                if (_runtimeGameConfig.MagicItems.ContainsKey(_magicItem))
                {
                    CurrentCount = _runtimeGameConfig.MagicItems[_magicItem];
                }
            }
            else
            {
                _countText.transform.parent.gameObject.SetActive(false);
            }
        }
        else
        {
            CurrentCount = 0;
        }
        // The add button is offered only outside the tutorial, without a subscription, with
        // internet and with a rewarded ad ready; later ad load/show signals toggle it again.
        if (!TutorialManager.Activate && !_iapManager.HasSubscription() && InternetManager.CheckInternetConnection())
        {
            _addButton.gameObject.SetActive(_adsManager.CanRewardAd());
        }
        else
        {
            _addButton.gameObject.SetActive(false);
        }

        _useSymbolSignal.Listen(OnUseSymbol);
        _addMagicItemSignal.Listen(OnAddMagicItem);
        _onRewardedVideoLoadedSignal.Listen(OnRewardedVideoLoaded);
        _onRewardedVideoShowSignal.Listen(OnRewardedVideoShow);
    }

    protected override void OnSetSymbol()
    {
        // In the tutorial selection is allowed only when the step expects it: MagicWardSelect for
        // the MagicWard item, AllInSelect for any other item.
        if (!TutorialManager.Activate || 
            _tutorialManager.CheckAction(_magicItem == GameEnums.Symboltems.MagicWard ? 
                                         GameEnums.TutorialAction.MagicWardSelect : 
                                         GameEnums.TutorialAction.AllInSelect))
        {
            // With no uses and no subscription, tapping the item opens the add flow instead of
            // selecting it.
            if (CurrentCount > 0 || _iapManager.HasSubscription())
            {
                AudioManager.Instance.PlayOneShot(GameEnums.Sounds.MagicItemSelection);
                base.OnSetSymbol();
            }
            else
            {
                OnAddClick();
            }
        }
    }

    protected override void OnSetSymbol(LayerSymbolItem symbol)
    {
        // Another symbol is always passed through to the base; this item's own symbol goes through
        // only when it has uses or a subscription, otherwise the add flow opens.
        if (symbol != _symbol || CurrentCount > 0 || _iapManager.HasSubscription())
        {
            base.OnSetSymbol(symbol);
            if (!TutorialManager.Activate && symbol == _symbol)
            {
                AnalyticsManager.LogBoosterItemSelect(RuntimeGameConfig.ImageItemKey, _magicItem.ToString());
            }
        }
        else if(symbol == _symbol)
        {
            OnAddClick();
        }
    }

    #region Signal handlers
    /// <summary>
    /// Handles the signal for every item type and reacts only to its own; outside the tutorial the
    /// new uses immediately select the item. Example: count 0, a rewarded ad fires (MagicWard, 1),
    /// count becomes 1 and the item is selected.
    /// </summary>
    protected virtual void OnAddMagicItem(GameEnums.Symboltems item, uint amount)
    {
        if (item == _magicItem)
        {
            CurrentCount += amount;
            if (!TutorialManager.Activate)
            {
                OnSetSymbol();
                AnalyticsManager.LogBoosterItemAdd(RuntimeGameConfig.ImageItemKey, _magicItem.ToString());
            }
        }
    }

    protected virtual void OnAddClick()
    {
        if (!TutorialManager.Activate)
        {
            AudioManager.Instance.PlayOneShot(GameEnums.Sounds.Button);
            if (InternetManager.CheckInternetConnection())
            {
                AnalyticsManager.LogRewardedAdBooster(RuntimeGameConfig.ImageItemKey, _magicItem.ToString());
                // A ready rewarded ad grants exactly one use when it completes; with no ad, the ad
                // banner is hidden while the paid banner is open and shown again only if the
                // purchase result is false and no tutorial or subscription applies.
                if (_adsManager.CanRewardAd())
                {
                    _adsManager.PlayRewardAd(()=>{ _addMagicItemSignal.Fire(_magicItem, 1);}, null);
                }
                else
                {
                    _adsManager.HideBanner();
                    _banner.OpenBanner((result) =>
                    {
                        if (!result && !TutorialManager.Activate && !_iapManager.HasSubscription())
                        {
                            _adsManager.ShowBanner();
                        }
                    });
                }
            }
            else
            {
                _nativePopupManager.ShowPopup(GameEnums.LocalizationKey.POPUP_TITLE_MAGIC_ITEM_NO_INTERNET,
                                              GameEnums.LocalizationKey.POPUP_MAGIC_ITEM_NO_INTERNET);
            }
        }
    }

    /// <summary>
    /// Only uses of this item's own symbol count; in the tutorial a use is always deducted, even
    /// with a subscription.
    /// </summary>
    protected virtual void OnUseSymbol(LayerSymbolItem symbol)
    {
        if (_symbol == symbol)
        {
            if (!_iapManager.HasSubscription() || TutorialManager.Activate)
            {
                --CurrentCount;
                // With _setSymbolAfterUsing the item is reselected for another use, but only while
                // uses remain (or always with a subscription).
                if (_setSymbolAfterUsing && !TutorialManager.Activate && CurrentCount > 0)
                {
                    OnSetSymbol();
                }
            }
            else if(_setSymbolAfterUsing)
            {
                OnSetSymbol();
            }
            if (!TutorialManager.Activate)
            {
                AnalyticsManager.LogBoosterItemUse(RuntimeGameConfig.ImageItemKey, _magicItem.ToString());
            }
        }
    }

    protected virtual void OnRewardedVideoLoaded()
    {
        if (!TutorialManager.Activate && !_iapManager.HasSubscription())
        {
            _addButton.gameObject.SetActive(true);
        }
    }

    protected virtual void OnRewardedVideoShow()
    {
        if (!TutorialManager.Activate && !_iapManager.HasSubscription())
        {
            _addButton.gameObject.SetActive(false);
        }
    }
    #endregion
    #endregion
}
