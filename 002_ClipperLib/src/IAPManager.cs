/*
 * Wraps Unity IAP for subscription purchases and subscription checks. Initialize either starts
 * store setup when online or reports the outcome through IAPInitializeSignal. The store references
 * are static, so a setup done by one instance counts for every instance. Products come from
 * RuntimeGameConfig's paid items, and their localized prices are written back once the store is
 * ready. A purchase goes from BuySubscription to the store and back through ProcessPurchase, which
 * validates the receipt and records an expiry in RuntimeGameConfig.Subscriptions. HasSubscription
 * caches that expiry, trusting store receipts when online and saved records otherwise.
 */
using System;
using System.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.Purchasing.Security;
using Zenject;
using System.Collections.Generic;

public class IAPManager : IStoreListener, IInitializable
{
    /// <summary>
    /// Set by the first instance that runs Initialize; later instances leave it unchanged.
    /// </summary>
    private static IAPManager _instance;
    [Inject]
    private GameConfig _gameConfig = null;
    [Inject]
    private RuntimeGameConfig _runtimeGameConfig = null;
    [Inject]
    private DatabaseManager _databaseManager;
    [Inject]
    private CoroutineManager _coroutineManager;

    [Inject]
    private IAPInitializeSignal _iapInitializeSignal = null;
    [InjectOptional]
    private OnBuySubscriptionErrorSignal _onBuySubscriptionErrorSignal = null;
    [InjectOptional]
    private OnBuySubscriptionSuccessfulSignal _onBuySubscriptionSuccessfulSignal = null;

    [InjectOptional]
    private UISubscriptionResultBanner _uiSubscriptionResultBanner = null;

    /// <summary>
    /// Static, so IsInitialized reports true for any instance once the store has answered.
    /// </summary>
    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    /// <summary>
    /// Handle of the three-second wait started by ShowPreloader. It is cleared when the wait ends
    /// or when HidePreloader stops it.
    /// </summary>
    private Coroutine _showPreloaderCoroutine = null;

    public static IAPManager Instance => _instance;

    /// <summary>
    /// Cached expiry in UTC. MinValue means not yet worked out, so HasSubscription recomputes it.
    /// </summary>
    private DateTime _currentSubscriptionTime = DateTime.MinValue;

    public void Initialize()
    {
        if(_instance == null)
        {
            _instance = this;
        }

        // When offline, false is signalled at once and no retry is made here. When already set up,
        // true is signalled without building the store again.
        if(!IsInitialized())
        {
            if(InternetManager.CheckInternetConnection())
            {
                InitializePurchasing();
            }
            else
            {
                _iapInitializeSignal.Fire(false);
            }
        }
        else
        {
            _iapInitializeSignal.Fire(true);
        }
    }

    private void InitializePurchasing()
    {
        // If we have already connected to Purchasing ...
        if(IsInitialized())
        {
            return;
        }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        builder.Configure<IGooglePlayConfiguration>().SetPublicKey(_gameConfig.GooglePublicKey);

        foreach(var item in _runtimeGameConfig.PaidItems.Items)
        {
            // Items of Type 1 are never registered with the store. Each other item is added as a
            // Subscription, with its Android store id used both as product id and as the Google
            // Play id.
            if(item.Value.Type == 1) continue;

            DebugManager.Log("InitializePurchasing: " + item.Key + " | " + item.Value.StoreId.Android);
            builder.AddProduct(item.Value.StoreId.Android, ProductType.Subscription, new IDs { { item.Value.StoreId.Android, GooglePlay.Name } });
        }

        // The answer arrives later through OnInitialized or OnInitializeFailed, and both fire the
        // signal.
        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        DebugManager.Log("OnInitialized: PASS");

        // Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;

        // Items the store does not know keep their previously saved price.
        foreach(var item in _runtimeGameConfig.PaidItems.Items)
        {
            var product = GetProductInfo(item.Value.StoreId.Android);
            if(product != null) item.Value.Price = product.localizedPriceString;
        }

        _runtimeGameConfig.SavePaidItems(true);
        // Clearing the cache makes the next HasSubscription call check the freshly available store
        // receipts.
        _currentSubscriptionTime = DateTime.MinValue;

        _iapInitializeSignal.Fire(true);
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        DebugManager.LogError("OnInitializeFailed InitializationFailureReason:" + error);
        _iapInitializeSignal.Fire(false);
    }

