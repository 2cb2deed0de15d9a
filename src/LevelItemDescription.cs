/*
 * Holds a list of level entries in a ScriptableObject asset, each pairing a lookup key with
 * display text, scene names, an image name and flags, and finds an entry by that key.
 */
using UnityEngine;

public class LevelItemDescription : ScriptableObject {

    [System.Serializable]
    public class LevelDescription
    {
        public string name;
        public string displayName;
        public string levelName;
        public string LevelName
        {
            get { return levelName; }
        }
        public string levelNameHD;
        public string imageSprite;
        public int displayIndex;
        public float survivalTime;
        public bool hidden = false;
        public bool isTutorial = false;
    }

    public LevelDescription[] levelDescriptions;

    public LevelDescription GetLevelDescription(string name)
    {
        // Array.Find returns the first entry whose name equals the argument, or null when none
        // matches.
        return System.Array.Find(levelDescriptions, obj => obj.name == name);
    }
}
