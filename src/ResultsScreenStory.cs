/*
 * Handles the results screen shown at the end of a story level. When the level ends, it saves the
 * level's record and, on a win, adds the levels that finishing it unlocks. It then sets the main
 * button's caption. On a win where the finished level unlocks a level with "story" in its name,
 * the caption is the next-level text and the button loads that level. On a win with no such level
 * it is the continue text and the button quits to the menu and flags the ending story. On a loss
 * it is the retry text. The menu and shop buttons also leave the level. The finished level's name
 * is read from LevelSelectController.lastLevelName.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ResultsScreenStory : ResultsScreen
{
    [SerializeField]
    protected UIButtonMessage buttonMain;

    [SerializeField]
    protected UIButtonMessage buttonMenu;

    [SerializeField]
    protected UIButtonMessage buttonShop;
    [SerializeField]
    protected LevelUnlockOrder unLockOrder;

    [SerializeField]
    protected LevelItemDescription levelItemDescription;

    [SerializeField]
    protected UILabel buttonMainLabel;

    protected override void SaveLastLevelRecord()
    {
        base.SaveLastLevelRecord();
        List<GameState.LevelRecord> levels = UserSession.Instance.GameState.LevelRecords;
        // A record is matched by level name. When there is none, a new empty record is added. Its
        // levelName is set only inside the time check below.
        GameState.LevelRecord thisLevel = levels.Find(obj => obj.levelName == LevelSelectController.lastLevelName);
        if (thisLevel == null)
        {
            thisLevel = new GameState.LevelRecord();
            levels.Add(thisLevel);
        }

        // The time is replaced only when this run lasted at least as long as the stored time; the
        // score keeps the best of all runs.
        if (GameParameters.Instance.outParameters.time >= thisLevel.levelTime)
        {
            thisLevel.levelTime = GameParameters.Instance.outParameters.time;
            thisLevel.levelName = LevelSelectController.lastLevelName;
        }
        // Keeps the highest score across runs, whether or not the time was replaced.
        thisLevel.maxScore = Mathf.Max(thisLevel.maxScore, GameParameters.Instance.outParameters.scoreGet);

        if (GameParameters.Instance.outParameters.win)
        {
            string unlockLevelString = string.Empty;
            LevelUnlockOrder.LevelUnlockItem unlockLevel = unLockOrder.GetUnlockItem(LevelSelectController.lastLevelName);

            List<string> unlocked = UserSession.Instance.GameState.UnlockedLevels;
            // A finished level with no unlock entry gives an empty loop. Levels already in the
            // unlocked list are skipped, so it never holds duplicates.
            foreach (var item in unlockLevel == null ? new string[0] : unlockLevel.unlockLevels)
            {
                if (!unlocked.Contains(item))
                {
                    unlocked.Add(item);
                }
            }
        }
    }

    protected override void SetupButton()
    {
        // This flag is shared by all three button handlers, so only the first press on any of them
        // takes effect.
        bool pressed = false;
        buttonMain.OnReleased = () =>
        {
            if (!pressed)
            {
                pressed = true;
                // Resets the time scale to 1 before the scene changes.
                Time.timeScale = 1f;
                if (GameParameters.Instance.outParameters.win)
                {
                    string nextLevel = string.Empty;
                    LevelUnlockOrder.LevelUnlockItem unlockLevel = unLockOrder.GetUnlockItem(LevelSelectController.lastLevelName);
                    // Picks the first unlocked level whose name contains "story", ignoring case.
                    // For example, {"survival2", "Story3"} gives "Story3". The result is null when
                    // there is no unlock entry or no such name.
                    nextLevel = unlockLevel == null ? null : unlockLevel.unlockLevels.Where(level => level.ToLower().Contains("story")).FirstOrDefault();
                    if (!string.IsNullOrEmpty(nextLevel))
                    {
                        // Updated before loading, so the next results screen looks up unlocks for
                        // the new level.
                        LevelSelectController.lastLevelName = nextLevel;
                        string LevelScene = string.Empty;
                        // Maps the level key to its scene name through the description asset. This
                        // is null if no description has that name.
                        LevelScene =
                            levelItemDescription.levelDescriptions.Where(level => level.name == nextLevel)
                                                .Select(level => level.LevelName)
                                                .FirstOrDefault();
                        // Also stored for PreloaderController, which loads this scene after its
                        // one-second wait.
                        PreloaderController.sceneToLoad = LevelScene;
                        _gameManager.InGameHUD.SceneLoader.LoadLevel(LevelScene);
                        _gameManager.ShowAd();
                    }
                    else
                    {
                        // StoryController.Start reads this flag to play the ending, then clears
                        // it.
                        StoryController.gameFinished = true;
                        _gameManager.QuitCurrentLevel();
                    }

                }
                else
                {
                    _gameManager.RestartCurrentLevel();
                }
            }
        };

        buttonMenu.OnReleased = () =>
        {
            if (!pressed)
            {
                pressed = true;
                Time.timeScale = 1f;
                _gameManager.QuitCurrentLevel();
            }
        };

        buttonShop.OnReleased = () =>
        {
            if (!pressed)
            {
                pressed = true;
                Time.timeScale = 1f;
                MenuController.initTrigger = MenuController.Trigger.ToShop;
                _gameManager.QuitCurrentLevel();
            }
        };
    }

    public override void Show(ResultsContext context)
    {
        base.Show(context);
        this.gameObject.SetActive(true);
        // The "n0" format adds group separators and no decimals, e.g. 12345 becomes "12,345" in an
        // English culture.
        labelTotalScore.text = string.Format("{0:n0}", context.score);
        // The label's current text is the format template. Its placeholders 0 to 3 receive coins,
        // formatted play time, enemies killed and total coins.
        labelResults.text = string.Format(labelResults.text,
                                          context.coins, GameUtil.FormatTime(context.timePlayed), context.enemiesKilled,
                                          context.totalCoins);
        newIndicator.enabled = HasNewPurchaseAvailable;
        if (GameParameters.Instance.outParameters.win)
        {
            string unlockLevel = string.Empty;
            LevelUnlockOrder.LevelUnlockItem unlockString = unLockOrder.GetUnlockItem(LevelSelectController.lastLevelName);
            // Uses the same "story" selection as the main button's handler, so the caption matches
            // what the button will do.
            unlockLevel = unlockString == null ? null : unlockString.unlockLevels.Where(level => level.ToLower().Contains("story")).FirstOrDefault();
            if (!string.IsNullOrEmpty(unlockLevel))
            {
                this.buttonMainLabel.text = this._gameManager.InGameHUD.menuText.nextText;
            }
            else
            {
                this.buttonMainLabel.text = this._gameManager.InGameHUD.menuText.continueText;
            }
        }
        else
        {
            this.buttonMainLabel.text = this._gameManager.InGameHUD.menuText.retryText;
        }
    }
}
