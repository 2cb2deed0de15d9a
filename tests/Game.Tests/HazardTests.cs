/*
 * Drives each environmental hazard in a live round and checks that it reaches the player, along
 * with the treasure chest, bonus, bird spawn, defensive object and Area geometry rules. Start<T>
 * enables only the spawner under test; then Session.Until polls the world until the hazard records
 * a trap hit on GameplayEventRecorder, sometimes moving the player onto the hazard on each poll.
 * The rule checks read private members by reflection and use fixed Session.Run waits, so their
 * timings are part of what they assert.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Event = GameplayEventRecorder.EventType;
using Object = UnityEngine.Object;

public class HazardTests
{
    static GameManager Manager { get { return Session.Manager; } }

    /// <summary>
    /// Starts a round of a level that has the hazard, with no enemies about, then sets the spawner of type T going at the
    /// given stage values and stops the others.
    /// </summary>
    static T Start<T>(LevelDefinition.LevelParameters parameters, string level) where T : GameManagable
    {
        Session.StartLevel(level, extraLife: 100f);
        Session.Run("wait 3.5");
        Session.Calm();
        // Every GameManagable gets a timeline step at time 1; those that are not T get empty
        // parameters, which is how the others are stopped.
        foreach (GameManagable spawner in Object.FindObjectsOfType(typeof(GameManagable)))
            spawner.ProcessEventTimeline(spawner is T ? parameters : new LevelDefinition.LevelParameters(), 1f);
        // Returns the first T found, and the tests treat it as the only one.
        return (T)Object.FindObjectOfType(typeof(T));
    }

    /// <summary>
    /// Used as the Session.Until condition in the hazard tests: true once any environment trap hit
    /// has been counted.
    /// </summary>
    static bool Trapped() { return GameplayEventRecorder.Instance[Event.HitByEnviromentTrap] > 0; }

    /// <summary>
    /// Moves the player only in x and z and keeps the current height, so the player is not lifted
    /// off or sunk into the ground.
    /// </summary>
    static void MovePlayerTo(Vector3 position)
    {
        Transform player = Manager.Player.transform;
        player.position = new Vector3(position.x, player.position.y, position.z);
    }

    [Fact]
    public void ParasailingNinjasDropBombsThatBlowUpBesideThePlayer()
    {
        // Each hazard test gives its spawner a rate and a count, picks a level that has the
        // hazard, and then waits for the hazard to show up and for a trap hit.
        Start<BombSpawner>(new LevelDefinition.LevelParameters { airBombRate = 0.5f, airBombCount = 1 }, "Chaos 6");
        Assert.True(Session.Until(() => Object.FindObjectOfType(typeof(ParasailingNinja)) != null));
        Assert.True(Session.Until(Trapped));
        // A trap hit also costs life; the 100 extra life from Start keeps the round going.
        Assert.True(Manager.Player.currentLife < Manager.Player.maxLife);
    }

    [Fact]
    public void BirdsDropOnThePlayerAsTheyFlyOver()
    {
        Start<BirdSpawner>(new LevelDefinition.LevelParameters { birdRate = 1f, pooCount = 1 }, "Chaos 4");
        Assert.True(Session.Until(() => Object.FindObjectOfType(typeof(Bird)) != null));
        Assert.True(Session.Until(() => Object.FindObjectOfType(typeof(PooEffect)) != null));
        // The poo effect is parented to the player's transform, so it moves along with the player.
        Assert.Equal(Manager.Player.transform, ((PooEffect)Object.FindObjectOfType(typeof(PooEffect))).transform.parent);
    }

    [Fact]
    public void AMonkeysBananaTripsThePlayer()
    {
        Start<MonkeySpawner>(new LevelDefinition.LevelParameters { monkeyRate = 0.5f }, "Chaos 5");
        // Until gets a 30 s limit and an action that keeps moving the player onto the latest
        // banana clone, because the player does not walk there alone.
        Assert.True(Session.Until(Trapped, 30f, () =>
        {
            GameObject banana = GameObject.Find("Banana(Clone)");
            if (banana != null) MovePlayerTo(banana.transform.position);
        }));
        // Being tripped leaves the player in the Fell state, not just hurt.
        Assert.True(Manager.Player.StateMachine.IsInState(Player.State.Fell));
    }

    [Fact]
    public void ASnakeBitesThePlayerOnItsWayAcross()
    {
        Start<SnakeSpawner>(new LevelDefinition.LevelParameters { snakeRate = 0.5f, snakeCount = 1 }, "Chaos 7");
        Assert.True(Session.Until(Trapped));
        // With snakeCount 1 the bite is counted exactly once.
        Assert.Equal(1, GameplayEventRecorder.Instance[Event.HitByEnviromentTrap]);
    }

    [Fact]
    public void AKangarooPunchesThePlayerWhoComesNear()
    {
        Start<KangarooSpawner>(new LevelDefinition.LevelParameters { kangarooRate = 0.5f, kangarooCount = 1 }, "Chaos 8");
        Kangaroo kangaroo = null;
        Assert.True(Session.Until(Trapped, 30f, () =>
        {
            // The kangaroo is picked once, as the first one whose child renderer is enabled, and
            // ?? then keeps that choice on later polls.
            kangaroo = kangaroo ?? (Kangaroo)Object.FindObjectsOfType(typeof(Kangaroo)).FirstOrDefault(k => ((Kangaroo)k).GetComponentInChildren<Renderer>().enabled);
            if (kangaroo != null) MovePlayerTo(kangaroo.transform.position);
        }));
    }

    [Fact]
    public void SpikeTrapsUnderThePlayerHurtWhenTheySpringOut()
    {
        Start<SpikeSpawner>(new LevelDefinition.LevelParameters { spikeTrapRate = 0.5f, spikeCount = 3 }, "Chaos 4");
        Assert.True(Session.Until(Trapped));
        // At least one spike must have left Idle, which ties the hit to a spike springing out.
        Assert.Contains(Object.FindObjectsOfType(typeof(Spike)).Cast<Spike>(), s => s.SpikeStatus != Spike.Status.Idle);
    }

    [Fact]
    public void ASnowBallRollsIntoThePlayer()
    {
        Start<SnowBallSpawner>(new LevelDefinition.LevelParameters { snowBallRate = 0.5f, snowBallCount = 1 }, "Chaos 8");
        Assert.True(Session.Until(Trapped));
    }

    [Fact]
    public void ARoofFallsOnThePlayer()
    {
        Start<FallingRoofSpawner>(new LevelDefinition.LevelParameters { fallingRoofRate = 0.5f, fallingRoofCount = 1 }, "Chaos 6");
        Assert.True(Session.Until(Trapped));
    }

    [Fact]
    public void ATreasureChestHitByAShurikenOpensAndItsBonusFliesToThePlayer()
    {
        var chests = Start<TreasureChestSpawner>(new LevelDefinition.LevelParameters(), "Chaos 1");
        // 32 s is allowed for a chest to spawn and land with default parameters; Single also
        // requires exactly one chest.
        Session.Run("wait 32");
        TreasureChest chest = chests.Chests.Single();
        Assert.True(chest.HasLanded);
        int coins = UserSession.Instance.GameState.coins;

        Session.Run(() =>
        {
            // A player shuriken is created one unit above the landed chest, inside a Session.Run
            // action.
            var shuriken = (Shuriken)Object.Instantiate(Manager.AoMgr.GetShurikenPrefab(Shuriken.ShurikenType.Normal), chest.transform.position + Vector3.up, Quaternion.identity);
            shuriken.Init(Manager);
        });
        Session.Run("wait 0.5");

        // Unity's == against null is true for destroyed objects, so this checks that the chest was
        // destroyed.
        Assert.True(chest == null);
        Assert.Equal(1, GameplayEventRecorder.Instance[Event.OpenChest]);
        BonusItem item = (BonusItem)Object.FindObjectOfType(typeof(BonusItem));
        // While the bonus item is parented to BonusItem.targetTransform it is flying to the
        // player.
        Assert.Equal(BonusItem.targetTransform, item.transform.parent);
        Session.Run("wait 1.5");
        // Any one of four effects is accepted, so the test does not depend on which bonus the
        // chest held.
        Assert.True(Enemy.coinMultiply == 2 || ScoreTracker.scoreMultiply == 2 || Manager.Player.invincible || GameParameters.Instance.inParameters.numOfRestart == 1);
    }

    [Fact]
    public void AChestLastsItsLifeTimeFromLandingNotFromItsFirstBounce()
    {
        var chests = Start<TreasureChestSpawner>(new LevelDefinition.LevelParameters(), "Chaos 1");
        // Waits up to 40 s for the first chest, then steps in 0.05 s until it reports landing, so
        // the timing below starts close to the landing.
        Assert.True(Session.Until(() => chests.Chests.Count > 0, 40f));
        TreasureChest chest = chests.Chests[0];
        while (!chest.HasLanded) Session.Run("wait 0.05");

        // The chest still exists 7.7 s after landing and is gone by 8.3 s, so its life ends
        // between those times, counted from landing.
        Session.Run("wait 7.7");
        Assert.False(chest == null);
        Session.Run("wait 0.6");
        Assert.True(chest == null);
    }

    [Fact]
    public void ABonusLastingExactlyOneSecondGoesWhenItEnds()
    {
        Start<TreasureChestSpawner>(new LevelDefinition.LevelParameters(), "Chaos 1");
        var item = (BonusItem)Object.Instantiate(Manager.AoMgr.GetBonusItemPrefab(BonusItem.BonusType.DoubleScore), Vector3.zero, Quaternion.identity);
        // The private effectLength is set to 1 s by reflection before Init, so Init sees the
        // shortened length.
        typeof(BonusItem).GetField("effectLength", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(item, 1f);
        item.Init(Manager);

        Session.Run("wait 4");

        Assert.True(item == null);
        // After the DoubleScore effect ends, the score multiplier is back to 1.
        Assert.Equal(1, ScoreTracker.scoreMultiply);
    }

    [Fact]
    public void BirdsFromEitherSideStartOffScreen()
    {
        var birds = Start<BirdSpawner>(new LevelDefinition.LevelParameters(), "Chaos 4");
        // Reads the private LeftPos or RightPos property by reflection, projects it with the main
        // camera, and returns its screen x.
        Func<string, float> screenX = side => Camera.main.WorldToScreenPoint((Vector3)typeof(BirdSpawner)
            .GetProperty(side, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(birds)).x;

        // Left spawns sit half a screen past the left edge, at -0.5 × width, and right spawns half
        // a screen past the right edge, at 1.5 × width, both rounded to whole pixels.
        Assert.Equal(-Screen.width * 0.5f, screenX("LeftPos"), 0);
        Assert.Equal(Screen.width * 1.5f, screenX("RightPos"), 0);
    }

    [Fact]
    public void APlacedBambooStandsBesideThePlayerAndGoesAfterItsLastContact()
    {
        var placer = Start<DefensiveObjectPlacer>(new LevelDefinition.LevelParameters(), "Chaos 1");
        placer.PlaceDefensiveObject(DefensiveObject.Type.Bamboo, Manager.Player.transform);
        var bamboo = (DefensiveObject)Object.FindObjectOfType(typeof(DefensiveObject));
        // The bamboo stands 5 units along +x from the player.
        Assert.Equal(Manager.Player.transform.position + new Vector3(5f, 0f, 0f), bamboo.transform.position);

        // Three enemy shurikens are fired 0.5 s apart from 2 up and 2 behind the bamboo at 30
        // units/s; the bamboo is gone after the third.
        for (int i = 0; i < 3; i++)
        {
            Session.Run(() =>
            {
                var shuriken = (Shuriken)Object.Instantiate(Manager.AoMgr.GetEnemyShurikenPrefab(Shuriken.ShurikenType.Normal), bamboo.transform.position + Vector3.up * 2 + Vector3.back * 2, Quaternion.identity);
                shuriken.Init(Manager, 0);
                shuriken.rigidbody.velocity = Vector3.forward * 30f;
            });
            Session.Run("wait 0.5");
        }
        Assert.True(bamboo == null);

        placer.PlaceDefensiveObject(DefensiveObject.Type.Bamboo, Manager.Player.transform);
        // A new bamboo must be removed within 0.1 s of a lost round.
        Session.Run(() => Manager.GameFlow.StateMachine.Fire(GameFlow.Trigger.FinishLose));
        Session.Run("wait 0.1");
        Assert.Null(Object.FindObjectOfType(typeof(DefensiveObject)));
    }

    [Fact]
    public void AnAreaHoldsPointsOfItsTurnedBoxAndPicksNoneInAnExcludedOne()
    {
        // A box centred at (10, 0, 0) of size 8 × 2 × 2, turned 90° about y, puts its long side
        // along world z. So z = 3 is inside its half-length of 4, while x = 13 is outside its
        // half-width of 1.
        var turned = new Area { rotation = new Vector3(0f, 90f, 0f), bounds = new Bounds(new Vector3(10f, 0f, 0f), new Vector3(8f, 2f, 2f)) };
        Assert.True(turned.Contains(new Vector3(10f, 0f, 3f)));
        Assert.False(turned.Contains(new Vector3(13f, 0f, 0f)));

        var area = new Area { bounds = new Bounds(Vector3.zero, new Vector3(20f, 2f, 20f)) };
        var excluded = new Bounds(new Vector3(5f, 0f, 5f), new Vector3(6f, 2f, 6f));
        // None of 200 random picks may land strictly inside the excluded 6 × 6 box around (5, 5),
        // that is with |dx| < 3 and |dz| < 3.
        for (int i = 0; i < 200; i++)
        {
            Vector3 point = area.GetRandomXZ(new[] { excluded });
            Assert.False(Mathf.Abs(point.x - 5f) < 3f && Mathf.Abs(point.z - 5f) < 3f, point.ToString());
        }
    }
}
