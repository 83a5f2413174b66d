// Stand-in for Unity IAP's extension namespace (UnityEngine.Purchasing.Extension): the purchasing-module
// interface that StandardPurchasingModule implements.
namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule
    {
    }
}
