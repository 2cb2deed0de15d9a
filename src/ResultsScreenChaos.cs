/*
 * Results screen for non-story levels. It keeps one best-score record per level name and wires the
 * shop, retry and menu buttons. Show fills the score labels and posts the score to the ranking
 * module. base.Show calls the overridden SaveLastLevelRecord and then saves, so the updated record
 * is stored before the labels are filled.
 */
using UnityEngine;

public class ResultsScreenChaos : ResultsScreen
{
    [SerializeField]
    protected UIButtonMessage buttonShop;

    [SerializeField]
    protected UIButtonMessage buttonRetry;

    [SerializeField]
    protected UIButtonMessage buttonMenu;

    [SerializeField]
    protected SocialScoreRanking rankingModule;

    protected override void SaveLastLevelRecord()
    {
        base.SaveLastLevelRecord();

        var records = UserSession.Instance.GameState.LevelRecords;
        // Records are matched on LevelSelectController.lastLevelName. A new empty record is added
        // the first time a level finishes.
        GameState.LevelRecord record = records.Find(obj => obj.levelName == LevelSelectController.lastLevelName);
        if (record == null)
        {
            record = new GameState.LevelRecord();
            record.levelName = LevelSelectController.lastLevelName;
            records.Add(record);
        }

        int score = GameParameters.Instance.outParameters.scoreGet;
        // Only a strictly higher score replaces the stored time and score; a tie keeps the earlier
        // record.
        if (score > record.maxScore)
        {
            record.levelTime = GameParameters.Instance.outParameters.time;
            record.levelName = LevelSelectController.lastLevelName;
            record.maxScore = score;
        }
    }

    protected override void SetupButton()
    {
        // One flag is shared by all three handlers, so only the first press of any button acts.
        bool pressed = false;
        buttonShop.OnReleased = delegate()
        {
            if (!pressed)
            {
                pressed = true;
                // Each exit restores the normal time scale before quitting or restarting.
                Time.timeScale = 1;
                MenuController.initTrigger = MenuController.Trigger.ToShop;
                _gameManager.QuitCurrentLevel();
            }
        };

        buttonRetry.OnReleased = delegate()
        {
            if (!pressed)
            {
                pressed = true;
                Time.timeScale = 1;
                _gameManager.RestartCurrentLevel();
            }
        };

        buttonMenu.OnReleased = delegate()
        {
            if (!pressed)
            {
                pressed = true;
                Time.timeScale = 1;
                MenuController.initTrigger = MenuController.Trigger.ToLevelSelect;
                LevelSelectController.modeSelected = true;
                _gameManager.QuitCurrentLevel();
            }
        };
    }

    public override void Show(ResultsContext context)
    {
        base.Show(context);
        gameObject.SetActive(true);

        labelTotalScore.text = string.Format("{0:n0}", context.score);
        // labelResults' current text serves as the template: {0} coins, {1} formatted time, {2}
        // enemies killed, {3} total coins.
        labelResults.text = string.Format(labelResults.text, context.coins, GameUtil.FormatTime(context.timePlayed), context.enemiesKilled, context.totalCoins);

        // The new indicator shows when some upgrade's next tier is affordable.
        newIndicator.enabled = HasNewPurchaseAvailable;

        rankingModule.PostScore(context.score);
    }
}
