/*
 * Plays whole rounds to their end and checks the results panels and what the round writes to the
 * game state and prefs. Story rounds here are won by surviving 30 seconds. Chaos rounds here are
 * lost, either to three bomb hits or by firing FinishLose on the flow's state machine. Extra life
 * of 100 keeps the timed rounds from being lost to stray enemy hits.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RoundTests
{
    static GameManager Manager { get { return Session.Manager; } }

    [Fact]
    public void AStoryRoundWonByTimeShowsTheResultsAndSavesTheRecordAndUnlocks()
    {
        Session.StartLevel("Story 1", extraLife: 100f);
        Assert.Contains("Panel Blocker(Clone)/Loader/Label: Get Ready...", Session.Run("wait 0.2", "show"));
        Assert.Contains("Start Message/Ready: Survive 30 seconds!", Session.Run("wait 1", "show"));
        // A stored shorter run with a better score keeps its score; the longer run takes the time.
        UserSession.Instance.GameState.LevelRecords.Add(new GameState.LevelRecord { levelName = "Story 1", levelTime = 10f, maxScore = 1000000 });

        // 35 seconds is more than the 30 the player must survive after the start message, so the
        // round has ended by the time of the show.
        string results = Session.Run("wait 35", "show");

        Assert.Contains("End Message/Win/Text: You win!", results);
        Assert.Contains("Story Results/Results: Coins 0   Time 00:30", results);
        Assert.Contains("Story Results/Next/Label: Next", results);
        GameState state = UserSession.Instance.GameState;
        Assert.Equal(30f, state.LevelRecords.Single(r => r.levelName == "Story 1").levelTime, 0);
        Assert.Equal(1000000, state.LevelRecords.Single(r => r.levelName == "Story 1").maxScore);
        Assert.Contains("Story 2", state.UnlockedLevels);
        Assert.True(GameParameters.Instance.outParameters.win);
        // The unlock has already reached prefs, not only the in-memory state.
        Assert.Contains("\"Story 2\"", PlayerPrefs.GetString("UserInfo.GameState"));

        Session.Run("press Next", "wait 2");
        Assert.Equal("Story 2", PreloaderController.sceneToLoad);
        // Next both queues Story 2 for the preloader and records it as the last level played.
        Assert.Equal("Story 2", LevelSelectController.lastLevelName);
    }

    [Fact]
    public void ALostChaosRoundShowsTheLoseResultsAndSavesTheStatistics()
    {
        Session.StartLevel("Chaos 1");
        Session.Run("wait 3");
        Player player = Manager.Player;

        // With no extra life, three hits of 1 end the round, and each hit is followed by 3.5
        // seconds of waiting.
        Session.Run(() => { for (int i = 0; i < 3; i++) { player.Damage(player.transform.position, 1f, Player.WeaponType.Bomb, 1f); Session.Run("wait 3.5"); } });
        string results = Session.Run("wait 3", "show");

        Assert.Contains("End Message/Lose/Text: You lose", results);
        Assert.Contains("Chaos Results/Results: Coins 0   Time ", results);
        Assert.DoesNotContain("Story Results", results);
        GameState state = UserSession.Instance.GameState;
        Assert.Equal(1, state.Statistics.numOfGame);
        // This is the first game on a fresh save, so its score is the only top score and Single
        // finds it.
        Assert.Equal(state.Statistics.score, state.TopScores.Single().score);
        Assert.True(state.LevelRecords.Single(r => r.levelName == "Chaos 1").maxScore > 0);
        Assert.False(GameParameters.Instance.outParameters.win);
        // The finished round raises the rating counter of the fresh save from 0 to 1.
        Assert.Equal(1, state.ratingTime);

        // Leaving a Chaos round for the menu shows an interstitial tagged finishChaosLevel.
        Assert.Contains("showInterstitial finishChaosLevel", Session.Run("press Menu", "wait 3"));
        Assert.Equal("Menu", PreloaderController.sceneToLoad);
    }

    [Fact]
    public void TheStoryTimerCountsDownTheChaosTimerUpAndTimeScoresTenASecond()
    {
        Session.StartLevel("Story 1", extraLife: 100f);
        Session.Run("wait 3");
        float start = Manager.GameFlow.gameTime;
        int score = Manager.ScoreTracker.Score;
        string story = Session.Run("wait 10", "show");
        // The Story timer shows what is left of 30 seconds, using the same GameUtil.FormatTime as
        // the text it is compared against.
        Assert.Contains("Top/Timer: " + GameUtil.FormatTime(30f - Manager.GameFlow.gameTime), story);
        // Ten seconds at ten points a second is 100, with one point of slack either side.
        Assert.InRange(Manager.ScoreTracker.Score - score, 99, 101);
        Assert.Equal(10f, Manager.GameFlow.gameTime - start, 1);

        Session.StartLevel("Chaos 2", extraLife: 100f);
        string chaos = Session.Run("wait 12", "show");
        Assert.True(Manager.GameFlow.gameTime > 8f);
        // The Chaos timer counts up and shows gameTime itself. Twelve seconds from the load, start
        // message included, gives more than 8 of play.
        Assert.Contains("Top/Timer: " + GameUtil.FormatTime(Manager.GameFlow.gameTime), chaos);
    }

    [Fact]
    public void TheCoinsOfARoundCountEachCoinNotEachDrop()
    {
        Session.StartLevel("Chaos 1", extraLife: 100f);
        Session.Run("wait 3");
        // Two spawns of 2 coins each, so the results must count 4 coins, not 2 drops.
        Manager.SpawnCoins(2, Vector3.zero, Coin.CoinSpawnMethod.SeekPlayer);
        Manager.SpawnCoins(2, Vector3.zero, Coin.CoinSpawnMethod.SeekPlayer);

        // Firing FinishLose ends the round without any death.
        Session.Run(() => Manager.GameFlow.StateMachine.Fire(GameFlow.Trigger.FinishLose));
        string results = Session.Run("wait 3", "show");

        Assert.Contains("Chaos Results/Results: Coins 4 ", results);
        Assert.Equal(4, UserSession.Instance.GameState.Statistics.coinGet);
    }
}
