/*
 * Tests for the level select flow: choosing a mode, playing unlocked and locked levels, unlocks
 * after a win, the tutorial on the first press, and the story intro and ending slideshows. Most
 * tests start through a local helper. It saves a state past the tutorial and story and sets the
 * static last-round fields before the menu finishes loading.
 */
using UnityEngine;
using Xunit;

public class LevelSelectTests
{
    /// <summary>Starts at the menu with the tutorial played and the given last round.</summary>
    static void StartAtMenu(bool won = false, string lastLevel = "")
    {
        Session.Start();
        // The state is loaded, marked and saved, so a later restart with keepPrefs starts from it.
        UserSession.Instance.Load();
        UserSession.Instance.GameState.tutorialPlayed = true;
        UserSession.Instance.GameState.storyViewed = true;
        UserSession.Instance.Save();
        GameParameters.Instance.outParameters.win = won;
        LevelSelectController.lastLevelName = lastLevel;
        LevelSelectController.lastGameType = LevelDefinition.GameType.Story;
        LevelSelectController.modeSelected = false;
        // The six-second wait comes after the static fields are set, so the menu sees them when it
        // builds the level select.
        Session.Run("wait 6");
    }

    [Fact]
    public void ChoosingAModeListsItsLevelsAndPlayLoadsAnUnlockedOne()
    {
        StartAtMenu();

        // Pressing a mode shows its description. OK then confirms Story, and only level 1 is
        // listed at first.
        string panel = Session.Run("press Level Select", "wait 1", "press Chaos", "show");
        Assert.Contains("Container/Description: Survive as long as you can", panel);

        string list = Session.Run("press Story", "press OK", "wait 1", "show");
        Assert.Contains("Level Select Panel/Title: Story", list);
        Assert.Contains("Level Icon(Clone)/Number: 1", list);
        Assert.DoesNotContain("Level Icon(Clone)/Number: 2", list);

        // The second icon is Story 1. Play must go through Load Screen, with sceneToLoad and
        // lastLevelName both set to it.
        Assert.Contains("Level Select Panel/Level: Bamboo Forest", Session.Run("press Level Icon(Clone)#2", "show"));
        Session.Run("press Play", "wait 1");
        Assert.Equal("Load Screen", Application.loadedLevelName);
        Assert.Equal("Story 1", PreloaderController.sceneToLoad);
        Assert.Equal("Story 1", LevelSelectController.lastLevelName);
    }

    [Fact]
    public void ALockedLevelShowsTheLockedMessageInsteadOfPlaying()
    {
        StartAtMenu();

        // The third icon is Story 2, still locked, so its name shows as ??? and Play stays in Menu
        // with the locked message.
        string info = Session.Run("press Level Select", "wait 1", "press Story", "press OK", "wait 1", "press Level Icon(Clone)#3", "show");
        Assert.Contains("Level Select Panel/Level: ???", info);

        Assert.Contains("Container/Message: Story 2 is locked: win the level before it first", Session.Run("press Play", "wait 1", "show"));
        Assert.Equal("Menu", Application.loadedLevelName);
    }

    [Fact]
    public void AWinUnlocksTheNextLevelsOnceAndTellsThePlayer()
    {
        StartAtMenu(won: true, lastLevel: "Story 1");

        string list = Session.Run("press Level Select", "wait 1", "press Story", "press OK", "wait 1", "show");
        // A Story 1 win unlocks three levels and reports them all in one message.
        Assert.Contains("Container/Message: Congratulations! New levels unlocked: Story 2, Chaos 2, Chaos 3", list);
        Assert.Contains("Level Icon(Clone)/Number: 2", list);
        Session.Run("press OK", "press Close", "wait 1");

        // A restart with kept prefs and a second visit must not add the unlocked levels again.
        Session.Start(keepPrefs: true);
        Session.Run("wait 6", "press Level Select", "wait 1", "press OK", "wait 1");
        Assert.Equal(new[] { "Tutorial", "Story 1", "Chaos 1", "Story 2", "Chaos 2", "Chaos 3" }, UserSession.Instance.GameState.UnlockedLevels);
    }

