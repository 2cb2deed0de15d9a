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
    /// Returns null when no entry matches finishLevel; the first match wins if several do.
    /// </summary>
    public LevelUnlockItem GetUnlockItem(string finishLevel)
    {
        return levelUnlockItems.Where(levelUnlockItem => finishLevel == levelUnlockItem.finishedLevel).FirstOrDefault();
    }
}
