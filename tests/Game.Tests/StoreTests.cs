/*
 * Checks buying in the shop opened from the menu: an upgrade tier, a consumable restart, a refusal
 * for too few coins, and a price that rises to a cap. StartAtShop builds a save with the given
 * coins and restarts, then opens the shop. Each purchase goes through a confirm panel, so the
 * tests wait a second and press Yes or No.
 */
using UnityEngine;
using Xunit;

public class StoreTests
{
    static void StartAtShop(int coins, int restarts = 0)
    {
        Session.StartAtMenu(coins, new GameParameters.InParameters { numOfRestart = restarts });
        Session.Run("press Shop", "wait 1");
    }

    [Fact]
    public void BuyingAnUpgradeTierAndAConsumableTakesTheirPricesAndIsSaved()
    {
        StartAtShop(1000);

        // The first armour tier costs 300. Once it is bought, the next tier shows 900 and
        // extraLife rises to 1.
        Assert.Contains("Container/Message: Upgrade your Armour for 300 coins?", Session.Run("press Upgrade(Clone)/Buy#1", "wait 1", "show"));
        Assert.Contains("Store Panel/Purchase/Label: More life at the start of a round", Session.Run("press Yes", "show"));
        string upgraded = Session.Run("wait 1", "show");
        // The purchase label shows right after Yes and is gone a second later.
        Assert.DoesNotContain("Purchase/Label", upgraded);
        Assert.Contains("Coin Root/Coins: 700", upgraded);
        Assert.Contains("Upgrade(Clone)/Price: 900", upgraded);
        Assert.Equal(1f, GameParameters.Instance.inParameters.extraLife);

        string bought = Session.Run("press Consumable(Clone)/Buy", "wait 1", "press Yes", "wait 1", "show");
        // The first restart costs 100, so 700 less 100 is 600, and the next price doubles to 200.
        Assert.Contains("Coin Root/Coins: 600", bought);
        Assert.Contains("Consumable(Clone)/Amount: x1", bought);
        Assert.Contains("Consumable(Clone)/Price: 200", bought);

        Session.Run(Program.Quit);
        GameParameters.Instance.inParameters = new GameParameters.InParameters();
        // A new UserSession after the quit reads the coins, the extra life and the one restart
        // back from prefs.
        new UserSession();
        Assert.Equal(600, UserSession.Instance.GameState.coins);
        Assert.Equal(1f, GameParameters.Instance.inParameters.extraLife);
        Assert.Equal(1, GameParameters.Instance.inParameters.numOfRestart);
    }

    [Fact]
    public void WithTooFewCoinsTheCoinStoreIsOfferedAndNothingChanges()
    {
        StartAtShop(100);

        Assert.Contains("Container/Message: Not enough coins", Session.Run("press Upgrade(Clone)/Buy#2", "wait 1", "show"));
        Session.Run("press No", "wait 1");

        Assert.Equal(100, UserSession.Instance.GameState.coins);
        Assert.Equal(0, GameParameters.Instance.inParameters.extraJump);
        // Nothing was bought, and the Social panel still opens from the shop.
        Assert.Contains("Social Panel/Share/Label: Share", Session.Run("press Social", "show"));
    }

    [Fact]
    public void AConsumablePriceDoublesWithEachBoughtUpToItsMax()
    {
        StartAtShop(5000, restarts: 3);

        // With 3 restarts held the price is 800, which is 100 doubled three times.
        Assert.Contains("Consumable(Clone)/Price: 800", Session.Run("show"));
        string last = Session.Run("press Consumable(Clone)/Buy", "wait 1", "press Yes", "wait 1", "show");
        Assert.Contains("Consumable(Clone)/Price: 1,600", last);
        string max = Session.Run("press Consumable(Clone)/Buy", "wait 1", "press Yes", "wait 1", "show");

        // Two buys at 800 and 1,600 leave 5,000 less 2,400, which is 2,600, and bring the count to
        // 5 restarts. That is the cap, so the price reads Max and the buy button is gone.
        Assert.Contains("Coin Root/Coins: 2,600", max);
        Assert.Contains("Consumable(Clone)/Price: Max", max);
        Assert.DoesNotContain("Consumable(Clone)/Buy", max);
        Assert.Equal(5, GameParameters.Instance.inParameters.numOfRestart);
    }
}
