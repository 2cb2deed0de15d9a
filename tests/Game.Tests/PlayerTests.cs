/*
 * Plays short rounds of the "Story 1" level to check player actions and their side effects:
 * swipes, taps, jumps, dodges, damage, bullet time, healing, the super move and the combo levels,
 * plus the raw tap, double tap and swipe logic of InputManager. StartRound and WaitForVisibleEnemy
 * set up most tests. Input goes through Session command strings or direct injected touches, and
 * results are read from GameplayEventRecorder counts, achievement progress, the score tracker and
 * player state. Several tests use reflection or change shared parameters, so the order of set-up
 * and waits matters.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Event = GameplayEventRecorder.EventType;

public class PlayerTests
{
    static GameManager Manager { get { return Session.Manager; } }

    /// <summary>
    /// Every round test waits 3.5 s after StartLevel before it acts on the player; 100 extra life
    /// keeps the player from dying unless a test asks for 0.
    /// </summary>
    static Player StartRound(float extraLife = 100f)
    {
        Session.StartLevel("Story 1", extraLife);
        Session.Run("wait 3.5");
        return Manager.Player;
    }

    static Enemy WaitForVisibleEnemy()
    {
        // Until's result is ignored; if no enemy is visible after 10 s, First throws.
        Session.Until(() => Manager.Enemies.Any(e => e.IsVisible), 10f);
        return Manager.Enemies.First(e => e.IsVisible);
    }

    static double Progress(string achievement)
    {
        Achievements.AchievementProgress progress = Achievements.Instance[achievement];
        // An achievement with no progress record counts as 0.
        return progress == null ? 0 : progress.progress;
    }

    [Fact]
    public void ASwipeAtAnEnemyKillsItForScoreCoinsAndAchievementProgress()
    {
        Player player = StartRound();
        Enemy enemy = WaitForVisibleEnemy();
        int coins = UserSession.Instance.GameState.coins;
        int score = Manager.ScoreTracker.Score;
        double kills = Progress("KN");

        // Aims 1.5 units above the enemy's position.
        Session.SwipeTowards(enemy.cachedTransform.position + Vector3.up * 1.5f);
        Session.Run("wait 2");

        Assert.True(enemy == null);
        Assert.Equal(1, GameplayEventRecorder.Instance[Event.KillEnemy]);
        Assert.Equal(1, GameplayEventRecorder.Instance[Event.FireShuriken]);
        Assert.True(UserSession.Instance.GameState.coins > coins);
        // One kill adds exactly one to the "KN" progress.
        Assert.Equal(kills + 1, Progress("KN"));
        Assert.True(Manager.ScoreTracker.Score - score >= 100 + 20);
    }

    [Fact]
    public void ATapAboveJumpsTwiceAtMostAndADoubleTapBelowDodges()
    {
        Player player = StartRound();
        Session.Calm();

        // A tap high on the screen starts a jump, lifting the player above the ground height of
        // -5.
        Session.Run("tap 480 500", "wait 0.05");
        Assert.True(player.StateMachine.IsInState(Player.State.Jumping));
        Assert.True(player.transform.position.y > -5f);
        // Three taps spaced 3 s apart are recorded as only two jumps, and after 6 s the player is
        // back at y = -5 to three decimals.
        Session.Run("wait 3", "tap 480 500", "wait 3", "tap 480 500", "wait 6");
        Assert.Equal(2, GameplayEventRecorder.Instance[Event.PerformJump]);
        Assert.Equal(-5f, player.transform.position.y, 3);

        float x = player.transform.position.x;
        // Two quick taps low on the screen form a double tap. This starts a dodge, records one
        // Strafe and one Dodge, moves the player in x, and ends in Idle.
        Session.Run("tap 200 100", "tap 200 100", "wait 0.05");
        Assert.True(player.StateMachine.IsInState(Player.State.Dodging));
        Session.Run("wait 2");
        Assert.Equal(1, GameplayEventRecorder.Instance[Event.Strafe]);
        Assert.Equal(1, GameplayEventRecorder.Instance[Event.Dodge]);
        Assert.NotEqual(x, player.transform.position.x);
        Assert.True(player.StateMachine.IsInState(Player.State.Idle));
    }

    [Fact]
    public void TheJumpUpgradeAllowsAThirdJump()
    {
        Session.StartLevel("Story 1", 100f);
        // The extra jump is set and saved after StartLevel and before the wait, and with it the
        // same tap spacing gives three jumps.
        GameParameters.Instance.inParameters.extraJump = 1;
        UserSession.Instance.Save();
        Session.Run("wait 3.5");
        Session.Calm();
        Session.Run("tap 480 500", "wait 3", "tap 480 500", "wait 3", "tap 480 500", "wait 0.1");

        Assert.Equal(3, GameplayEventRecorder.Instance[Event.PerformJump]);
    }

    [Fact]
    public void TheSelectedCharactersPresetApplies()
    {
        Session.StartLevel("Story 1");
        // With character 3 the round gets max life 5, the robot flag, a fire rate of 0.1 / 1.2 and
        // a Robo clone in the scene; no extra life is passed here.
        GameParameters.Instance.inParameters.selectedPlayer = 3;
        UserSession.Instance.Save();
        Session.Run("wait 3.5");
        Player player = Manager.Player;

        Assert.Equal(5f, player.maxLife);
        Assert.True(player.robot);
        Assert.Equal(0.1f / 1.2f, player.fireRate, 4);
        Assert.NotNull(GameObject.Find("Robo(Clone)"));
    }

    [Fact]
    public void AnEnemyShurikenCostsALifeBlockMakesThePlayerInvincibleAndTheLastOneKills()
    {
        // With no extra life the player has 3 life blocks. hit launches an enemy shuriken from 1
        // up and 1 behind the player at 100 units/s.
        Player player = StartRound(extraLife: 0f);
        WaitForVisibleEnemy();
        Session.Calm();
        Func<int> blocks = () => Manager.InGameHUD.uiLifeBlock.lifeBlocks.Count(b => b.enabled);
        Action hit = () =>
        {
            var shuriken = (Shuriken)UnityEngine.Object.Instantiate(Manager.AoMgr.GetEnemyShurikenPrefab(Shuriken.ShurikenType.Normal), player.transform.position + Vector3.up + Vector3.back, Quaternion.identity);
            shuriken.Init(Manager, 0);
            shuriken.rigidbody.velocity = Vector3.forward * 100f;
        };
        Assert.Equal(3, blocks());

        Session.Run(() => hit());
        Session.Run("wait 0.1");
        Assert.Equal(2f, player.currentLife);
        Assert.Equal(2, blocks());
        Assert.True(player.invincible);
        // A second hit during invincibility leaves life at 2.
        Session.Run(() => hit());
        Session.Run("wait 0.1");
        Assert.Equal(2f, player.currentLife);

        Session.Run("wait 3.5");
        Assert.False(player.invincible);
        // After 3.5 s invincibility has ended; each hit then costs a block, the last one brings
        // life to 0 and disables the player, and the lose message shows 3 s later.
        Session.Run(() => hit());
        Session.Run("wait 3.5");
        Session.Run(() => hit());
        Session.Run("wait 0.1");
        Assert.Equal(0f, player.currentLife);
        Assert.True(player.StateMachine.IsInState(Player.State.Disabled));
        Assert.Contains("End Message/Lose/Text: You lose", Session.Run("wait 3", "show"));
    }

    [Fact]
    public void ATeammatesThrowMakesAnEnemyThrowAtOnceButItsSynchronizedThrowWarnsNoOne()
    {
        StartRound();
        Assert.True(Session.Until(() => Manager.Enemies.Count(e => e.IsVisible) >= 2, 20f));
        // Setting MaxEnemyNum to 0 stops new enemies, so the enemies array stays the full set.
        Manager.MaxEnemyNum = 0;
        Enemy[] enemies = Manager.Enemies.ToArray();
        var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
        Session.Run(() =>
        {
            foreach (Enemy enemy in enemies)
            {
                // The private syncronization is set by reflection. With attackRate 100 and no
                // special attacks, the enemies stay quiet until they are prompted.
                typeof(Enemy).GetField("syncronization", flags).SetValue(enemy, 1f);
                enemy.attackRate = 100f;
                enemy.SpecialAttackRate = 0f;
                enemy.ResetLastAction();
            }
        });
        // An attack that was running sets its own wait when it ends, so the waits are reset once no enemy is in one.
        var inAttack = typeof(Enemy).GetField("_inAttack", flags);
        Assert.True(Session.Until(() => enemies.All(e => !(bool)inAttack.GetValue(e)), 10f, interval: 0.05f));
        Session.Run(() => { foreach (Enemy enemy in enemies) enemy.ResetLastAction(); });
        // The 4 s wait lets any stray throws happen before the baseline count is taken.
        Session.Run("wait 4");
        int throws = GameplayEventRecorder.Instance[Event.EnemyThrowShuriken];

        Session.Run(() => enemies.First(e => e.IsVisible).OnTeamMateAttack());
        Session.Run("wait 4");
        // Exactly one more throw shows that the prompted enemy threw and that its synchronized
        // throw set off no other enemy.
        Assert.Equal(throws + 1, GameplayEventRecorder.Instance[Event.EnemyThrowShuriken]);
    }

    [Fact]
    public void ShurikensPassingCloseByGiveDodgeScoreAndBulletTime()
    {
        Player player = StartRound();
        WaitForVisibleEnemy();
        Session.Calm();
        double evaded = Progress("EV"), bulletTimes = Progress("TB");
        int score = Manager.ScoreTracker.Score;

        Session.Run(() =>
        {
            // Three enemy shurikens at x offsets -2, 2 and 2.5, 6 units behind and 1 up, move
            // forward at 6 units/s, so they pass beside the player within about a second.
            foreach (float x in new[] { -2f, 2f, 2.5f })
            {
                var shuriken = (Shuriken)UnityEngine.Object.Instantiate(Manager.AoMgr.GetEnemyShurikenPrefab(Shuriken.ShurikenType.Normal), player.transform.position + new Vector3(x, 1f, -6f), Quaternion.identity);
                shuriken.Init(Manager, 0);
                shuriken.rigidbody.velocity = Vector3.forward * 6f;
            }
        });
        Session.Run("wait 1");
        // Bullet time shows as a time scale below 1 while the shurikens pass.
        Assert.True(Time.timeScale < 1f);
        Session.Run("wait 4");

        // Life is still 3 plus the 100 extra, so no shuriken hit. Each counts as an evasion, the
        // three trigger bullet time once, and they score at least 20 each.
        Assert.Equal(3f, player.currentLife - 100f);
        Assert.Equal(evaded + 3, Progress("EV"));
        Assert.Equal(bulletTimes + 1, Progress("TB"));
        Assert.True(Manager.ScoreTracker.Score - score >= 3 * 20);
    }

    [Fact]
    public void RamenThrownByAnEnemyHealsThePlayer()
    {
        Player player = StartRound(extraLife: 0f);
        Enemy enemy = WaitForVisibleEnemy();
        // Life is set to 1 so that healing is visible. The loops wait up to 4 s for the ramen
        // throw and then up to 20 s for health to be gained.
        player.currentLife = 1f;

        enemy.ThrowRamen();
        for (int i = 0; i < 40 && GameplayEventRecorder.Instance[Event.EnemyThrowRamen] == 0; i++) Session.Run("wait 0.1");
        Session.Calm();
        for (int i = 0; i < 80 && GameplayEventRecorder.Instance[Event.GainHealth] == 0; i++) Session.Run("wait 0.25");

        Assert.Equal(1, GameplayEventRecorder.Instance[Event.EnemyThrowRamen]);
        Assert.True(player.currentLife >= 2f);
    }

    [Fact]
    public void ASwipeDownWithAFullGaugeKillsEveryEnemyAndLeavesThePlayerInvincible()
    {
        Player player = StartRound();
        WaitForVisibleEnemy();
        int enemies = Manager.Enemies.Count;
        // A full gauge and a downward swipe from (480, 500) to (480, 150) start the Special state,
        // during which the camera culls everything.
        player.SuperMoveGauge = 1f;

        Session.Run("swipe 480 500 480 150", "wait 0.1");
        Assert.True(player.StateMachine.IsInState(Player.State.Special));
        Assert.Equal(0, Manager.camera.cullingMask);
        Session.Run("wait 2");

        // Every enemy present at the start is killed, the culling mask is restored, the player is
        // invincible and the gauge is spent.
        Assert.Equal(enemies, GameplayEventRecorder.Instance[Event.KillEnemy]);
        Assert.NotEqual(0, Manager.camera.cullingMask);
        Assert.True(player.invincible);
        Assert.Equal(0f, player.SuperMoveGauge, 1);
    }

    [Fact]
    public void TheComboMultiplierRisesWithItsLevelsAndStopsAtTheLast()
    {
        StartRound();
        ScoreCombo combo = Manager.ScoreCombo;

        // 4 points keep multiplier 1 and the fifth raises it to 2, so the first level starts at 5.
        // Adding 100 reaches 4, and another 100 stays at level 2, the last one.
        combo.AddComboGauge(4);
        Assert.Equal(1, combo.Multiplier.bonusMultiplier);
        combo.AddComboGauge(1);
        Assert.Equal(2, combo.Multiplier.bonusMultiplier);
        combo.AddComboGauge(100);
        Assert.Equal(4, combo.Multiplier.bonusMultiplier);
        combo.AddComboGauge(100);
        Assert.Equal(2, combo.CurrentLevel);
        combo.ResetCombo();
        Assert.Equal(1, combo.Multiplier.bonusMultiplier);
    }

    [Fact]
    public void InputTellsTapsDoubleTapsAndSwipesApartByDistanceAndTime()
    {
        Session.Start();
        EngineLoop.Run(1f);
        // This manager has no packet manager and reacts only to the injected touches. Each touch
        // is injected, polled and stepped in that order, and appends what was recognised.
        var input = new InputManager();
        string seen = "";
        Action<Vector2, TouchPhase> touch = (pos, phase) =>
        {
            EngineLoop.Touch(pos, phase);
            input.UpdateTouchControls(s => seen += "swipe ", t => seen += t.isDoubleTap ? "double " : "tap ");
            EngineLoop.Step();
        };

        // Moving 20 px still counts as a tap, and an immediate second tap at the same point is a
        // double tap.
        touch(new Vector2(100, 100), TouchPhase.Began);
        touch(new Vector2(120, 100), TouchPhase.Ended);
        touch(new Vector2(100, 100), TouchPhase.Began);
        touch(new Vector2(100, 100), TouchPhase.Ended);
        // The 1 s gap keeps the next tap from pairing into a double tap.
        EngineLoop.Run(1f);
        touch(new Vector2(100, 100), TouchPhase.Began);
        touch(new Vector2(100, 100), TouchPhase.Ended);
        touch(new Vector2(100, 100), TouchPhase.Began);
        // Moving 60 px between press and release counts as a swipe.
        touch(new Vector2(100, 160), TouchPhase.Ended);
        // A cancelled touch leaves nothing behind for the next one.
        touch(new Vector2(100, 100), TouchPhase.Began);
        touch(new Vector2(100, 100), TouchPhase.Canceled);
        EngineLoop.Run(1f);
        touch(new Vector2(400, 100), TouchPhase.Began);
        touch(new Vector2(400, 100), TouchPhase.Ended);

        Assert.Equal("tap double tap swipe tap ", seen);
    }
}