    public ProductMetadata GetProductInfo(GameEnums.PaymentKeys key)
    {
        ProductMetadata result = null;

        // The payment key maps to a paid-item key, and that item's Android store id maps to store
        // metadata. The result is null when the store is not ready or the item is unknown.
        string subscriptionKey = _gameConfig.Payments[key];

        if(m_StoreController != null)
        {
            PaidItemModel item = _runtimeGameConfig.PaidItems.GetItem(subscriptionKey);
            if(item != null)
            {
                result = GetProductInfo(item.StoreId.Android);
            }
        }

        return result;
    }

    public ProductMetadata GetProductInfo(string itemKey)
    {
        ProductMetadata result = null;

        if(m_StoreController != null)
        {
            // The lookup uses the store-specific id, the same id the products were registered
            // under.
            Product product = m_StoreController.products.WithStoreSpecificID(itemKey);
            if(product != null)
            {
                result = product.metadata;
            }
        }

        return result;
    }

    // --- Buy

    public void BuySubscription(GameEnums.PaymentKeys key, string windowId)
    {
        // Unknown keys or items return silently, and no signal is fired.
        if(_gameConfig.Payments.ContainsKey(key))
        {
            string subscriptionKey = _gameConfig.Payments[key];
            PaidItemModel item = _runtimeGameConfig.PaidItems.GetItem(subscriptionKey);
            if(item != null)
            {
                BuyProductID(item.StoreId.Android, windowId);
            }
        }
    }

    private void ShowPreloader()
    {
        // Any earlier wait is stopped first, so only one wait runs at a time.
        if(_showPreloaderCoroutine != null)
        {
            _coroutineManager.StopCoroutine(_showPreloaderCoroutine);
        }
        _showPreloaderCoroutine = _coroutineManager.StartCoroutine(ShowPreloaderCoroutine());
    }

    private IEnumerator ShowPreloaderCoroutine()
    {
        yield return new WaitForSeconds(3);

        _showPreloaderCoroutine = null;
    }

    private void HidePreloader()
    {
        if(_showPreloaderCoroutine != null)
        {
            _coroutineManager.StopCoroutine(_showPreloaderCoroutine);
        }
        _showPreloaderCoroutine = null;
    }

    private void BuyProductID(string productId, string windowId)
    {
        // If Purchasing has been initialized ...
        if(IsInitialized())
        {
            // The wait starts and the tap is logged before the availability check, so both happen
            // even when the product cannot be bought.
            ShowPreloader();
            AnalyticsManager.LogSubscrTapped(productId, windowId);

            // ... look up the Product reference with the general product identifier and the Purchasing system's products collection.
            Product product = m_StoreController.products.WithStoreSpecificID(productId);

            // If the look up found a product for this device's store and that product is ready to be sold ... 
            if(product != null && product.availableToPurchase)
            {
                DebugManager.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                // ... buy the product. Expect an asynchronous response.
                m_StoreController.InitiatePurchase(product);
            }
            else
            {
                DebugManager.LogWarning("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase - " + productId);
            }
        }
        // Otherwise ...
        else
        {
            DebugManager.LogWarning("BuyProductID FAIL. Not initialized.");
        }
    }

