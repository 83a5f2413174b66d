// Stand-in for Unity IAP's receipt security (UnityEngine.Purchasing.Security).
// Obfuscator.DeObfuscate decodes nothing: it hands back the bytes it was given (the store keys stay
// unread). CrossPlatformValidator.Validate reads Unity's unified receipt
// ({"Store","TransactionID","Payload"}, Payload = {"json","signature"} as Google Play gives it) and
// accepts it only when the signature is the stand-in store's own (StandInStore signs the receipts of
// purchases a test paid, with a key made in this process) and the package name is the app's; it
// answers GooglePlayReceipt entries. Anything else throws an IAPSecurityException.
using System;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing.Security
{
    public static class Obfuscator
    {
        public static byte[] DeObfuscate(byte[] data, int[] order, int key)
        {
            return data;
        }
    }

    public class IAPSecurityException : Exception
    {
        public IAPSecurityException()
        {
        }

        public IAPSecurityException(string message) : base(message)
        {
        }
    }

    public class InvalidReceiptDataException : IAPSecurityException
    {
        public InvalidReceiptDataException(string message) : base(message)
        {
        }
    }

    public class InvalidSignatureException : IAPSecurityException
    {
        public InvalidSignatureException() : base("Receipt signature is not valid")
        {
        }
    }

    public class InvalidBundleIdException : IAPSecurityException
    {
        public InvalidBundleIdException() : base("Receipt is for another application")
        {
        }
    }

    public class StoreNotSupportedException : IAPSecurityException
    {
        public StoreNotSupportedException(string message) : base(message)
        {
        }
    }

    public interface IPurchaseReceipt
    {
        string transactionID { get; }
        string productID { get; }
    }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public GooglePlayReceipt(string productID, string transactionID, string packageName)
        {
            this.productID = productID;
            this.transactionID = transactionID;
            this.packageName = packageName;
        }

        public string productID { get; }
        public string transactionID { get; }
        public string packageName { get; }
    }

    public class CrossPlatformValidator
    {
        private readonly string _appId;

        // The keys are not used: nothing decodes them (see Obfuscator); the stand-in store's own
        // signature is checked instead.
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
            _appId = appBundleId;
        }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            JObject receipt;
            JObject payload;
            try
            {
                receipt = JObject.Parse(unityIAPReceipt ?? "");
                string store = (string)receipt["Store"];
                if (store != GooglePlay.Name)
                {
                    throw new StoreNotSupportedException("Store not supported: " + store);
                }
                payload = JObject.Parse((string)receipt["Payload"] ?? "");
            }
            catch (IAPSecurityException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new InvalidReceiptDataException("Receipt cannot be read: " + e.Message);
            }

            string json = (string)payload["json"];
            string signature = (string)payload["signature"];
            if (json == null || !StandInStore.CheckSignature(json, signature))
            {
                throw new InvalidSignatureException();
            }

            GooglePlayReceipt result;
            try
            {
                JObject purchase = JObject.Parse(json);
                result = new GooglePlayReceipt(
                    (string)purchase["productId"],
                    (string)purchase["orderId"],
                    (string)purchase["packageName"]);
            }
            catch (Exception e)
            {
                throw new InvalidReceiptDataException("Purchase data cannot be read: " + e.Message);
            }

            if (result.packageName != _appId)
            {
                throw new InvalidBundleIdException();
            }
            return new IPurchaseReceipt[] { result };
        }
    }
}
