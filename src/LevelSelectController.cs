/*
 * Builds the level-select screen for either the story or the survival mode, and carries progress
 * between plays through static fields. Enter turns a pending win into unlocks and saves the
 * session. It then takes the mode either from the previous play, when modeSelected is set, or from
 * the mode panel's callback. OnGameMode picks the matching description set and calls Setup, which
 * spawns an icon for each visible level and starts a coroutine that selects the remembered index a
 * frame later. UpdateInfo fills the detail labels and stores the chosen index. OnHitPlay writes
 * lastGameType and lastLevelName, which the next UnlockNewLevels reads.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class LevelSelectController : BaseMenuController
{
    public string loadingScene = string.Empty;

    [SerializeField]
    string levelAtlasFilename;

    [SerializeField]
    GameObject panelLevelSelect;

    [SerializeField]
    LevelIconItem levelIconItemPrefab;

    [SerializeField]
    UITable table;

    [SerializeField]
    MainMenuController menuController;

    [SerializeField]
    UIDraggablePanel uiDraggablePanel;

    [SerializeField]
    string[] initialLevels;

    [SerializeField]
    LevelUnlockOrder unlockOrder;

    [SerializeField]
    LevelItemDescription storyLevelsDesc;

    [SerializeField]
    LevelItemDescription survialLevelsDesc;

    /// <summary>
    /// Static, so it survives scene loads. OnHitPlay sets it, and UnlockNewLevels uses it to find
    /// the unlock-order entry. It can then be replaced by the first newly unlocked level of the
    /// same mode.
    /// </summary>
    public static string lastLevelName = string.Empty;

    /// <summary>
    /// Indexes into the unsorted levelDescriptions arrays of the survival and story sets.
    /// UpdateInfo overwrites them and JumpLastSelectedLevel reads them. These starting values apply
    /// until the player selects a level.
    /// </summary>
    public static int selectedLevelIndexChaos = 8;
    public static int selectedLevelIndexStory = 1;

    [SerializeField]
    MenuText menuText;

    [SerializeField]
    UILabel labelTitle;

    [SerializeField]
    UILabel labelLevelTitle;

    [SerializeField]
    UILabel labelLocalTime;

    [SerializeField]
    UILabel labelLocalScore;

    [SerializeField]
    UISprite levelSprite;

    [SerializeField]
    StoryController storyController;

    [SerializeField]
    GameObject layoutChaos;

    [SerializeField]
    GameObject layoutStory;

    [SerializeField]
    GameObject layoutLevelRecord;

    [SerializeField]
    GameObject layoutTutorial;

    [SerializeField]
    SocialScoreRanking rankingModule;


    [System.Serializable]
    public class LevelDescription
    {
        public string name;
        public string levelName;
        public Texture image;
        public bool unlocked;
    }


    /// <summary>
    /// Names unlocked during the current Enter only. Enter resets the list before UnlockNewLevels
    /// fills it, and Setup reads it to mark icons as newly unlocked.
    /// </summary>
    List<string> newlyUnlockLevels;


    /// <summary>
    /// Unlocks only after a win, once per win. Initial levels are always added, then the unlock-order
    /// entry for the last played level. Levels already unlocked are skipped so the list has no
    /// duplicates.
    /// </summary>
    void UnlockNewLevels()
    {
        if (!GameParameters.Instance.outParameters.win)
        {
            return;
        }
        GameParameters.Instance.outParameters.win = false;

        var unlockedLevels = UserSession.Instance.GameState.UnlockedLevels;

        foreach (var level in initialLevels)
        {
            if (!unlockedLevels.Contains(level))
            {
                unlockedLevels.Add(level);
            }
        }

        var unlockItem = unlockOrder.GetUnlockItem(lastLevelName);

        if (unlockItem != null)
        {
            var unlockable = from level in unlockItem.unlockLevels where !unlockedLevels.Contains(level) select level;

            var newUnlockLevels = unlockable.ToList();

            // The new names go both to the saved list and to the per-visit list. Initial levels
            // added above are saved but never marked as new.
            unlockedLevels.AddRange(newUnlockLevels);
            newlyUnlockLevels.AddRange(newUnlockLevels);

            if (newUnlockLevels.Count > 0)
            {
                // Only the first new name can become lastLevelName, and only if it belongs to the
                // mode just played. For example, a story win that unlocks only survival levels
                // leaves lastLevelName unchanged.
                var newestUnlockLevel = newUnlockLevels[0];

                var levelItemDesc = LevelSelectController.lastGameType == LevelDefinition.GameType.Story ? storyLevelsDesc : survialLevelsDesc;
                var isCurrentGameMode = levelItemDesc.levelDescriptions.Count((arg) => { return arg.name == newestUnlockLevel; }) > 0;
                if (isCurrentGameMode)
                {
                    lastLevelName = newUnlockLevels[0];
                }
            }

            // achievements
            if (unlockedLevels.Count == storyLevelsDesc.levelDescriptions.Length + survialLevelsDesc.levelDescriptions.Length)
            {
                Achievements.Instance.SetProgress("ULL", 1f);
            }
        }
    }

    /// <summary>
    /// Replaces the saved list with the name of every story and survival description. Clearing
    /// first means nothing already saved stays twice.
    /// </summary>
    public void UnlockAllLevels()
    {
        var allLevels = from levelItemDescription
                        in storyLevelsDesc.levelDescriptions.Union(survialLevelsDesc.levelDescriptions).ToList()
                        select levelItemDescription.name;

        UserSession.Instance.GameState.UnlockedLevels.Clear();

        UserSession.Instance.GameState.UnlockedLevels.AddRange(allLevels.ToArray());
    }

    /// <summary>
    /// When true, Enter reuses lastGameType instead of showing the mode panel. Enter then resets
    /// it, so only one Enter skips the panel.
    /// </summary>
    public static bool modeSelected;

    public override void Enter()
    {
        // Both layouts start hidden so that OnGameMode can activate just the one for the chosen
        // mode.
        layoutStory.SetActive(false);
        layoutChaos.SetActive(false);

        newlyUnlockLevels = new List<string>();
        UnlockNewLevels();

        // Saving right after unlocking keeps the new unlocks even if the player backs out of the
        // mode panel.
        UserSession.Instance.Save();

        if (modeSelected)
        {
            _gameType = LevelSelectController.lastGameType;
            OnGameMode();
            modeSelected = false;
        }
        else
        {
            GameModePanel.Instance.Show(
                () =>
                {
                    if (GameModePanel.SelectedGameType == LevelDefinition.GameType.Story)
                    {
                        _gameType = LevelDefinition.GameType.Story;
                        OnGameMode();
                    }
                    else
                    {
                        _gameType = LevelDefinition.GameType.Survival;
                        OnGameMode();
                    }
                },
                () =>
                {
                    // Cancelling the mode panel sends the menu back to its main state.
                    MenuController.Instance.GoBack(gameObject);
                }
            );
        }
    }

    /// <summary>
    /// Icons owned by this screen. Setup replaces the list and Leave destroys and clears it.
    /// </summary>
    List<LevelIconItem> _levelIconItems = new List<LevelIconItem>();
    public static LevelDefinition.GameType lastGameType;
    /// <summary>
    /// The mode on screen now. It decides which static index UpdateInfo writes and
    /// JumpLastSelectedLevel reads, and it is copied to lastGameType only when a level is launched.
    /// </summary>
    LevelDefinition.GameType _gameType;

    public override void Leave()
    {
        GameModePanel.Instance.Hide();
        ConfirmPanel.Instance.Hide();

        // Cleanup runs in the SpringOut completion callback, so the icons stay visible while the
        // panel animates out. The atlas reference is dropped before UnloadUnusedAssets so this
        // sprite no longer holds it.
        SpringOut(panelLevelSelect, () =>
        {
            foreach (var obj in _levelIconItems)
            {
                Destroy(obj.gameObject);
            }
            _levelIconItems.Clear();

            levelSprite.atlas = null;
            Resources.UnloadUnusedAssets();
        });
    }

    void OnHitPlay()
    {
        // Acts on whichever icon is statically marked as selected. A locked level shows a message
        // built from its name; an unlocked one records the mode and name, then loads the scene
        // named by LevelName.
        var iconItem = LevelIconItem.selectedLevelIconItem;
        var description = iconItem.LevelDescription;

        if (iconItem.Locked)
        {
            ConfirmPanel.Instance.ShowConfirm(string.Format(menuText.battleUnlockText, description.name), menuText.closeText);
        }
        else
        {
            LevelSelectController.lastGameType = _gameType;
            LevelSelectController.lastLevelName = description.name;

            menuController.SceneLoader.LoadLevel(description.LevelName);
        }
    }

    void OnGameMode()
    {
        if (_gameType == LevelDefinition.GameType.Story)
        {
            if (!UserSession.Instance.GameState.storyViewed)
            {
                storyController.ShowIntro();
            }

            layoutStory.SetActive(true);
            labelTitle.text = menuText.gameModeStoryText;

            Setup(storyLevelsDesc);
        }
        else // survival mode
        {
            layoutChaos.SetActive(true);
            labelTitle.text = menuText.gameModeChaosText;

            Setup(survialLevelsDesc);
        }
    }

    void Setup(LevelItemDescription levelItemDescription)
    {
        // The atlas is loaded from Resources by name on every Setup and released again in Leave.
        levelSprite.atlas = Resources.Load(levelAtlasFilename, typeof(UIAtlas)) as UIAtlas;

        SpringIn(panelLevelSelect, null);

        rankingModule.LoadScores();

        var unlockedLevels = UserSession.Instance.GameState.UnlockedLevels;

        // 追加しておくべきレベルがなかったら追加する (不正対策)
        foreach (var level in initialLevels)
        {
            if (!unlockedLevels.Contains(level))
            {
                unlockedLevels.Add(level);
            }
        }

        var dragPanelContents = this.GetComponentInChildren<UIDragPanelContents>();

        _levelIconItems = new List<LevelIconItem>();

        // 元の設定配列をソートすると、エディタ上での表示がおかしくなるのでコピーを作る
        var levelDescriptions = new LevelItemDescription.LevelDescription[levelItemDescription.levelDescriptions.Length];
        System.Array.Copy(levelItemDescription.levelDescriptions,
                          levelDescriptions,
                          levelItemDescription.levelDescriptions.Length);

        // Sorts the copy by displayIndex in ascending order, so icons are created in that order.
        System.Array.Sort(levelDescriptions, (lhs, rhs) => { return lhs.displayIndex.CompareTo(rhs.displayIndex); });

        foreach (var levelDesc in levelDescriptions)
        {
            // 存在していない隠しレベルはインスタンスを生成しない
            if (levelDesc.hidden && !unlockedLevels.Contains(levelDesc.name)) continue;

            var levelObj = Instantiate(levelIconItemPrefab) as LevelIconItem;
            _levelIconItems.Add(levelObj);

            levelObj.levelSelectContorller = this;

            GameUtil.Attach(table.transform, levelObj.transform, true);
            // Forwards the icon's input events to the drag panel contents, so dragging over an
            // icon still scrolls the list.
            levelObj.GetComponentInChildren<UIForwardEvents>().target = dragPanelContents.gameObject;
            var locked = !unlockedLevels.Contains(levelDesc.name.Trim());
            var newlyUnlocked = newlyUnlockLevels.Contains(levelDesc.name.Trim());
            levelObj.Init(locked, newlyUnlocked, levelDesc);
        }

        table.Reposition();

        StartCoroutine(JumpLastSelectedLevel(levelItemDescription));
    }

    IEnumerator JumpLastSelectedLevel(LevelItemDescription levelItemDescription)
    {
        // Waits until the end of the frame so the icons spawned in Setup exist and the table has
        // been repositioned.
        yield return new WaitForEndOfFrame();

        var unlockedLevels = UserSession.Instance.GameState.UnlockedLevels;

        // 追加しておくべきレベルがなかったら追加する (不正対策)
        foreach (var level in initialLevels)
        {
            if (!unlockedLevels.Contains(level))
            {
                unlockedLevels.Add(level);
            }
        }

        // The index refers to the original, unsorted array, the same one UpdateInfo searches with
        // IndexOf. For example, selectedLevelIndexStory = 1 picks levelDescriptions[1] whatever
        // its displayIndex.
        var index = (_gameType == LevelDefinition.GameType.Story)
                                ? selectedLevelIndexStory
                                : selectedLevelIndexChaos;

        var iconItem = (from levelIconItem in _levelIconItems
                        where levelIconItem.LevelDescription == levelItemDescription.levelDescriptions[index]
                        select levelIconItem).FirstOrDefault();

        iconItem.Select();

        // Resets the list's drag position to its start.
        uiDraggablePanel.SetDragAmount(0, 0f, false);
        UpdateInfo(levelItemDescription.levelDescriptions[index], !unlockedLevels.Contains(levelItemDescription.levelDescriptions[index].name));

        // The coroutine finishes only after the newly-unlocked notice coroutine has run.
        yield return StartCoroutine(InformNewlyUnlockLevels());
    }

    /// <summary>
    /// Shows the image, title, lock state and best local record for one description. It also stores
    /// that description's position as the remembered index for the current mode.
    /// </summary>
    public void UpdateInfo(LevelItemDescription.LevelDescription description, bool locked)
    {
        var records = UserSession.Instance.GameState.LevelRecords;

        // レベルアイコン
        levelSprite.spriteName = description.imageSprite;


        if (_gameType == LevelDefinition.GameType.Story)
        {
            // IndexOf on the original array keeps the stored index consistent with the lookup in
            // JumpLastSelectedLevel.
            selectedLevelIndexStory = System.Array.IndexOf(storyLevelsDesc.levelDescriptions, description);
        }
        else
        {
            selectedLevelIndexChaos = System.Array.IndexOf(survialLevelsDesc.levelDescriptions, description);
        }


        // A locked level hides its image and shows "???" instead of its name.
        if (!locked)
        {
            labelLevelTitle.text = description.displayName;
            levelSprite.enabled = true;
        }
        else
        {
            levelSprite.enabled = false;
            labelLevelTitle.text = "???";
        }

        // Tutorial levels show the tutorial layout in place of the record layout.
        layoutLevelRecord.gameObject.SetActive(!description.isTutorial);
        layoutTutorial.gameObject.SetActive(description.isTutorial);

        var record = records.Find(obj => obj.levelName == description.name);
        if (record != null)
        {
            // The "n0" format adds group separators and no decimals, e.g. 1234567 becomes
            // "1,234,567" in a culture that groups with commas.
            labelLocalScore.text = string.Format("{0:n0}", record.maxScore);

            // Example: levelTime 125.7 gives 2.095 minutes, floored to 2, and 5.7 seconds, floored
            // to 5, so the label reads "02:05".
            var minutes = Mathf.FloorToInt(record.levelTime / 60f);
            var sec = Mathf.FloorToInt(record.levelTime % 60f);

            var time = minutes.ToString("00") + ":" + sec.ToString("00");

            labelLocalTime.text = time;
        }
        else // ローカルデータがないとき
        {
            labelLocalTime.text = "-";
            labelLocalScore.text = "-";
        }
    }
}
