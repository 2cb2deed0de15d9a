/*
 * Checks the save round trip through a UserSession built from prefs, and two shared overlays, the
 * confirm panel and the click blocker. The save test writes coins, a level, a score, a selected
 * player and achievement progress, then clears what lives in memory and builds a new UserSession
 * to read them back. It then writes a game state that fails to parse, to show that the other saved
 * parts still load without it.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class SaveAndPanelTests
{
    [Fact]
    public void SavedStateParametersAndAchievementsLoadBackFromTheFile()
    {
        Session.Start();
        GameState state = UserSession.Instance.GameState;
        state.coins = 1234;
        state.UnlockedLevels.Add("Forest");
        state.SetScore("Forest", 5000);
        GameParameters.Instance.inParameters.selectedPlayer = 2;
        Achievements.Instance.SetProgress("KN", 5f);
        UserSession.Instance.Save();

        // Reset keeps the prefs path, so the new UserSession reads the file just written. The
        // singletons are emptied so that loaded values cannot come from memory.
        EngineLoop.Reset();
        GameParameters.Instance.inParameters = new GameParameters.InParameters();
        Achievements.Instance.AchievementsProgress = new List<Achievements.AchievementProgress>();
        var loaded = new UserSession();

        Assert.Equal(1234, loaded.GameState.coins);
        Assert.Equal(new[] { "Forest" }, loaded.GameState.UnlockedLevels);
        // The SetScore for Forest becomes the first entry of TopScores.
        Assert.Equal(5000, loaded.GameState.TopScores[0].score);
        Assert.Equal(2, GameParameters.Instance.inParameters.selectedPlayer);
        Assert.Equal(5.0, Achievements.Instance["KN"].progress);

        // A game state that no longer parses still leaves the parameters and achievements loaded.
        PlayerPrefs.SetString("UserInfo." + typeof(GameState), "{\"coins\":");
        GameParameters.Instance.inParameters = new GameParameters.InParameters();
        Achievements.Instance.AchievementsProgress = new List<Achievements.AchievementProgress>();
        new UserSession();
        Assert.Equal(2, GameParameters.Instance.inParameters.selectedPlayer);
        Assert.Equal(5.0, Achievements.Instance["KN"].progress);
    }

    [Fact]
    public void TheConfirmPanelRunsTheChosenCallbackAndHides()
    {
        Session.Start();
        Session.Run("wait 6");
        string chosen = null;

        // Yes must run the first callback and hide the panel.
        ConfirmPanel.Instance.ShowChoice(true, "Restart the game?", () => chosen = "ok", () => chosen = "cancel");
        Assert.Contains("Container/Message: Restart the game?", Session.Run("wait 0.5", "show"));
        Session.Run("press Yes");
        Assert.Equal("ok", chosen);
        Assert.False(ConfirmPanel.Instance.gameObject.activeSelf);

        ConfirmPanel.Instance.ShowChoice(true, "Quit the game?", () => chosen = "ok", () => chosen = "cancel");
        Session.Run("wait 0.5", "press No");
        Assert.Equal("cancel", chosen);
        // IsActive is checked here and activeSelf above, so the hidden panel is checked both ways.
        Assert.False(ConfirmPanel.Instance.IsActive);
    }

    [Fact]
    public void TheClickBlockerCallsBackAfterItsFadeOut()
    {
        Session.Start();
        Session.Run("wait 6");
        bool shown = false, hidden = false;

        ClickBlocker.Instance.ShowBlocker(null, "Loading", () => shown = true);
        // Within 0.6 seconds the blocker shows its label and has called the shown callback.
        Assert.Contains("Loader/Label: Loading", Session.Run("wait 0.6", "show"));
        Assert.True(shown);

        ClickBlocker.Instance.HideBlocker(() => hidden = true);
        Session.Run("wait 0.3");
        // The hide callback waits for the fade-out: it has not run at 0.3 seconds, has run by 0.6,
        // and by then the object is inactive.
        Assert.False(hidden);
        Session.Run("wait 0.3");
        Assert.True(hidden);
        Assert.False(ClickBlocker.Instance.gameObject.activeSelf);
    }
}
