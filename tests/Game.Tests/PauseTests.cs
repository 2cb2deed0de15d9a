/*
 * Checks the in-round pause menu, going to the background, and the second-life offers that follow
 * a death. Each test starts a level through Session.StartLevel, and those meant to survive get 100
 * extra life so stray hits cannot end the round. They then wait about 4 seconds for play to begin.
 * Die brings the player to a known state before the kill: it waits for enemies, calms the level,
 * waits out invincibility, then deals 1 damage to a single remaining life.
 */
using UnityEngine;
using Xunit;

public class PauseTests
{
    /// <summary>
    /// Looked up on each use, so it follows a level that has been reloaded.
    /// </summary>
    static GameManager Manager { get { return Session.Manager; } }

    /// <summary>Takes the player's last life as an enemy shuriken would.</summary>
    static void Die()
    {
        Player player = Manager.Player;
        // Session.Until gives up after 30 seconds without failing, so Die goes on even if no enemy
        // type appears.
        Session.Until(() => Manager.GeneratedEnemyTypes.Count > 0);
        // No enemy hit may leave the player invincible when the last life is taken.
        Session.Calm();
        Session.Until(() => !player.invincible);
        // With currentLife forced to 1, one shuriken hit of 1 empties it. The 1.5 second wait lets
        // the death reach the second-life prompt the tests then read.
        Session.Run(() => { player.currentLife = 1f; player.Damage(player.transform.position, 1f, Player.WeaponType.Shruiken, 1f); });
        Session.Run("wait 1.5");
    }

    [Fact]
    public void PauseStopsTheRoundAndResumeCountsDownOnRealTime()
    {
        Session.StartLevel("Story 1", extraLife: 100f);
        Session.Run("wait 4");

        string paused = Session.Run("press Pause", "show");
        Assert.Contains("Pause Menu/Content/Hint/Label: hint [FFFF00]on[-]", paused);
        // A timeScale of 0 freezes game time, so gameTime must be unchanged after the 2 second
        // wait that follows Resume.
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Manager.GameFlow.StateMachine.IsInState(GameFlow.States.Pause));
        float time = Manager.GameFlow.gameTime;

        Session.Run("press Sound", "press Hint", "press Resume", "wait 2");
        Assert.Equal(time, Manager.GameFlow.gameTime);
        Assert.False(AudioOption.soundOn);
        Assert.False(UserSession.Instance.GameState.hintOn);
        // Resume holds play for a while: at 2 seconds the round is still frozen, and by 3.1
        // seconds it is back in InGame with timeScale 1.
        Session.Run("wait 1.1");
        Assert.True(Manager.GameFlow.StateMachine.IsInState(GameFlow.States.InGame));
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Manager.GameFlow.gameTime > time);
        // soundOn is static and outlives this test, so it is turned back on for the tests that
        // follow.
        AudioOption.soundOn = true;
    }

    [Fact]
    public void GoingToTheBackgroundPausesARunningRoundAndQuitCountsALoss()
    {
        Session.StartLevel("Chaos 1", extraLife: 100f);
        Session.Run("wait 4");

        // Calls the engine's pause hook with true, as when the app goes to the background.
        Session.Run(() => EngineLoop.ApplicationPause(true));
        Assert.True(Manager.GameFlow.Paused);
        Assert.Contains("Pause Menu/Content/Quit/Label: Quit", Session.Run("show"));

        Session.Run("press Quit", "press Yes", "wait 3");
        Assert.Equal("Menu", PreloaderController.sceneToLoad);
        // A quit from the pause menu still counts as one game played, and as a loss.
        Assert.Equal(1, UserSession.Instance.GameState.Statistics.numOfGame);
        Assert.False(GameParameters.Instance.outParameters.win);
    }

    [Fact]
    public void AStoredRestartGivesASecondChanceWithFullLife()
    {
        Session.StartLevel("Chaos 1");
        // Set after the level load and then saved, so the death finds one stored restart.
        GameParameters.Instance.inParameters.numOfRestart = 1;
        UserSession.Instance.Save();
        Session.Run("wait 4");
        Die();

        Assert.Contains("Container/Message: Use one of your 1 second lives?", Session.Run("show"));
        Session.Run("press Yes", "wait 0.5");

        Player player = Manager.Player;
        // The second life restores 3 life and a spell of invincibility, and uses up the stored
        // restart, taking it from 1 to 0.
        Assert.Equal(3f, player.currentLife);
        Assert.True(player.invincible);
        Assert.Equal(0, GameParameters.Instance.inParameters.numOfRestart);
        Assert.True(Manager.GameFlow.StateMachine.IsInState(GameFlow.States.InGame));
    }

    [Fact]
    public void WithoutRestartsASecondLifeCanBeBoughtWithCoins()
    {
        Session.StartLevel("Chaos 1", coins: 500);
        Session.Run("wait 4");
        Die();

        Assert.Contains("Container/Message: You have 500 coins. Buy a second life for 200 coins?", Session.Run("show"));
        Session.Run("press Yes", "wait 0.5");

        // 500 coins less the 200 price leaves 300.
        Assert.Equal(300, UserSession.Instance.GameState.coins);
        Assert.Equal(3f, Manager.Player.currentLife);
        Assert.True(Manager.GameFlow.StateMachine.IsInState(GameFlow.States.InGame));
    }

    [Fact]
    public void WithoutCoinsTheSecondLifeOfferAnswersUnpaidAndTheRoundIsLost()
    {
        // Start clears the second-life product details and StartLevel calls Start, so this test
        // loads the level from the menu, which fills the details in.
        Session.Start();
        Session.Run("wait 6");
        Assert.NotNull(DeathSecondLifePurchase.secondLifeSkuInfo);
        LevelSelectController.lastLevelName = "Chaos 1";
        Session.Run(() => Application.LoadLevel("Chaos 1"));
        Session.Run("wait 4");
        Die();

        Assert.Contains("Container/Message: Buy 3 second lives for $0.99?", Session.Run("show"));
        // The purchase is answered as unpaid, so pressing Yes ends the round as lost and adds no
        // restarts.
        string lost = Session.Run("press Yes", "wait 3", "show");

        Assert.Contains("End Message/Lose/Text: You lose", lost);
        Assert.Equal(0, GameParameters.Instance.inParameters.numOfRestart);
    }
}
