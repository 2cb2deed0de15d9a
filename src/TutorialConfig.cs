/*
 * Asset storing the tutorial's message texts and two wait-time values, set in the inspector on a
 * ScriptableObject.
 */
using UnityEngine;

public class TutorialConfig : ScriptableObject
{
    public string WelcomeMessage;
    public string FinishMessage;
    public string StrafeMessage;
    public string DodgeMessage;
    public string JumpMessage;
    public string DoubleJumpMessage;
    public string AttackMessage;
    public string SuperMoveMessage;
    public string NormalMessage;
    public string superMoveFillMessage;
    public float tutorialFinishWaitTime = 4.0f;
    public float tutorialNormalWaitTime = 1f;
}
