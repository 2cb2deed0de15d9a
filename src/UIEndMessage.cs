/*
 * Shows the end-of-level banner and then the results screen for the level type. Story levels use
 * the story results screen, and all other levels use the chaos one. Init sets the win and lose
 * texts and initializes only the matching screen. ShowEndMessage activates the win or lose
 * animation object, waits one second, calls onFinished and then shows the results.
 */
using UnityEngine;
using System.Collections;

public class UIEndMessage : MonoBehaviour 
{
    [SerializeField]
    private ResultsScreenChaos resultsScreenChaos;

    [SerializeField]
    private ResultsScreenStory resultsScreenStory;

    [SerializeField]
    private Animation spriteWin;

    [SerializeField]
    private Animation spriteLose;

    [SerializeField]
    private UILabel winText;

    [SerializeField]
    private UILabel loseText;

    private InGameHud _gameHUD;

    private GameManager _gameManager;

    public void Init(GameManager gameManager)
    {
        _gameManager = gameManager;
        _gameHUD = gameManager.InGameHUD;
        winText.text = _gameHUD.menuText.winText;
        loseText.text = _gameHUD.menuText.loseText;
        if (_gameManager.Timeline.levelDefinition.gameType == LevelDefinition.GameType.Story)
        {
            resultsScreenStory.Init(_gameManager);
        }
        else
        {
            resultsScreenChaos.Init(_gameManager);
        }
    }

    public void ShowEndMessage(ResultsScreen.ResultsContext context, System.Action onFinished)
    {
        gameObject.SetActive(true);
        if (context.won)
        {
            StartCoroutine(EndSequence(context, spriteWin, onFinished));
        }
        else
        {
            StartCoroutine(EndSequence(context, spriteLose, onFinished));
        }
    }

    void Awake()
    {
        // Both banners start hidden, so only the one chosen by ShowEndMessage appears.
        spriteWin.gameObject.SetActive(false);
        spriteLose.gameObject.SetActive(false);
    }

    IEnumerator EndSequence(ResultsScreen.ResultsContext context, Animation anim, System.Action onFinished)
    {
        anim.gameObject.SetActive(true);
        yield return new WaitForSeconds(1);
        // onFinished runs after the one-second banner and before the results screen is shown.
        onFinished();

        // Uses the same level-type test as Init, so Show goes to the screen that was initialized.
        if (_gameManager.Timeline.levelDefinition.gameType == LevelDefinition.GameType.Story)
        {
            resultsScreenStory.Show(context);
        }
        else 
        {
            resultsScreenChaos.Show(context);
        }
    }
}
