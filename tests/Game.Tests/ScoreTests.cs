/*
 * Checks achievements, player statistics and leaderboards, both in the scores panel and as
 * reported to Play Games. StartAtTitle starts a fresh session and loads its save before any
 * progress is set. The leaderboard tests end a Chaos 3 round with FinishLose and compare the
 * boards against outParameters.scoreGet.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ScoreTests
{
    static void StartAtTitle()
    {
        Session.Start();
        // Loading here gives the tests a loaded GameState and achievement list to write to before
        // the title runs on.
        UserSession.Instance.Load();
    }

    [Fact]
    public void TheAchievementsAndStatsTabsShowTheSavedSession()
    {
        StartAtTitle();
        Achievements.Instance.SetProgress("KN", 50f);
        PlayerStatistics stats = UserSession.Instance.GameState.Statistics;
        stats.score = 12345;
        stats.numOfEnemyKilled = 7;
        stats.totalGameTime = 125f;
        UserSession.Instance.Save();

        string achievements = Session.Run("wait 6", "press Scores", "wait 1", "show");
        Assert.Contains("Achievement Item(Clone)/Title: 50% Ninja Hunter", achievements);
        // Counts title lines, one per achievement item, to pin the list at 8 entries.
        Assert.Equal(8, achievements.Split('\n').Count(l => l.Contains("Achievement Item(Clone)/Title")));

        // Stats is pressed twice and still only one stats label may show, so a second press must
        // not add another.
        string statsTab = Session.Run("press Stats", "press Stats", "show");
        // 125 seconds formats as 02:05, and 12345 as 12,345.
        Assert.Contains("Stats(Clone)/Label: Score 12,345\nTime played 02:05\nEnemies defeated 7", statsTab.Replace("\r", ""));
        Assert.Equal(1, statsTab.Split('\n').Count(l => l.Contains("Stats(Clone)/Label")));
        Assert.DoesNotContain("Achievement Item", statsTab);

        Assert.DoesNotContain("Table/", Session.Run("press Close", "wait 1", "show"));
    }

    [Fact]
    public void AnAchievementReachedShowsItsToastOnceAndIsSaved()
    {
        StartAtTitle();
        Session.Run("wait 6");
        int shown = 0;
        Achievements.Instance.onAcquireAchievement += a => shown++;

        Achievements.Instance.AddProgress("ULS", 0.5f);
        // 0.5 of progress does not reach ULS and the second 0.5 does. The extra 1 after that must
        // not fire the event a second time.
        Assert.Equal(0, shown);
        Achievements.Instance.AddProgress("ULS", 0.5f);
        Achievements.Instance.AddProgress("ULS", 1f);
        Assert.Equal(1, shown);
        Assert.Contains("Panel Achievement(Clone)/Description: Well Equipped", Session.Run("wait 0.1", "show"));
        // The toast's Description label first shows the achievement's name, then two seconds later
        // its text.
        Assert.Contains("Panel Achievement(Clone)/Description: Buy every upgrade in the store", Session.Run("wait 2", "show"));

        UserSession.Instance.Save();
        // Emptying the list first means the achieved flag after Load can only come from the saved
        // prefs.
        Achievements.Instance.AchievementsProgress = new System.Collections.Generic.List<Achievements.AchievementProgress>();
        UserSession.Instance.Load();
        Assert.True(Achievements.Instance["ULS"].achieved);
    }

    [Fact]
    public void GroupProgressReachesEveryAchievementWhoseNameHoldsItAndAllOthersEarnTheCombinedOne()
    {
        StartAtTitle();

        Achievements.Instance.AddProgressGroup("k", 3f);
        // The group key k reaches KN and KL, whose names hold it when case is ignored, but not EV,
        // which stays absent.
        Assert.Equal(3.0, Achievements.Instance["KN"].progress);
        Assert.Equal(3.0, Achievements.Instance["KL"].progress);
        Assert.Null(Achievements.Instance["EV"]);

        foreach (string name in new[] { "KN", "KL", "EV", "TB", "ULL", "ULC" }) Achievements.Instance.SetProgress(name, 1000f);
        // Every achievement but ULS is now past its goal and ALL is still absent; ULS at 1 then
        // earns it.
        Assert.Null(Achievements.Instance["ALL"]);
        Achievements.Instance.SetProgress("ULS", 1f);
        Assert.True(Achievements.Instance["ALL"].achieved);
        GameCentreManager.ReportAchievements(Achievements.Instance);
        // Reporting sends ALL to Play Games under the id all with full progress.
        Assert.Equal(1f, PlayGameServices.getAllAchievementMetadata().Single(a => a.achievementId == "all").progress);
    }

    [Fact]
    public void AChaosScoreIsSubmittedToPlayGamesAndLoadedBackOnTheWorldBoard()
    {
        Session.StartLevel("Chaos 3", extraLife: 100f);
        Session.Run("wait 4");
        Achievements.Instance.AddProgress("KN", 10f);
        var manager = (GameManager)Object.FindObjectOfType(typeof(GameManager));
        Session.Run(() => manager.GameFlow.StateMachine.Fire(GameFlow.Trigger.FinishLose));
        Session.Run("wait 3");
        int score = GameParameters.Instance.outParameters.scoreGet;

        // KN's progress of 10 reaches Play Games as 10 completed steps under kn.
        Assert.Equal(10, PlayGameServices.getAllAchievementMetadata().Single(a => a.achievementId == "kn").completedSteps);
        // Menu leaves the results, then Close, Scores, Leaderboards and World open the world
        // board.
        string world = Session.Run("press Menu", "wait 3", "press Close", "wait 1",
            "press Scores", "wait 1", "press Leaderboards", "press World", "show");
        Assert.Contains("Score Item(Clone)/Name: 1. Player", world);
        Assert.Contains(string.Format("Score Item(Clone)/Score: {0:n0}", score), world);

        // Opened again after a better score, the board shows the fresh list.
        PlayGameServices.submitScore(AppInfo.LeaderBoard, score + 1000);
        // The better score goes to Play Games directly, so only a fresh fetch of the board can
        // show it.
        Assert.Contains(string.Format("Score Item(Clone)/Score: {0:n0}", score + 1000), Session.Run("press Leaderboards", "press World", "show"));
    }

    [Fact]
    public void TheResultsBoardsPlayGamesTabListsThePostedScore()
    {
        Session.StartLevel("Chaos 3", extraLife: 100f);
        Session.Run("wait 4");
        Session.Run(() => Session.Manager.GameFlow.StateMachine.Fire(GameFlow.Trigger.FinishLose));
        Session.Run("wait 3");

        string board = Session.Run("press Board/Play Games", "wait 1", "show");
        // The first row pairs the formatted score with the player name on a second line.
        Assert.Contains(string.Format("Board/Score 1/Label: 1. {0:n0}\nPlayer", GameParameters.Instance.outParameters.scoreGet), board.Replace("\r", ""));
    }
}
