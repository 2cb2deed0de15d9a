/*
 * Asset listing combo levels plus a default level, each with a score, bonus multiplier,
 * description, display color and fire flag.
 */
using UnityEngine;

public class ScoreComboParameters : ScriptableObject
{
    public Level defaultLevel;

    public Level[] levels;

	[System.Serializable]
    public class Level
    {
        public int score;

        public int bonusMultiplier;

        public string description;

        public Color color = Color.red;

        public bool fire;
    }
}
