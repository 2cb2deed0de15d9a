/*
 * Saved player progress and settings, kept as public fields so LitJson can read and write them.
 * The list properties and Statistics create empty objects when the stored field is null, as after
 * loading data that lacks that key. Callers of the properties therefore never see null, but code
 * using the raw fields must check for null itself.
 */
using System.Collections.Generic;

using UnityEngine;

public class GameState {
    public int coins;
    public bool soundOn = true;
    public bool musicOn = true;
    public bool hasAd = true;
    public bool vibrateOn = true;
    public bool hintOn = true;
    public bool hintAutoDisabled;
    public bool adPurchased;
    public bool adPurchasedInitialized;

    public List<string> unlockedCharacters;
    public List<LevelRecord> levelRecords;
    public List<string> unlockedLevels;
    public List<ScoreRecord> topScores;
    public bool storyViewed;
    public bool hasShared;
    public bool hasRated;
    public bool askedToConnect;
    public bool askedToShare;
    public int ratingTime;
    public bool tutorialPlayed;

    PlayerStatistics _statistics;
    public PlayerStatistics Statistics {
        get {
            if (_statistics == null) {
                _statistics = new PlayerStatistics();
            }
            return _statistics;
        }

        set { _statistics = value; }
    }

    public GameState() {
        _statistics = new PlayerStatistics();
    }

    public List<string> UnlockedCharacters {
        get {
            if (unlockedCharacters == null) {
                unlockedCharacters = new List<string> { };
            }

            return unlockedCharacters;
        }
    }

    public List<LevelRecord> LevelRecords {
        get {
            if (levelRecords == null) {
                levelRecords = new List<LevelRecord> { };
            }

            return levelRecords;
        }
    }

    public List<string> UnlockedLevels {
        get {
            if (unlockedLevels == null) {
                unlockedLevels = new List<string> { };
            }

            return unlockedLevels;
        }
    }

    public List<ScoreRecord> TopScores {
        get {
            if (topScores == null) {
                topScores = new List<ScoreRecord>() { };
            }

            return topScores;
        }
        set { topScores = value; }
    }

    [System.Serializable]
    public class LevelRecord {
        public string levelName;
        public float levelTime;
        public int maxScore;
    }

    [System.Serializable]
    public class ScoreRecord {
        public string levelName;
        public int score;

        /// <summary>
        /// The parameterless constructor lets LitJson create records while loading.
        /// </summary>
        public ScoreRecord() {
            this.levelName = string.Empty;
            this.score = 0;
        }

        public ScoreRecord(string levelName, int score) {
            this.levelName = levelName;
            this.score = score;
        }
    }

    /// <summary>
    /// Keeps a top-ten board: the new record is added, the list is sorted by score descending, and
    /// anything past ten is dropped. With ten scores of 100 and a new score of 50, the 50 is the
    /// one removed. Equal scores may end up in any order, because List.Sort is not stable.
    /// </summary>
    public void SetScore(string levelName, int newScore) {
        if (topScores == null) {
            topScores = new List<ScoreRecord>() { };
        }

        topScores.Add(new ScoreRecord(levelName, newScore));
        topScores.Sort((x, y) => {
            return y.score.CompareTo(x.score);
        });
        // GetRange builds a new list, so a list obtained earlier from TopScores no longer reflects
        // later changes.
        topScores = topScores.GetRange(0, Mathf.Min(topScores.Count, 10));
    }

}
