/*
 * Holds a list of achievement entries in an asset and finds one by its name field. The nested
 * Achievement class holds one entry's text and icons, and can be built from a social platform
 * description.
 */
using UnityEngine;

public class AchievementsSettings : ScriptableObject 
{
    public string achievementBase;

    public Achievement[] achievements;
    public int allachievementIndex;

    /// <summary>
    /// Scans the array in order and returns the first entry whose name matches exactly, or null
    /// when no entry matches.
    /// </summary>
    public Achievement GetAchievement(string name)
    {
        foreach (var item in achievements)
        {
            if (item.name == name)
            {
                return item;
            }
        }

        return null;
    }

    [System.Serializable]
    public class Achievement
    {
        public string name;
        public string displayName;
        public string description;
        public Texture2D iconIncomplete;
        public Texture2D iconComplete;
        public bool secret;
        public bool socialValue;

        public float totalProgress;
        public string identify;

        public Achievement()
        {
        }

        /// <summary>
        /// The title goes into name, not displayName, and the single image is used for both the
        /// complete and incomplete icons.
        /// </summary>
        public Achievement(UnityEngine.SocialPlatforms.IAchievementDescription ad)
        {
            name = ad.title;
            description = ad.achievedDescription;
            iconComplete = ad.image;
            iconIncomplete = ad.image;
            secret = ad.hidden;
        }
    }
}
