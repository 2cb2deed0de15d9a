/*
 * Tests of the coin store and ad removal, driven from the menu with scripted presses and waits
 * through Session.Run. Each checks the returned screen dump, the game state and PlayerPrefs.
 * Purchases fail until GoogleIAB.PayForTest is called, so each test tries an unpaid purchase
 * before a paid one.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class CoinStoreTests
{
    /// <summary>
    /// Local positions of every StoreItem, in the order FindObjectsOfType returns them, so two
    /// layouts can be compared element by element.
    /// </summary>
    static Vector3[] PackPositions()
    {
        return Object.FindObjectsOfType(typeof(StoreItem)).Cast<StoreItem>().Select(item => item.transform.localPosition).ToArray();
    }

    [Fact]
    public void APackBoughtUnpaidFailsAndOnePaidByTheTestAddsItsCoinsAndRemovesAds()
    {
        Session.StartAtMenu();

        string store = Session.Run("press Shop", "wait 1", "press Coin Store", "wait 1", "show");
        Assert.Contains("Store Item(Clone)/Buy/Price: $1.99", store);

        // No payment has been set up yet, so this purchase must fail and coins must stay at zero.
        string failed = Session.Run("press Buy#2", "wait 1", "show");
        Assert.Contains("Container/Message: The purchase failed", failed);
        Assert.Contains("Container/Confirm/OK/Label: Close", failed);
        Assert.Equal(0, UserSession.Instance.GameState.coins);

        GoogleIAB.PayForTest();
        // OK first closes the failure dialog, then the same pack is bought again with payment in
        // place.
        string paid = Session.Run("press OK", "press Buy#2", "wait 1", "show");
        Assert.Contains("Container/Message: 5000 coins added and ads removed", paid);
        Assert.Contains("Coin Root/Coins: 5,000", paid);
        // The saved UserInfo.GameState JSON must already hold both the coins and the ad flag,
        // though the test never saves.
        Assert.Contains("\"coins\":5000", PlayerPrefs.GetString("UserInfo.GameState"));
        Assert.Contains("\"adPurchased\":true", PlayerPrefs.GetString("UserInfo.GameState"));
    }

    [Fact]
    public void ReopeningTheStoreLaysThePacksOutInTheSamePlaces()
    {
        Session.StartAtMenu();
        Session.Run("press Shop", "wait 1", "press Coin Store", "wait 1");
        Vector3[] first = PackPositions();

        Session.Run("press Store Close", "wait 1", "press Coin Store", "wait 1");

        Assert.Equal(3, first.Length);
        // Comparing the arrays also checks that the packs come back in the same order.
        Assert.Equal(first, PackPositions());
    }

    [Fact]
    public void RemovingAdsUnpaidFailsAndPaidByTheTestHidesTheButton()
    {
        Session.StartAtMenu();
        // Both SKU records must be filled at menu start, before any purchase.
        Assert.NotNull(RemoveAdPurchase.removeAdSkuInfo);
        Assert.NotNull(DeathSecondLifePurchase.secondLifeSkuInfo);

        Assert.Contains("Container/Message: Remove ads for $1.99?", Session.Run("press Remove Ads", "wait 1", "show"));
        Assert.Contains("Container/Message: Ads could not be removed", Session.Run("press Yes", "wait 1", "show"));
        Assert.False(UserSession.Instance.GameState.adPurchased);

        GoogleIAB.PayForTest();
        string paid = Session.Run("press OK", "press Remove Ads", "wait 1", "press Yes", "wait 1", "show");
        Assert.Contains("Container/Message: Ads removed", paid);
        Assert.DoesNotContain("Remove Ads/Label", paid);
        Assert.True(UserSession.Instance.GameState.adPurchased);
    }
}
