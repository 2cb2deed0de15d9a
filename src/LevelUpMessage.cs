/*
 * A ScriptableObject asset that holds only an array of level-up message strings.
 */
using UnityEngine;

public class LevelUpMessage : ScriptableObject
{
    public string[] levelUpMessages;
}
