// Stand-in for the Unity IAP plug-in, written from its callers: only the namespace is imported, so it holds one empty type.
namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
    }
}
