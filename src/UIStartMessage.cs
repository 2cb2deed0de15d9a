/*
 * Pre-level ready message. ShowStartMessage sets the text, shows the object and yields until
 * Finished runs, so a caller can yield on it to wait for the intro. Init must run first, since it
 * supplies the game manager and HUD and resets the finished flag.
 */
using System.Collections;
using UnityEngine;

public class UIStartMessage : MonoBehaviour
{
    [SerializeField]
    private UILabel readyText;

    private bool _finished = false;

    private GameManager _gameManager;

    private InGameHud _gameHUD;

    public IEnumerator ShowStartMessage()
    {
        if (_gameManager.Timeline.levelDefinition.gameType == LevelDefinition.GameType.Story)
        {
            // Story levels format chaosText with the level's total time rounded down, for example
            // 90.7 seconds becomes 90.
            readyText.text = string.Format(_gameHUD.menuText.chaosText, Mathf.FloorToInt(_gameManager.Timeline.levelDefinition.TotalTime));
        }
        else
        {
            readyText.text = _gameHUD.menuText.readyText;
        }

        gameObject.SetActive(true);
        while (!_finished)
        {
            yield return null;
        }
    }

    public void Init (GameManager gameManager)
    {
        gameObject.SetActive(false);
        _gameManager = gameManager;
        _gameHUD = _gameManager.InGameHUD;
        _finished = false;
    }

    private void ShowGoText()
    {
        readyText.text = _gameHUD.menuText.goText;
    }

    /// <summary>
    /// Hiding the object and setting _finished ends the wait in ShowStartMessage on its next frame.
    /// </summary>
    private void Finished()
    {
        gameObject.SetActive(false);
        _finished = true;
    }
}
