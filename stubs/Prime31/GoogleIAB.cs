// Stand-in for Prime31's Google In-App Billing plugin: the inventory lists the asked SKUs with a price and no purchases; a purchase answers unpaid unless a test's own call sets it to pay.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GooglePurchase
{
    public enum GooglePurchaseState { Purchased, Canceled, Refunded }

    public string productId;
    public GooglePurchaseState purchaseState;
}

public class GoogleSkuInfo
{
    public string productId;
    public string price;
    public string description;
}

public class GoogleIABManager : MonoBehaviour
{
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string> purchaseFailedEvent;
    public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
    public static event Action<string> consumePurchaseFailedEvent;

    internal static void Inventory(List<GoogleSkuInfo> skus)
    {
        if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(new List<GooglePurchase>(), skus);
    }

    internal static void Purchased(Action<GooglePurchase> e, string sku)
    {
        if (e != null) e(new GooglePurchase { productId = sku, purchaseState = GooglePurchase.GooglePurchaseState.Purchased });
    }

    internal static void Bought(string sku) { Purchased(purchaseSucceededEvent, sku); }
    internal static void Consumed(string sku) { Purchased(consumePurchaseSucceededEvent, sku); }
    internal static void Clear()
    {
        queryInventorySucceededEvent = null;
        queryInventoryFailedEvent = null;
        purchaseSucceededEvent = null;
        purchaseFailedEvent = null;
        consumePurchaseSucceededEvent = null;
        consumePurchaseFailedEvent = null;
    }

    internal static void Failed(Action<string> e, string reason) { if (e != null) e(reason); }
    internal static void PurchaseFailed(string reason) { Failed(purchaseFailedEvent, reason); }
    internal static void ConsumeFailed(string reason) { Failed(consumePurchaseFailedEvent, reason); }
    internal static void QueryFailed(string reason) { Failed(queryInventoryFailedEvent, reason); }
}

public class GoogleIAB
{
    static bool initialised;

    /// <summary>
    /// Ignores the public key, which the real plugin uses to verify purchases.
    /// </summary>
    public static void init(string publicKey) { initialised = true; }
    public static bool areSubscriptionsSupported() { return false; }

    public static void queryInventory(string[] skus)
    {
        if (!initialised) { GoogleIABManager.QueryFailed("Billing not initialised"); return; }
        // Answers at once with a made-up price per SKU from its index, e.g. the third at $2.99,
        // and no purchases, where the real plugin asks Google Play.
        GoogleIABManager.Inventory(skus.Select((s, i) => new GoogleSkuInfo { productId = s, price = string.Format("${0}.99", i), description = s }).ToList());
    }

    static bool paying;
    static readonly HashSet<string> owned = new HashSet<string>();

    static GoogleIAB() { EngineLoop.ResetHooks += () => { paying = false; owned.Clear(); GoogleIABManager.Clear(); }; }

    /// <summary>For a test's own call only: purchases are paid until the engine is reset. No start or setting calls it.</summary>
    public static void PayForTest() { paying = true; }

    /// <summary>Unpaid: the failed event. Paid by a test: the product is owned until consumed.</summary>
    public static void purchaseProduct(string sku)
    {
        // Without PayForTest the purchase fails at once; the real plugin opens Google Play's
        // purchase flow.
        if (!paying) { GoogleIABManager.PurchaseFailed("Purchase not paid: " + sku); return; }
        owned.Add(sku);
        GoogleIABManager.Bought(sku);
    }

    public static void consumeProduct(string sku)
    {
        if (owned.Remove(sku)) GoogleIABManager.Consumed(sku);
        else GoogleIABManager.ConsumeFailed("Item not owned: " + sku);
    }
}
