/*
 * Asset holding the player-facing texts for menus, confirmation panels, results and in-game hints,
 * read by HUD code such as Hint, PauseMenu, UIEndMessage and UIStartMessage. Some entries are used
 * as format strings rather than plain text.
 */
using UnityEngine;

public class MenuText : ScriptableObject
{
    /// <summary>
    /// readyText is shown before a non-story level starts, and goText replaces it when ShowGoText
    /// runs.
    /// </summary>
    public string readyText;

    public string goText;

    public string winText;

    public string loseText;

    public string secondLifeText;

    /// <summary>
    /// UIStartMessage uses this as a format string for story levels, passing the level's total time
    /// in whole seconds as {0}.
    /// </summary>
    public string chaosText;

    public string restartGameText;

    public string quitGameText;

    public string yesText;

    public string noText;

    public string okText;

    public string resultsText;

    public string socialPanelText;

    public string closeText;

    public string noInternetText;

    public string failToPurchaseText;

    public string addCoinToInventoryText;

    public string addCoinAndRemoveAdText;

    public string buyText;

    public string cancelText;

    public string upgradeText;

    public string notEnoughCoinText;

    public string coinsText;

    public string unlockText;

    public string unlockQuestionText;

    public string chooseGameModeText;

    public string gameModeStoryText;

    public string gameModeChaosText;

    public string gameModeStoryDescriptionText;

    public string gameModeChaosDescriptionText;

    public string battleQuestionsText;

    public string battleText;

    public string battleUnlockText;

    public string congraulationLevelUnlockText;

    public string levelSelectChaosText;

    public string levelSelectSurvialText;

    public string purchaseSecondLifeCoinText;

    public string purchaseSecondLifeStoreText;

    public string purchaseRemoveAdText;

    public string failToPurchaseRemoveAdText;

    public string purchaseRemoveAdSuccessText;

    public string nextText;

    public string continueText;

    public string retryText;

    /// <summary>
    /// Hint's queue coroutine shows these: hintDodge or hintDoubleJump for the double-tap hint, and
    /// hintStrafe or hintJump for the single-tap hint.
    /// </summary>
    public string hintAttack;

    public string hintSupermove;

    public string hintJump;

    public string hintDoubleJump;

    public string hintStrafe;

    public string hintDodge;

    /// <summary>
    /// storyIntro and storyEnd hold sequences of texts rather than single strings.
    /// </summary>
    public string[] storyIntro;

    public string[] storyEnd;
}
