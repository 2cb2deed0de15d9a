// Stand-in for Prime31's Play Game Services plugin: a local player signs in; scores and achievement steps are kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum GPGLeaderboardTimeScope { AllTime, Week, Today }

public class GPGPlayer
{
    public string playerId;
    public string name;
}

public class GPGScore
{
    public string leaderboardId;
    public string playerId;
    public string displayName;
    public string formattedScore;
    public string formattedRank;
    public long value;
    public long rank;
    public long writeTimestamp;
}

public class GPGAchievementMetadata
{
    public string achievementId;
    public string name;
    public int numberOfSteps;
    public int completedSteps;
    public float progress;
}

public class GPGManager : MonoBehaviour
{
    public static event Action<string> authenticationSucceededEvent;
    public static event Action<string> authenticationFailedEvent;
    public static event Action<string, Dictionary<string, object>> submitScoreSucceededEvent;
    public static event Action<List<GPGScore>> loadScoresSucceededEvent;
    public static event Action<string, string> loadScoresFailedEvent;

    internal static void Authenticated(string id) { if (authenticationSucceededEvent != null) authenticationSucceededEvent(id); }
    internal static void Submitted(string board, Dictionary<string, object> result) { if (submitScoreSucceededEvent != null) submitScoreSucceededEvent(board, result); }
    internal static void Loaded(List<GPGScore> scores) { if (loadScoresSucceededEvent != null) loadScoresSucceededEvent(scores); }
    internal static void LoadFailed(string board, string error) { if (loadScoresFailedEvent != null) loadScoresFailedEvent(board, error); }
    internal static void AuthFailed(string error) { if (authenticationFailedEvent != null) authenticationFailedEvent(error); }
}

public class PlayGameServices
{
    static readonly GPGPlayer player = new GPGPlayer { playerId = "local", name = "Player" };
    static readonly Dictionary<string, long> best = new Dictionary<string, long>();
    static readonly Dictionary<string, GPGAchievementMetadata> achievements = new Dictionary<string, GPGAchievementMetadata>();
    static bool signedIn;

    static PlayGameServices() { EngineLoop.ResetHooks += () => { best.Clear(); achievements.Clear(); signedIn = false; }; }

    public static void authenticate()
    {
        // Signs in at once and does not raise authenticationFailedEvent, where the plugin shows
        // Google's sign-in.
        signedIn = true;
        GPGManager.Authenticated(player.playerId);
    }

    public static bool isSignedIn() { return signedIn; }
    public static GPGPlayer getLocalPlayerInfo() { return player; }
    /// <summary>
    /// Writes a line to the console instead of showing the leaderboard screen.
    /// </summary>
    public static void showLeaderboard(string leaderboardId, GPGLeaderboardTimeScope timeScope) { Console.WriteLine("showLeaderboard " + leaderboardId); }

    /// <summary>Keeps the player's best score on the board.</summary>
    public static void submitScore(string leaderboardId, long score)
    {
        long old;
        if (!best.TryGetValue(leaderboardId, out old) || score > old) best[leaderboardId] = score;
        GPGManager.Submitted(leaderboardId, new Dictionary<string, object> { { "leaderboardId", leaderboardId }, { "newScore", score > old } });
    }

    /// <summary>
    /// Ignores timeScope, isSocial and personalWindow: the list is empty or holds just the local
    /// player's best at rank 1.
    /// </summary>
    public static void loadScoresForLeaderboard(string leaderboardId, GPGLeaderboardTimeScope timeScope, bool isSocial, bool personalWindow)
    {
        long value;
        if (!signedIn) { GPGManager.LoadFailed(leaderboardId, "Not signed in"); return; }
        var scores = new List<GPGScore>();
        if (best.TryGetValue(leaderboardId, out value))
            scores.Add(new GPGScore { leaderboardId = leaderboardId, playerId = player.playerId, displayName = player.name, value = value, formattedScore = value.ToString("n0"), rank = 1, formattedRank = "1" });
        GPGManager.Loaded(scores);
    }

    static GPGAchievementMetadata Achievement(string id)
    {
        GPGAchievementMetadata a;
        if (!achievements.TryGetValue(id, out a)) achievements[id] = a = new GPGAchievementMetadata { achievementId = id, name = id, numberOfSteps = 1 };
        return a;
    }

    /// <summary>The console's side, set by the host: an achievement of the app, counted in steps when it has more than one.</summary>
    public static void AddAchievement(string achievementId, int steps)
    {
        if (!achievements.ContainsKey(achievementId)) achievements[achievementId] = new GPGAchievementMetadata { achievementId = achievementId, name = achievementId, numberOfSteps = steps };
    }

    public static List<GPGAchievementMetadata> getAllAchievementMetadata() { return achievements.Values.ToList(); }

    public static void incrementAchievement(string achievementId, int numSteps)
    {
        var a = Achievement(achievementId);
        a.completedSteps = Math.Min(a.numberOfSteps, a.completedSteps + numSteps);
        a.progress = (float)a.completedSteps / a.numberOfSteps;
    }

    public static void revealAchievement(string achievementId) { Achievement(achievementId); }

    /// <summary>
    /// showsCompletionNotification is ignored, so no completion notification appears as it would
    /// through the plugin.
    /// </summary>
    public static void unlockAchievement(string achievementId, bool showsCompletionNotification = true)
    {
        var a = Achievement(achievementId);
        a.completedSteps = a.numberOfSteps;
        a.progress = 1f;
    }
}
