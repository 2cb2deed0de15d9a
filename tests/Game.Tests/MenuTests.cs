/*
 * Drives the title, loading screen and main menu through Session's typed commands, then checks the
 * printed scene tree, the loaded level and the saved audio and rating state. Each test begins with
 * Session.Start, so each test runs on a fresh prefs file. The audio test is the one that restarts
 * with keepPrefs, so it can read back what it saved. The waits add up: 4.7 plus 1.3 seconds
 * reaches the menu, which is why later tests use a single wait of 6.
 */
using UnityEngine;
using Xunit;

public class MenuTests
{
    [Fact]
    public void TheTitleReachesTheMenuThroughTheLoadingScreen()
    {
        Session.Start();

        string loading = Session.Run("wait 4.7", "show");
        Assert.Contains("[Load Screen]", loading);
        Assert.Contains("UI Root/Camera/Tip: ", loading);
        // Stripping carriage returns first lets this check reject an empty tip whichever line
        // ending the host prints.
        Assert.DoesNotContain("Tip: \n", loading.Replace("\r", ""));

        string menu = Session.Run("wait 1.3", "show");
        Assert.Contains("[Menu]", menu);
        Assert.Contains("Coin Root/Coins: 0", menu);
        Assert.Contains("Main Menu/Facebook/Label: Sign in", menu);
    }

    [Fact]
    public void ATapSkipsTheTitle()
    {
        Session.Start();

        // A tap at screen point 480, 320 must cut the title short, since two seconds is well under
        // the six an untouched start needs.
        Session.Run("tap 480 320", "wait 2");

        Assert.Equal("Menu", Application.loadedLevelName);
    }

    [Fact]
    public void OptionsOpenAndTheCloseButtonGoesBack()
    {
        Session.Start();
        Session.Run("wait 6");

        string options = Session.Run("press Options", "wait 1", "show");
        Assert.Contains("Options Panel/Sound/Label: Sound", options);
        // The options panel replaces the main menu, so the sign-in button must be gone.
        Assert.DoesNotContain("Main Menu/Facebook", options);

        string main = Session.Run("press Close", "wait 1", "show");
        Assert.Contains("Coin Root/Coins: 0", main);
        Assert.DoesNotContain("Options Panel", main);
        Assert.DoesNotContain("Close/Label", main);
    }

    [Fact]
    public void SoundAndMusicTurnedOffStayOffAfterARestart()
    {
        Session.Start();
        Session.Run("wait 6", "press Options", "wait 1", "press Sound", "press Music");
        Assert.False(AudioOption.soundOn);
        Assert.False(AudioOption.musicOn);
        Session.Run(Program.Quit);
        // Setting the live flag back to on after the quit means the checks below pass only if the
        // restart reads the values the quit wrote.
        UserSession.Instance.GameState.soundOn = true;

        Session.Start(keepPrefs: true);
        Session.Run("wait 6", "press Options", "wait 1");

        Assert.False(AudioOption.soundOn);
        Assert.False(AudioOption.musicOn);
        // The checkbox must show the loaded setting as well as the static flag.
        Assert.False(GameObject.Find("Sound").GetComponent<UICheckbox>().isChecked);
    }

    [Fact]
    public void PageButtonsOpenTheAppPagesAndTheLeaderboard()
    {
        Session.Start();
        Session.Run("wait 6");

        Assert.Contains("OpenURL https://www.facebook.com/example.ninja", Session.Run("press Facebook Page"));
        Assert.Contains("OpenURL https://twitter.com/example_ninja", Session.Run("press Twitter Page"));
        Assert.Contains("showLeaderboard leaderboard.ninja.android", Session.Run("press Play Games"));
    }

    [Fact]
    public void AfterFiveRatingsTheMenuOpensTheStorePageOnce()
    {
        Session.Start();
        // A ratingTime of 6 makes the menu open the store page, and the Save puts it in prefs
        // before the title reaches the menu.
        UserSession.Instance.GameState.ratingTime = 6;
        UserSession.Instance.Save();

        string first = Session.Run("wait 6");
        Assert.Contains("OpenURL market://details?id=com.example.ninja", first);
        Assert.Equal(0, UserSession.Instance.GameState.ratingTime);
        Assert.True(RateMeManager.HasRatedOrCancelled);

        UserSession.Instance.GameState.ratingTime = 6;
        UserSession.Instance.Save();
        // With the counter set back to 6 and HasRatedOrCancelled now set, reloading the menu must
        // not open the store page but must still reset the counter to 0.
        string second = Session.Run(() => { Application.LoadLevel("Menu"); EngineLoop.Step(); });
        Assert.DoesNotContain("market://", second);
        Assert.Equal(0, UserSession.Instance.GameState.ratingTime);
    }
}
