/*
 * Plays the tutorial end to end with typed taps and swipes, and checks the tutorial hud, hints and
 * queued swipes in a Story level. The tutorial is a chain of message panels named by screen
 * position. Next waits for a panel's Continue button and presses it, so the order of Next calls
 * must match the order the tutorial shows its panels. Between panels the test performs each move
 * and reads counts from GameplayEventRecorder. Until and AttackUntil wrap Session.Until so that a
 * timeout fails the test and prints the scene.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Event = GameplayEventRecorder.EventType;

public class TutorialTests
{
    static GameManager Manager { get { return Session.Manager; } }

    /// <summary>Waits for the panel's Next button and presses it.</summary>
    static void Next(string panel)
    {
        // Polls every 0.1 seconds, up to 600 times, which is 60 seconds, for the button to appear.
        for (int i = 0; i < 600 && GameObject.Find(panel + " Message/Continue") == null; i++) Session.Run("wait 0.1");
        string pressed = Session.Run("press " + panel + " Message/Continue", "wait 0.6");
        // When the button is absent the host prints nothing to press, and the failure message then
        // carries the scene.
        Assert.True(!pressed.Contains("nothing to press"), panel + ": " + Session.Run("show"));
    }

    static void Until(Func<bool> done, Action step, float seconds = 60f)
    {
        // Steps every half second and turns a timeout into a failing assert that shows the scene.
        Assert.True(Session.Until(done, seconds, step, 0.5f), Session.Run("show"));
    }

    /// <summary>Swipes at a visible enemy every half second until done holds.</summary>
    static void AttackUntil(Func<bool> done)
    {
        Until(done, () =>
        {
            Enemy enemy = Manager.Enemies.FirstOrDefault(e => e.IsVisible);
            // Aims 1.5 units above the enemy. With no visible enemy the step does nothing, and the
            // wait still runs.
            if (enemy != null) Session.SwipeTowards(enemy.cachedTransform.position + Vector3.up * 1.5f);
        }, 120f);
    }

    [Fact]
    public void TheTutorialWalksThroughEveryMoveToTheMenusLevelSelect()
    {
        Session.Start();
        UserSession.Instance.Load();
        Session.Run("wait 6", "press Level Select", "wait 4");
        Assert.Equal("Tutorial", Application.loadedLevelName);
        Player player = Manager.Player;
        // Tutorial life is unlimited, so hits taken while practising never end it.
        Assert.True(player.unlimitedLife);

        Next("Centre");
        Next("Centre");
        Next("Top");
        // One tap on each side of the screen, at 100 and 860 across, gives the two strafes counted
        // next.
        Session.Run("tap 100 100", "wait 1", "tap 860 100", "wait 1");
        Assert.Equal(2, GameplayEventRecorder.Instance[Event.Strafe]);
        Next("Top");

        Next("Centre");
        Next("Top");
        // Two quick taps on one side make a dodge, one dodge each way.
        Session.Run("tap 100 100", "tap 100 100", "wait 1.5", "tap 860 100", "tap 860 100", "wait 1.5");
        Assert.Equal(2, GameplayEventRecorder.Instance[Event.Dodge]);
        Next("Top");

        // The dodge tests: shurikens that never land, so their clock runs out.
        player.invincible = true;
        Next("Centre");
        Next("Bottom");

        Next("Centre");
        Next("Bottom");
        // Three low taps, each followed by 6 seconds.
        for (int i = 0; i < 3; i++) Session.Run("tap 480 600", "wait 6");
        Next("Bottom");
        Next("Centre");
        Next("Bottom");
        // Only second-level jumps with a time above 0 are counted, and there must be three.
        for (int i = 0; i < 3; i++) Session.Run("tap 480 600", "wait 3", "tap 480 600", "wait 8");
        Assert.Equal(3, GameplayEventRecorder.Instance.gameplayEvents.Count(e => e.type == Event.PerformJump && ((Player.JumpInfo)e.param).jumpLevel == 2 && e.time > 0));
        Next("Bottom");

        Next("Centre");
        Next("Bottom");
        Next("Bottom");

        Next("Centre");
        Next("Bottom");
        int kills = GameplayEventRecorder.Instance[Event.KillEnemy];
        // Counted from the kills before this step, so earlier kills do not count toward the 3.
        AttackUntil(() => GameplayEventRecorder.Instance[Event.KillEnemy] >= kills + 3);
        Next("Bottom");

        Next("Centre");
        Next("Bottom");
        // Waits for a full super move gauge and exactly three enemies; the empty step only lets
        // time pass.
        Until(() => player.SuperMoveGauge >= 1f && Manager.Enemies.Count == 3, () => { });
        int before = GameplayEventRecorder.Instance[Event.KillEnemy];
        // An upward swipe from 480, 500 to 480, 150 must kill all three enemies at once.
        Session.Run("swipe 480 500 480 150", "wait 3");
        Assert.Equal(before + 3, GameplayEventRecorder.Instance[Event.KillEnemy]);
        Next("Bottom");

        Next("Centre");
        AttackUntil(() => Session.Run("show").Contains("Centre Message/Label: You've passed your training!"));
        Next("Centre");
        Next("Centre");
        // The last panels lead to the menu, which opens on the game mode panel.
        Session.Run("wait 3");

        Assert.Equal("Menu", Application.loadedLevelName);
        Assert.Contains("Game Mode Panel(Clone)/Container/Title: Choose a game mode", Session.Run("show"));
    }

    [Fact]
    public void AMessageShownBeforeTheLastOnesButtonDelayKeepsItsButtonHidden()
    {
        Session.StartLevel("Story 1", extraLife: 100f);
        var hud = (TutorialHud)UnityEngine.Object.FindObjectOfType(typeof(TutorialHud));
        Session.Run(() =>
        {
            // The second message passes false, and 3 seconds on the button must still be hidden,
            // even though the first message showed one.
            hud.ShowMessage(TutorialHud.MenuPos.Bottom, "First", () => { });
            hud.ShowMessage(TutorialHud.MenuPos.Bottom, "Second", () => { }, false);
        });
        Assert.DoesNotContain("Bottom Message/Continue", Session.Run("wait 3", "show"));
    }

    [Fact]
    public void AQueuedSwipeThrowsAsFastAsAQuickSwipe()
    {
        Session.StartLevel("Story 1", extraLife: 100f);
        Session.Run("wait 3.5");
        // No enemy about, so no hit keeps the player from throwing.
        Session.Calm();
        Player player = Manager.Player;
        // Switches the attack mode, then waits 8 seconds with no enemy about before the swipe.
        player.AttackMode = Player.AttackType.AccuracyBased;
        Session.Run("wait 8");

        Vector3 from = Camera.main.WorldToScreenPoint(player.transform.position);
        // Queues a 300 pixel upward swipe that starts at the player.
        player.QueueSwipe(from, from + Vector3.up * 300f);
        Session.Run("wait 0.05");

        // Calm cleared every other shuriken, so the one with OwnerIndex -1 is this throw, and its
        // speed must be 100 to one decimal place.
        Shuriken shuriken = Manager.Shurikens.Single(s => s.OwnerIndex == -1);
        Assert.Equal(100f, shuriken.rigidbody.velocity.magnitude, 1);
    }

    [Fact]
    public void AHintShowsAfterItsWaitTimeUnlessThePlayerUsedTheMove()
    {
        Session.StartLevel("Story 1", extraLife: 100f);
        Session.Run("wait 12");
        // Without any attack, the swipe hint shows by 12 seconds.
        Assert.Contains("Tutorial Hud/Try: Swipe towards an enemy to attack", Session.Run("show"));

        Session.StartLevel("Story 1", extraLife: 100f);
        Session.Run("wait 3.5");
        // Attacking every 2 seconds for 8 seconds keeps the hint hidden the whole time.
        for (int i = 0; i < 4; i++)
        {
            Enemy enemy = Manager.Enemies.FirstOrDefault(e => e.IsVisible);
            if (enemy != null) Session.SwipeTowards(enemy.cachedTransform.position + Vector3.up * 1.5f);
            Assert.DoesNotContain("Try: Swipe towards an enemy to attack", Session.Run("wait 2", "show"));
        }
    }
}
