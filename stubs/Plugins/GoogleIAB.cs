// Stand-in for the Prime31 Google IAB plugin (GoogleIAB, GoogleIABManager, GooglePurchase, GoogleSkuInfo): there is no
// Play Store here, so billing is not supported and nothing is paid; only a test may put a purchase in testPurchases.
using System;
using System.Collections.Generic;

public class GooglePurchase
{
    public enum GooglePurchaseState { Purchased, Canceled, Refunded }

    public string orderId;
    public string productId;
    public long purchaseTime;
    public GooglePurchaseState purchaseState;
    public string signature;

    public override string ToString()
    {
        return string.Format("<GooglePurchase> productId: {0}, orderId: {1}, state: {2}", productId, orderId, purchaseState);
    }
}

public class GoogleSkuInfo
{
}

public static class GoogleIABManager
{
    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string> purchaseFailedEvent;
    public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
    public static event Action<string> consumePurchaseFailedEvent;

    internal static void Raise(Action e) { if (e != null) e(); }
    internal static void Raise<T>(Action<T> e, T arg) { if (e != null) e(arg); }

    internal static void BillingSupported() { Raise(billingSupportedEvent); }
    internal static void BillingNotSupported(string error) { Raise(billingNotSupportedEvent, error); }
    internal static void InventorySucceeded(List<GooglePurchase> purchases)
    {
        if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, new List<GoogleSkuInfo>());
    }
    internal static void InventoryFailed(string error) { Raise(queryInventoryFailedEvent, error); }
    internal static void PurchaseSucceeded(GooglePurchase p) { Raise(purchaseSucceededEvent, p); }
    internal static void PurchaseFailed(string error) { Raise(purchaseFailedEvent, error); }
    internal static void ConsumeSucceeded(GooglePurchase p) { Raise(consumePurchaseSucceededEvent, p); }
    internal static void ConsumeFailed(string error) { Raise(consumePurchaseFailedEvent, error); }
}

public static class GoogleIAB
{
    const string NoBilling = "Google Play billing is not available";

    /// <summary>Set only by a test: whether init reports billing as supported.</summary>
    public static bool testBillingSupported;
    /// <summary>Set only by a test: the owned purchases the store would report.</summary>
    public static readonly List<GooglePurchase> testPurchases = new List<GooglePurchase>();

    static bool s_Initialized;

    public static void init(string publicKey)
    {
        s_Initialized = testBillingSupported;
        if (s_Initialized) GoogleIABManager.BillingSupported();
        else GoogleIABManager.BillingNotSupported(NoBilling);
    }

    public static void setAutoVerifySignatures(bool shouldVerify) { }

    public static void queryInventory(string[] skus)
    {
        if (!s_Initialized) { GoogleIABManager.InventoryFailed(NoBilling); return; }
        GoogleIABManager.InventorySucceeded(testPurchases.FindAll(p => Array.IndexOf(skus, p.productId) >= 0));
    }

    public static void purchaseProduct(string sku)
    {
        GooglePurchase owned = s_Initialized ? testPurchases.Find(p => p.productId == sku) : null;
        if (owned == null) GoogleIABManager.PurchaseFailed(s_Initialized ? "Purchase not completed: unpaid" : NoBilling);
        else GoogleIABManager.PurchaseSucceeded(owned);
    }

    public static void consumeProduct(string sku)
    {
        GooglePurchase owned = s_Initialized ? testPurchases.Find(p => p.productId == sku) : null;
        if (owned == null) { GoogleIABManager.ConsumeFailed("Item not owned: " + sku); return; }
        testPurchases.Remove(owned);
        GoogleIABManager.ConsumeSucceeded(owned);
    }
}
