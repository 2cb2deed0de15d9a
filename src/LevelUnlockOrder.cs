using UnityEngine;
using System.Linq;

public class LevelUnlockOrder : ScriptableObject
{
    [System.Serializable]
    public class LevelUnlockItem
    {
        public string finishedLevel;
        public string[] unlockLevels;
    }

    public LevelUnlockItem[] levelUnlockItems;

    /// <summary>
    /// Throws when no entry or more than one entry matches finishLevel.
    /// </summary>
    public LevelUnlockItem GetUnlockItem(string finishLevel)
    {
        return levelUnlockItems.Where(levelUnlockItem => finishLevel == levelUnlockItem.finishedLevel).Single();
    }
}
