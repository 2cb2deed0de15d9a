using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the host does, with its own PlayerPrefs file, and runs the host's typed commands,
/// returning what they print.
/// </summary>
public static class Session
{
    /// <summary>Returns what the start printed.</summary>
    public static string Start(bool keepPrefs = false)
    {
        EngineLoop.Reset();
        // A new run of the app has no product details cached and no achievement progress loaded yet.
        RemoveAdPurchase.removeAdSkuInfo = null;
        DeathSecondLifePurchase.secondLifeSkuInfo = null;
        Achievements.Instance.AchievementsProgress = new System.Collections.Generic.List<Achievements.AchievementProgress>();
        if (!keepPrefs)
        {
            EngineLoop.PrefsPath = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".json");
        }
        return Run(Program.Start);
    }

    public static string Run(params string[] commands)
    {
        return Run(() =>
        {
            foreach (string command in commands)
            {
                Program.Execute(command, Console.Out);
            }
        });
    }

    public static string Run(Action action)
    {
        TextWriter old = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(old);
        }
        return output.ToString();
    }

    /// <summary>Starts the game from a new save that holds the given coins and upgrades.</summary>
    static void StartWithSave(int coins, GameParameters.InParameters parameters)
    {
        Start();
        UserSession.Instance.Load();
        GameParameters.Instance.inParameters = parameters;
        UserSession.Instance.GameState.coins = coins;
        UserSession.Instance.Save();
    }

    /// <summary>Starts from a new save with the given coins and upgrades, and runs through the title to the menu.</summary>
    public static void StartAtMenu(int coins = 0, GameParameters.InParameters parameters = null)
    {
        StartWithSave(coins, parameters ?? new GameParameters.InParameters());
        Run("wait 6");
    }

    /// <summary>Loads a level scene through the host's builder, as level select does, with the given upgrades and coins.</summary>
    public static void StartLevel(string level, float extraLife = 0f, int coins = 0)
    {
        StartWithSave(coins, new GameParameters.InParameters { extraLife = extraLife });
        GameParameters.Instance.outParameters.win = false;
        LevelSelectController.lastLevelName = level;
        Run(() => { Application.LoadLevel(level); EngineLoop.Step(); });
    }

    /// <summary>Runs the game a step at a time, doing the given step first each time, until done holds or the time runs out.</summary>
    public static bool Until(Func<bool> done, float seconds = 30f, Action step = null, float interval = 0.25f)
    {
        for (float t = 0; t < seconds && !done(); t += interval)
        {
            if (step != null) step();
            Run("wait " + interval);
        }
        return done();
    }

    public static GameManager Manager { get { return (GameManager)UnityEngine.Object.FindObjectOfType(typeof(GameManager)); } }

    /// <summary>No enemy spawns or throws from here on, so that only what a test does reaches the player.</summary>
    public static void Calm()
    {
        Manager.MaxEnemyNum = 0;
        foreach (Enemy enemy in Manager.Enemies.ToArray()) enemy.DestroyEnemy(false);
        Manager.ClearShurikens();
    }

    /// <summary>A host swipe from the player towards a point of the world, as the player's finger would go.</summary>
    public static string SwipeTowards(Vector3 world)
    {
        Vector3 from = Camera.main.WorldToScreenPoint(Manager.Player.transform.position);
        Vector3 direction = (Camera.main.WorldToScreenPoint(world) - from).normalized * 300f;
        return Run(string.Format("swipe {0} {1} {2} {3}", from.x, from.y, from.x + direction.x, from.y + direction.y));
    }
}
