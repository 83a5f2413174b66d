// The billing stand-in behind Unity IAP (UnityEngine.Purchasing): a store with nobody to pay it.
// - Initialize answers a frame later: OnInitialized with a controller holding the products the builder
//   was given (OnInitializeFailed(NoProductsAvailable) when there are none). Nothing describes the
//   products to this store, so their metadata is null.
// - InitiatePurchase answers a frame later with OnPurchaseFailed(PaymentDeclined): nothing is paid.
// - Test-only: StandInStore.PayNextPurchase() makes the next InitiatePurchase pay. The product then
//   gets a Google-Play-shaped receipt signed with a key made at random in this process, and the
//   listener's ProcessPurchase receives it; CrossPlatformValidator accepts only receipts signed so.
//   The game and the host must never call it (it refuses callers from the Game and Host assemblies
//   and from the listener's). Reset() (test-only too) forgets what was paid and the armed payment.
// - Products paid in this process keep their receipts when the store is initialized again (a store
//   returns what the user owns). Nothing is written to disk, so no start, setting or date makes a
//   receipt valid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing
{
    public static class StandInStore
    {
        private static readonly byte[] SigningKey = RandomNumberGenerator.GetBytes(32);
        private static readonly Dictionary<string, string> OwnedReceipts = new Dictionary<string, string>();
        private static readonly Queue<Action> Pending = new Queue<Action>();
        private static bool _payNext;
        private static Runner _runner;
        private static IStoreListener _listener;

        // TEST ONLY: the next InitiatePurchase is paid.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void PayNextPurchase()
        {
            Assembly caller = Assembly.GetCallingAssembly();
            string callerName = caller.GetName().Name;
            if (callerName == "Game" || callerName == "Host" || (_listener != null && caller == _listener.GetType().Assembly))
            {
                throw new InvalidOperationException("StandInStore.PayNextPurchase is for tests only.");
            }
            Debug.Log("[IAP] Stand-in store: the next purchase will be paid (test)");
            _payNext = true;
        }

        // TEST ONLY: forgets paid products and an armed payment.
        public static void Reset()
        {
            _payNext = false;
            OwnedReceipts.Clear();
            Pending.Clear();
            _listener = null;
        }

        internal static void Initialize(IStoreListener listener, List<ProductDefinition> definitions)
        {
            _listener = listener;
            Debug.Log("[IAP] Initialize with products: " + string.Join(", ", definitions.Select(d => d.id)));
            if (definitions.Count == 0)
            {
                Later(() => listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable));
                return;
            }

            var products = definitions.Select(d =>
            {
                var product = new Product(d);
                if (OwnedReceipts.TryGetValue(d.storeSpecificId, out string receipt))
                {
                    product.receipt = receipt;
                }
                return product;
            }).ToArray();
            var controller = new Controller(listener, new ProductCollection(products));
            Later(() => listener.OnInitialized(controller, new Extensions()));
        }

        internal static bool CheckSignature(string json, string signature)
        {
            byte[] expected = Sign(json);
            byte[] given;
            try
            {
                given = Convert.FromBase64String(signature ?? "");
            }
            catch (FormatException)
            {
                return false;
            }
            return CryptographicOperations.FixedTimeEquals(expected, given);
        }

        private static byte[] Sign(string json)
        {
            using (var hmac = new HMACSHA256(SigningKey))
            {
                return hmac.ComputeHash(Encoding.UTF8.GetBytes(json));
            }
        }

        private static string MakeReceipt(Product product, out string transactionId)
        {
            transactionId = "GPA." + Guid.NewGuid().ToString("N");
            var purchase = new JObject
            {
                ["orderId"] = transactionId,
                ["packageName"] = Application.identifier,
                ["productId"] = product.definition.storeSpecificId,
                ["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                ["purchaseState"] = 0,
                ["purchaseToken"] = Guid.NewGuid().ToString("N")
            };
            string json = purchase.ToString(Newtonsoft.Json.Formatting.None);
            var payload = new JObject
            {
                ["json"] = json,
                ["signature"] = Convert.ToBase64String(Sign(json))
            };
            var receipt = new JObject
            {
                ["Store"] = GooglePlay.Name,
                ["TransactionID"] = transactionId,
                ["Payload"] = payload.ToString(Newtonsoft.Json.Formatting.None)
            };
            return receipt.ToString(Newtonsoft.Json.Formatting.None);
        }

        private static void Later(Action action)
        {
            if (_runner == null)
            {
                // A new runner means the last one went with its boot: answers meant for it are dropped.
                Pending.Clear();
                var go = new GameObject("StandInStore");
                Object.DontDestroyOnLoad(go);
                _runner = go.AddComponent<Runner>();
            }
            Pending.Enqueue(action);
        }

        private class Runner : MonoBehaviour
        {
            private void Update()
            {
                int count = Pending.Count;
                for (int i = 0; i < count && Pending.Count > 0; i++)
                {
                    Pending.Dequeue()();
                }
            }
        }

        private class Extensions : IExtensionProvider
        {
        }

        private class Controller : IStoreController
        {
            private readonly IStoreListener _owner;
            private bool _purchasing;

            public Controller(IStoreListener owner, ProductCollection products)
            {
                _owner = owner;
                this.products = products;
            }

            public ProductCollection products { get; }

            public void InitiatePurchase(Product product)
            {
                string id = product?.definition?.storeSpecificId;
                Debug.Log("[IAP] InitiatePurchase: " + id);
                if (product == null || !products.all.Contains(product) || !product.availableToPurchase)
                {
                    Later(() => _owner.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable));
                    return;
                }
                if (_purchasing)
                {
                    Later(() => _owner.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending));
                    return;
                }

                _purchasing = true;
                if (!_payNext)
                {
                    Debug.Log("[IAP] Stand-in store: " + id + " not paid");
                    Later(() =>
                    {
                        _purchasing = false;
                        _owner.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    });
                    return;
                }

                _payNext = false;
                string receipt = MakeReceipt(product, out string transactionId);
                Debug.Log("[IAP] Stand-in store: " + id + " paid, transaction " + transactionId);
                Later(() =>
                {
                    _purchasing = false;
                    product.receipt = receipt;
                    product.transactionID = transactionId;
                    OwnedReceipts[id] = receipt;
                    _owner.ProcessPurchase(new PurchaseEventArgs(product));
                });
            }
        }
    }
}
