/*
 * Tests for the developer tools during a test round: the tweak list, the gameplay event log, the
 * analyzer, the attack-mode toggle, the screenshot and memory keys, the touch test scene and the
 * crash report mail. Most tests drive the game with Session.Run scripts of taps, keys and waits at
 * screen coordinates. They then read the GUI text from the show dump.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class DeveloperToolTests
{
    /// <summary>
    /// Loads Test Round with 100 extra life and waits four seconds so the round is running before a
    /// test acts.
    /// </summary>
    static void StartTestRound()
    {
        Session.StartLevel("Test Round", extraLife: 100f);
        Session.Run("wait 4");
    }

    [Fact]
    public void ATweakIsKeptInItsRangeSavedAndChangedFromTheCornerList()
    {
        StartTestRound();
        // The stored 7 is set before registering, so registration reads it back instead of the
        // default 3 in the range 0 to 8.
        PlayerPrefs.SetInt("enemies", 7);
        GameTweaker.Instance.RegisterTweak("enemies", 0, 8, 3);
        Assert.Equal(7, GameTweaker.Instance.GetTweakValue("enemies", 0));

        // 9 is outside 0 to 8, so the value stays 7 rather than being clamped to 8.
        GameTweaker.Instance.SetTweakValue("enemies", 9);
        Assert.Equal(7, GameTweaker.Instance.GetTweakValue("enemies", 0));

        // The tap at 920,600 opens the corner list; + then raises 7 to the upper bound 8 and saves
        // it to PlayerPrefs.
        Assert.Contains("GUI: enemies : 7", Session.Run("tap 920 600", "show"));
        Session.Run("press +");
        Assert.Equal(8, GameTweaker.Instance.GetTweakValue("enemies", 0));
        Assert.Equal(8, PlayerPrefs.GetInt("enemies"));
    }

    [Fact]
    public void TheEventLogCountsARoundsEventsAndShowsThemByMinute()
    {
        StartTestRound();
        Player player = Session.Manager.Player;
        // One tap gives one PerformJump; the three spawned coins must add up to 3 in GetCoin.
        Session.Run("tap 480 600", "wait 6");
        Session.Manager.SpawnCoins(3, Vector3.zero, Coin.CoinSpawnMethod.Fall);

        GameplayEventRecorder log = GameplayEventRecorder.Instance;
        Assert.Equal(1, log[GameplayEventRecorder.EventType.PerformJump]);
        Assert.Equal(3, log.SumInt(GameplayEventRecorder.EventType.GetCoin));
        // Event times are relative to the log's startTime, so each must lie between zero and the
        // time elapsed since then.
        Assert.True(log.gameplayEvents.All(e => e.time >= 0f && e.time <= Time.time - log.startTime));

        string shown = Session.Run("tap 840 600", "show");
        // Carriage returns are stripped so the labels 0 and 50 match whatever line endings the
        // dump uses.
        Assert.Contains("GUI: 0\n", shown.Replace("\r", ""));
        Assert.Contains("GUI: 50\n", shown.Replace("\r", ""));
    }

    [Fact]
    public void TheAnalyzerButtonShowsTheRoundsRatesAndHitRate()
    {
        StartTestRound();
        Session.Calm();
        // A single upward swipe throws one shuriken, so the analyzer's fireShuriken figure starts
        // with 1. and the hit rate reads 0.00.
        Session.Run("swipe 480 100 480 400", "wait 2");

        string shown = Session.Run("press Analyzer", "wait 1.1", "show");

        Assert.Contains("GUI: [Game Analyzer]", shown);
        Assert.Contains("GUI: fireShuriken : 1.", shown);
        Assert.Contains("GUI: hit rate: 0.00.", shown);
    }

    [Fact]
    public void TheAttackModeButtonSwitchesTheThrowAndItsFireRate()
    {
        StartTestRound();
        Player player = Session.Manager.Player;

        Assert.Contains("GUI: [NormalAttack]", Session.Run("show"));
        // Each tap at 50,320 toggles the mode: AccuracyBased uses a fire rate of 0.3 and
        // NormalAttack 0.1, the latter compared to four decimal places.
        Session.Run("tap 50 320");
        Assert.Equal(Player.AttackType.AccuracyBased, player.AttackMode);
        Assert.Equal(0.3f, player.fireRate);
        Session.Run("tap 50 320");
        Assert.Equal(Player.AttackType.NormalAttack, player.AttackMode);
        Assert.Equal(0.1f, player.fireRate, 4);
    }

    [Fact]
    public void ScreenshotsAndMemoryListsComeFromTheirKeys()
    {
        StartTestRound();
        string old = Directory.GetCurrentDirectory();
        // Screenshots land in the current directory, so the test switches to a fresh temp folder
        // and restores the old one in finally, even when an assert fails.
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "shots-" + System.Guid.NewGuid())).FullName;
        Directory.SetCurrentDirectory(dir);
        try
        {
            // The existing screenshot2.png must be skipped: the two key presses write screenshot1
            // and screenshot3 and leave the kept text untouched.
            File.WriteAllText("screenshot2.png", "kept");
            Session.Run("key A", "key A");
            Assert.Equal(new[] { "screenshot1.png", "screenshot2.png", "screenshot3.png" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("kept", File.ReadAllText("screenshot2.png"));
            // The first four bytes of the new file must match a fixed header.
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes("screenshot3.png").Take(4));
        }
        finally
        {
            Directory.SetCurrentDirectory(old);
        }

        var memory = (MemoryAnalyser)Object.FindObjectOfType(typeof(MemoryAnalyser));
        // Key K must fill both the mesh and the texture lists of the scene's MemoryAnalyser.
        Session.Run("key K");
        Assert.NotEmpty(memory.meshMemoryInfos);
        Assert.True(memory.textureMemoryInfos.Length > 0);
    }

    [Fact]
    public void TheTouchTestListsSwipesInEitherLoop()
    {
        Session.Start();
        // The Touch Test scene is loaded and stepped once, so it is active before any input.
        Session.Run(() => { Application.LoadLevel("Touch Test"); EngineLoop.Step(); });

        Assert.Contains("GUI: Swiped (0.0, 300.0, 0.0)", Session.Run("swipe 100 100 100 400", "show"));
        // After switching to the Fixed Update loop, taps are still listed, here as Tap False.
        Session.Run("press Fixed Update");
        Assert.Contains("GUI: Tap False", Session.Run("wait 1", "tap 300 300", "show"));
    }

    [Fact]
    public void ACrashReportOpensAMailWithItsEscapedText()
    {
        // The crash is recorded before the session starts. Startup must then open a mailto URL
        // with the report escaped, clear lastReport and set a 60 frame target.
        CrashReport.Crashed("Null reference + more");

        Assert.Contains("OpenURL mailto:?subject=CrashReport&body=Null%20reference%20+%20more", Session.Start());
        Assert.Null(CrashReport.lastReport);
        Assert.Equal(60, Application.targetFrameRate);
    }
}
