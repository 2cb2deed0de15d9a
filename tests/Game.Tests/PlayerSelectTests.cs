/*
 * Checks the character select panel opened from the menu: paging through characters, unlocking one
 * with coins, and what stays selected when the panel closes. StartAtCharacters builds a save with
 * the given coins, reaches the menu and opens the panel. Index 0 is Kenji, Next from there shows
 * Yuki, and Previous from there wraps to Robo.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayerSelectTests
{
    static void StartAtCharacters(int coins)
    {
        Session.StartAtMenu(coins);
        Session.Run("press Characters", "wait 1");
    }

    [Fact]
    public void UnlockingACharacterTakesItsPriceAndLeavingKeepsItSelected()
    {
        StartAtCharacters(5000);

        string locked = Session.Run("press Next", "wait 1", "show");
        Assert.Contains("Player Panel/Name: Yuki", locked);
        Assert.Contains("Player Panel/Price/Label: 2,000", locked);

        string unlocked = Session.Run("press Unlock", "wait 1", "press Yes", "wait 1", "show");
        // 5,000 coins less the 2,000 price leaves 3,000, and the unlock is written to prefs right
        // away.
        Assert.Contains("Coin Root/Coins: 3,000", unlocked);
        Assert.DoesNotContain("Player Panel/Unlock", unlocked);
        Assert.Contains("\"UnlockedCharacters\":[\"Yuki\"]", PlayerPrefs.GetString("UserInfo.GameState"));

        Session.Run("press Close", "wait 1");
        // The unlocked Yuki is index 1 and stays selected after Close.
        Assert.Equal(1, GameParameters.Instance.inParameters.selectedPlayer);
    }

    [Fact]
    public void WithTooFewCoinsNothingIsUnlockedAndTheSavedCharacterComesBack()
    {
        StartAtCharacters(100);

        string offer = Session.Run("press Next", "wait 1", "press Unlock", "wait 1", "show");
        Assert.Contains("Container/Message: Not enough coins", offer);
        Session.Run("press No", "press Close", "wait 2");

        Assert.Equal(100, UserSession.Instance.GameState.coins);
        Assert.Empty(UserSession.Instance.GameState.UnlockedCharacters);
        // Closing over a locked character falls back to the saved selection, index 0, and shows
        // that character's model again.
        Assert.Equal(0, GameParameters.Instance.inParameters.selectedPlayer);
        Assert.NotNull(GameObject.Find("Kenji(Clone)"));
        var controller = (PlayerSelectController)Resources.FindObjectsOfTypeAll(typeof(PlayerSelectController)).Single();
        // priceRoot is private, so it is read by reflection, and it must be hidden once the saved
        // character is back.
        Assert.False(((GameObject)typeof(PlayerSelectController).GetField("priceRoot", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(controller)).activeSelf);
    }

    [Fact]
    public void PreviousWrapsToTheLastCharacterAndASwipeSpinsIt()
    {
        StartAtCharacters(0);

        Assert.Contains("Player Panel/Name: Robo", Session.Run("press Previous", "wait 1", "show"));
        Quaternion before = GameObject.Find("Robo(Clone)").transform.rotation;
        // A horizontal swipe of 400 pixels must turn the shown model.
        Session.Run("swipe 300 300 700 300", "wait 0.5");
        Assert.NotEqual(before, GameObject.Find("Robo(Clone)").transform.rotation);
    }
}