    [Fact]
    public void WinningTheThreeStoryLevelsUnlocksEveryLevelAndItsAchievement()
    {
        StartAtMenu();
        // Each pass fakes a win on the next story level and reopens the Story list to apply its
        // unlocks.
        foreach (string level in new[] { "Story 1", "Story 2", "Story 3" })
        {
            GameParameters.Instance.outParameters.win = true;
            LevelSelectController.lastLevelName = level;
            Session.Run("press Level Select", "wait 1", "press Story", "press OK", "wait 1", "press OK", "press Close", "wait 1");
        }

        // After the third pass, 13 levels and the ULL achievement must be set.
        Assert.Equal(13, UserSession.Instance.GameState.UnlockedLevels.Count);
        Assert.True(Achievements.Instance["ULL"].achieved);
    }

    [Fact]
    public void AWinOnALevelWithNoUnlockEntryUnlocksNothing()
    {
        // Chaos 7 has no unlock entry, so the list must stay at the three starting levels.
        StartAtMenu(won: true, lastLevel: "Chaos 7");

        string list = Session.Run("press Level Select", "wait 1", "press Chaos", "press OK", "wait 1", "show");

        Assert.Contains("Level Select Panel/Title: Chaos", list);
        Assert.Equal(new[] { "Tutorial", "Story 1", "Chaos 1" }, UserSession.Instance.GameState.UnlockedLevels);
    }

    [Fact]
    public void CancellingTheModePanelOnTheFirstVisitGoesBackToTheMainMenu()
    {
        StartAtMenu();

        // With modeSelected false, Cancel on the mode panel returns to the main menu.
        string main = Session.Run("press Level Select", "wait 1", "press Cancel", "wait 1", "show");

        Assert.Contains("Main Menu/Facebook/Label", main);
        Assert.DoesNotContain("Game Mode Panel", main);
    }

    [Fact]
    public void TheFirstPressLoadsTheTutorialInstead()
    {
        // Without the helper the tutorial is not marked played, so the first press must queue
        // Tutorial and mark it played.
        Session.Start();
        Session.Run("wait 6", "press Level Select", "wait 1");

        Assert.Equal("Tutorial", PreloaderController.sceneToLoad);
        Assert.True(UserSession.Instance.GameState.tutorialPlayed);
    }

    [Fact]
    public void TheFirstStoryVisitPlaysTheIntroAndTheSkipButtonEndsASlide()
    {
        StartAtMenu();
        // Clearing storyViewed after the helper makes OK start the intro. Each Skip ends one
        // slide, and the last Skip sets storyViewed.
        UserSession.Instance.GameState.storyViewed = false;

        string first = Session.Run("press Level Select", "wait 1", "press OK", "wait 1", "show");
        Assert.Contains("Slideshow/Text: The village is under attack.", first);
        Assert.Contains("Slideshow/Text: Only one ninja can stop them.", Session.Run("press Skip", "wait 1", "show"));

        Session.Run("press Skip", "wait 1");
        Assert.True(UserSession.Instance.GameState.storyViewed);
    }

    [Fact]
    public void AfterTheLastStoryLevelTheMenuPlaysTheEndingOnce()
    {
        StartAtMenu();
        // gameFinished makes the Menu scene play the ending. Three steps let it start, and the
        // flag is cleared so it plays only once.
        StoryController.gameFinished = true;

        Assert.Contains("Slideshow/Text: The village is safe again.", Session.Run(() => { Application.LoadLevel("Menu"); EngineLoop.Step(); EngineLoop.Step(); EngineLoop.Step(); }) + Session.Run("show"));
        Assert.False(StoryController.gameFinished);
    }
}
