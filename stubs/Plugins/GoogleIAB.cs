// Stand-in for the Prime31 Google IAB plugin (GoogleIAB, GoogleIABManager, GooglePurchase, GoogleSkuInfo): there is no
// Play Store here, so billing is not supported and nothing is paid.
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

    internal static void Raise<T>(Action<T> e, T arg) { if (e != null) e(arg); }

    internal static void BillingNotSupported(string error) { Raise(billingNotSupportedEvent, error); }
    internal static void InventoryFailed(string error) { Raise(queryInventoryFailedEvent, error); }
    internal static void PurchaseFailed(string error) { Raise(purchaseFailedEvent, error); }
    internal static void ConsumeFailed(string error) { Raise(consumePurchaseFailedEvent, error); }
}

public static class GoogleIAB
{
    const string NoBilling = "Google Play billing is not available";

    public static void init(string publicKey)
    {
        // Answers at once with billing not supported, so handlers must be added before init; the
        // plugin answers later, from the store.
        GoogleIABManager.BillingNotSupported(NoBilling);
    }

    public static void setAutoVerifySignatures(bool shouldVerify) { }

    public static void queryInventory(string[] skus)
    {
        GoogleIABManager.InventoryFailed(NoBilling);
    }

    public static void purchaseProduct(string sku)
    {
        GoogleIABManager.PurchaseFailed(NoBilling);
    }

    public static void consumeProduct(string sku)
    {
        GoogleIABManager.ConsumeFailed("Item not owned: " + sku);
    }
}
