/*
 * Tracks per-achievement progress against definitions loaded from an AchievementsSettings
 * resource, through a lazily created singleton. AddProgress and SetProgress look up the definition
 * and create a progress entry on first use. They clamp progress at the definition's total and
 * raise onAcquireAchievement when an entry first reaches it. The group variants apply the change
 * to every definition whose name contains a given substring. After each change
 * CheckAllAchievements grants the entry at allachievementIndex once every other definition is
 * achieved, and the modified flags show which entries changed since the list was last assigned.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Achievements
{
    /// <summary>
    /// Runtime state for one achievement, matched to its definition by name; every update sets
    /// modified, and assigning the list clears it.
    /// </summary>
    public class AchievementProgress
    {
        public string name;
        public double progress;
        public bool achieved;
        public bool modified;
        public AchievementProgress()
        {
        }
        public AchievementProgress(string name)
        {
            this.name = name;
            this.progress = 0.0;
        }
    };
    private static Achievements _instance = null;
    private AchievementsSettings _achievementsSettings = null;
    protected List<AchievementProgress> _achievementsProgress = new List<AchievementProgress>();
    public Action<AchievementsSettings.Achievement> onAcquireAchievement;

    public Achievements()
    {
    }
    static public Achievements Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new Achievements();
                // Reading AS makes the settings resource load as soon as the singleton exists.
                _instance.AS.ToString();// init
            }
            return _instance;
        }
    }

    /// <summary>
    /// Linear search with an ordinal, case-sensitive comparison; returns null when no entry has
    /// that name, which the update methods treat as the cue to create one.
    /// </summary>
    public AchievementProgress this[string name]
    {
        get
        {
            foreach (AchievementProgress achievementProgress in _achievementsProgress)
            {
                if (string.CompareOrdinal(achievementProgress.name, name) == 0)
                {
                    return achievementProgress;
                }
            }
            return null;
        }
    }
    /// <summary>
    /// Loaded once from a Resources asset and cached until Unload clears it.
    /// </summary>
    public AchievementsSettings AS
    {
        get
        {
            if (_achievementsSettings == null)
            {
                _achievementsSettings = Resources.Load("AchievementsSettings") as AchievementsSettings;
            }
            return _achievementsSettings;
        }
    }
    public List<AchievementProgress> AchievementsProgress
    {
        get
        {
            return _achievementsProgress;
        }
        // The assigned list becomes the baseline: every entry is marked unmodified, so only later
        // updates set modified again.
        set
        {
            _achievementsProgress = value;
            for (int iachievement = 0; iachievement < _achievementsProgress.Count; iachievement++)
            {
                AchievementProgress achievementProgress = _achievementsProgress[iachievement];
                achievementProgress.modified = false;
            }
        }
    }

    /// <summary>
    /// Case-insensitive substring match, so "kill" adds to both "Kill10" and "kill50"; each match
    /// goes through AddProgress and so also runs the all-achievements check.
    /// </summary>
    public void AddProgressGroup(string name, float progressValue)
    {
        foreach (AchievementsSettings.Achievement achievement in AS.achievements)
        {
            if (achievement.name.IndexOf(name, StringComparison.OrdinalIgnoreCase) != -1)
            {
                AddProgress(achievement.name, progressValue);
            }
        }
    }
    public void SetProgressGroup(string name, float progressValue)
    {
        foreach (AchievementsSettings.Achievement achievement in AS.achievements)
        {
            if (achievement.name.IndexOf(name, StringComparison.OrdinalIgnoreCase) != -1)
            {
                SetProgress(achievement.name, progressValue);
            }
        }
    }
    /// <summary>
    /// Names without a definition are ignored. Progress is clamped to totalProgress, and the
    /// callback fires before achieved is set. If progress already stood at or above the total
    /// before this call, it is clamped without firing and achieved is left as it was. Example:
    /// total 10, progress 8, adding 3 gives 11, which is clamped to 10 and the callback fires.
    /// </summary>
    public void AddProgress(string name, float progressValue)
    {
        AchievementsSettings.Achievement achievement = AS.GetAchievement(name);
        if (achievement == null)
        {
            return;
        }
        AchievementProgress achievementProgress = this[name];
        if (achievementProgress == null)
        {
            achievementProgress = new AchievementProgress(name);
            _achievementsProgress.Add(achievementProgress);
        }
        achievementProgress.modified = true;
        bool notify = achievementProgress.progress >= achievement.totalProgress;
        achievementProgress.progress += progressValue;
        if (achievementProgress.progress >= achievement.totalProgress && !achievementProgress.achieved)
        {
            achievementProgress.progress = achievement.totalProgress;
            if (!notify)
            {
                if (onAcquireAchievement != null)
                {
                    onAcquireAchievement(achievement);
                }
                achievementProgress.achieved = true;
            }
        }
        CheckAllAchievements();
    }
    /// <summary>
    /// Same flow as AddProgress, except the value replaces the stored progress instead of adding to
    /// it.
    /// </summary>
    public void SetProgress(string name, float newProgressValue)
    {
        AchievementsSettings.Achievement achievement = AS.GetAchievement(name);
        if (achievement == null)
        {
            return;
        }
        AchievementProgress achievementProgress = this[name];
        if (achievementProgress == null)
        {
            achievementProgress = new AchievementProgress(name);
            _achievementsProgress.Add(achievementProgress);
        }
        achievementProgress.modified = true;
        bool needNotify = achievementProgress.progress >= achievement.totalProgress;
        achievementProgress.progress = newProgressValue;
        if (achievementProgress.progress >= achievement.totalProgress && !achievementProgress.achieved)
        {
            achievementProgress.progress = achievement.totalProgress;
            if (!needNotify)
            {
                if (onAcquireAchievement != null)
                {
                    onAcquireAchievement(achievement);
                }
                achievementProgress.achieved = true;
            }
        }
        CheckAllAchievements();
    }
    /// <summary>
    /// Dropping the cached reference makes the next AS access load the settings again.
    /// </summary>
    public void Unload()
    {
        Resources.UnloadUnusedAssets();
        _achievementsSettings = null;
    }

    /// <summary>
    /// Every definition except the one at allachievementIndex needs an achieved progress entry, and
    /// the first miss stops the scan. When all pass, the meta entry is created if needed, filled to
    /// its total and announced; its achieved flag keeps this from repeating.
    /// </summary>
    protected void CheckAllAchievements()
    {
        bool notify = true;
        for (int iachievement = 0; iachievement < AS.achievements.Length; iachievement++)
        {
            if (iachievement != AS.allachievementIndex)
            {
                AchievementsSettings.Achievement achievement = AS.achievements[iachievement];
                if (AS.achievements[iachievement] == null)
                {
                    notify = false;
                    break;
                }
                AchievementProgress achievementprogress = this[achievement.name];
                if (achievementprogress == null)
                {
                    notify = false;
                    break;
                }
                if (!achievementprogress.achieved)
                {
                    notify = false;
                    break;
                }
            }
        }
        if (notify)
        {
            AchievementsSettings.Achievement allachievement = AS.achievements[AS.allachievementIndex];
            if (allachievement == null)
            {
                return;
            }
            AchievementProgress allachievementprogress = this[allachievement.name];
            if (allachievementprogress == null)
            {
                allachievementprogress = new AchievementProgress(allachievement.name);
                _achievementsProgress.Add(allachievementprogress);
            }
            if (!allachievementprogress.achieved)
            {
                allachievementprogress.progress = allachievement.totalProgress;
                allachievementprogress.modified = true;
                allachievementprogress.achieved = true;
                if (onAcquireAchievement != null)
                {
                    onAcquireAchievement(allachievement);
                }
            }
        }
    }
}