    // --- Restore
    public void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if(!IsInitialized())
        {
            // ... report the situation and stop restoring.
            DebugManager.LogWarning("RestorePurchases FAIL. Not initialized.");
            return;
        }
    }

    // --- Check receipt
    private bool ValidateReceipt(string receipt)
    {
        var result = true;
        var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
        try
        {
            // On Google Play, result has a single product ID.
            // On Apple stores, receipts contain multiple products.
            IPurchaseReceipt[] purchaseReceipts = validator.Validate(receipt);
        }
        catch(IAPSecurityException)
        {
            DebugManager.LogWarning("Invalid receipt, not unlocking content");
            result = false;
        }

        return result;
    }

    private bool ValidateReceipt(Product product)
    {
        // Without a product, a receipt or a definition, there is nothing to validate, so the
        // receipt is rejected.
        if(product == null || !product.hasReceipt || product.definition == null) return false;

        var result = false;
        var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
        try
        {
            IPurchaseReceipt[] purchaseReceipts = validator.Validate(product.receipt);
            // A receipt that validates is still rejected unless one of its entries carries this
            // product's store-specific id. For example, a valid receipt for another subscription
            // returns false here.
            result = purchaseReceipts != null && purchaseReceipts.Any(r => r != null && r.productID == product.definition.storeSpecificId);
            if(!result)
            {
                DebugManager.LogWarning("Receipt does not match product, not unlocking content");
            }
        }
        catch(IAPSecurityException)
        {
            DebugManager.LogWarning("Invalid receipt, not unlocking content");
            result = false;
        }

        return result;
    }

    // --- IStoreListener

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // A store answer has arrived, so the pending wait is stopped.
        HidePreloader();

        _coroutineManager.StartCoroutine(ProcessPurchaseCoorutine(args));

        // Complete is returned before the coroutine has validated anything. The store therefore
        // treats the purchase as finished whether or not it is recorded locally.
        return PurchaseProcessingResult.Complete;
    }

    public IEnumerator ProcessPurchaseCoorutine(PurchaseEventArgs args)
    {
        bool successful = false;

        if(args.purchasedProduct != null && ValidateReceipt(args.purchasedProduct))
        {
            if(_runtimeGameConfig != null && _runtimeGameConfig.PaidItems != null && _runtimeGameConfig.PaidItems.Items != null)
            {
                // Matches definition.id against each item's Android store id. When nothing
                // matches, FirstOrDefault yields a pair whose Value is null, which the next check
                // catches.
                var currentItem = _runtimeGameConfig.PaidItems.Items.FirstOrDefault(i => i.Value.StoreId.Android == args.purchasedProduct.definition.id);
                if(currentItem.Value != null)
                {
                    AnalyticsManager.LogSubscrSuccess(currentItem.Key);
                    ConfirmSubscription(currentItem);

                    successful = true;
                }
                else
                {
                    DebugManager.LogWarning(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
                }
            }
        }

        // The error signal, when needed, fires one frame after the purchase callback.
        yield return null;

        if(!successful)
        {
            _onBuySubscriptionErrorSignal.Fire();
        }
    }

    private void ConfirmSubscription(KeyValuePair<string, PaidItemModel> item)
    {
        // The subscription time is recorded first, and then the purchase is logged with the
        // store's localized price and currency.
        ComfirmSubscription(item.Key, item.Value);

        ProductMetadata product = GetProductInfo(item.Value.StoreId.Android);
        if(product != null)
        {
            AnalyticsManager.LogPurchase(product.localizedPrice, product.isoCurrencyCode, item.Key);
        }
    }

    // --- ComfirmSubscription
    private void ComfirmSubscription(string id, PaidItemModel item)
    {
        // The term is added to the local current time. For example, type 3 with Count 1 on 15
        // January gives 15 February, a span of 31 days, stored as Time = 2678400 seconds.
        DateTime unsubscribeTime = DateTime.Now;
        DateTime date = ModifyDate(unsubscribeTime, item);
        TimeSpan unsubscribeTS = date - unsubscribeTime;

        // An unknown type leaves the date unchanged, so the span is zero. Nothing is recorded and
        // no success signal fires.
        if(unsubscribeTS.TotalMilliseconds > 0 && _runtimeGameConfig != null)
        {
            if(!_runtimeGameConfig.Subscriptions.ContainsKey(id))
            {
                _runtimeGameConfig.Subscriptions.Add(id, new UserDataModel.SubscriptionModel { Time = unsubscribeTS.TotalSeconds });
            }
            else
            {
                _runtimeGameConfig.Subscriptions[id].Time = unsubscribeTS.TotalSeconds;
            }
            // With the timestamp stored in UTC, the offline expiry becomes Timestamp plus Time
            // seconds.
            _runtimeGameConfig.Subscriptions[id].Timestamp = DateTime.Now.ToUniversalTime();

            _runtimeGameConfig.SaveUserData(true);

            // The cache is updated so HasSubscription reflects the new purchase without asking the
            // store.
            _currentSubscriptionTime = date.ToUniversalTime();

            // This is a reverse lookup from the paid-item key to its payment key. When no entry
            // matches, the default key is sent.
            var subscription = _gameConfig.Payments.FirstOrDefault(i => i.Value == id);

            if(_onBuySubscriptionSuccessfulSignal != null)
            {
                _onBuySubscriptionSuccessfulSignal.Fire(subscription.Key);
            }
        }
    }

    // --- OnPurchaseFailed
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        HidePreloader();
        // A user cancel is only logged. Every other failure is logged and also fires the error
        // signal.
        if(failureReason == PurchaseFailureReason.UserCancelled)
        {
            if(product != null && product.definition != null)
            {
                AnalyticsManager.LogSubscrCancel(product.definition.id);
            }
        }
        else
        {
            if(product != null && product.definition != null)
            {
                AnalyticsManager.LogSubscrFail(product.definition.id);
            }
            _onBuySubscriptionErrorSignal.Fire();
        }

        DebugManager.LogWarning(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product != null && product.definition != null ? product.definition.storeSpecificId : null, failureReason));
    }

    private DateTime ModifyDate(DateTime time, PaidItemModel item)
    {
        // Types 1 and 2 both add days, using the full Count. Months and years cast Count to int,
        // so a Count of 1.5 adds one month.
        switch(item.Type)
        {
            case 1:
            case 2: // days
                time = time.AddDays(item.Count);
                break;
            case 3: // months
                time = time.AddMonths((int)item.Count);
                break;
            case 4: // years
                time = time.AddYears((int)item.Count);
                break;
            default:
                DebugManager.LogWarning(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", item));
                break;
        }

        return time;
    }

    // --- Checking Subscriptions
    public bool NonSubscriptions()
    {
        // Online with a ready store, the result is true only when no product has a receipt.
        // Otherwise it is true when no subscription has been saved.
        if(InternetManager.CheckInternetConnection() && IsInitialized() && m_StoreController != null && m_StoreController.products != null)
        {
            return m_StoreController.products.all.Count(p => p.hasReceipt) == 0;
        }
        else
        {
            return _runtimeGameConfig.Subscriptions.Count == 0;
        }
    }

    public bool HasSubscription()
    {
        // A MinValue result is not cached in effect, so each call recomputes until an expiry is
        // found.
        if(_currentSubscriptionTime == DateTime.MinValue)
        {
            _currentSubscriptionTime = GetExpirationDate();
        }

        // Both sides are UTC, so the comparison does not depend on the local time zone.
        return _currentSubscriptionTime >= DateTime.Now.ToUniversalTime();
    }

    private DateTime GetExpirationDate()
    {
        if(InternetManager.CheckInternetConnection() && IsInitialized() && m_StoreController != null)
        {
            if(m_StoreController.products != null)
            {
                // Any product with a valid receipt counts as an open-ended subscription, since no
                // expiry date is read from the store.
                if(m_StoreController.products.all.Any(p => p.hasReceipt && ValidateReceipt(p)))
                {
                    return DateTime.MaxValue;
                }
            }

            // Online with a ready store, finding no valid receipt means no subscription, and the
            // saved records are ignored.
            return DateTime.MinValue;
        }
        else
        {
            if(_runtimeGameConfig.Subscriptions.Count > 0)
            {
                // Offline, the most recently recorded subscription decides. For example, Timestamp
                // 10:00 UTC with Time 86400 expires at 10:00 UTC the next day.
                var val = _runtimeGameConfig.Subscriptions.OrderByDescending(s => s.Value.Timestamp).First();
                DateTime date = val.Value.Timestamp;
                date = date.AddSeconds(val.Value.Time);
                return date;
            }
            else
            {
                return DateTime.MinValue;
            }
        }
    }

}
