/*
 * Pause overlay for a running level. Init wires every button. The pause button either shows this
 * menu and pauses the game flow, or runs a three-second countdown that unpauses it. Retry and quit
 * ask for confirmation first. The vibrate and hint toggles flip saved GameState flags and relabel
 * themselves, and the sound and music checkboxes write AudioOption. Show and Hide swap visibility
 * between this menu and the pause button. Init must run before any press, since it stores the
 * GameManager that ResumeCoroutine uses.
 */
using UnityEngine;
using System.Collections;

public class PauseMenu : MonoBehaviour
{
    [SerializeField]
    private UIButtonMessage buttonRetry;

    [SerializeField]
    private UIButtonMessage buttonQuit;

    [SerializeField]
    private UICheckbox buttonSound;

    [SerializeField]
    private UICheckbox buttonMusic;

    [SerializeField]
    private UIButtonMessage buttonClose;

    [SerializeField]
    private UIButtonMessage buttonPause;

    [SerializeField]
    private GenericObject buttonVibrate;

    [SerializeField]
    private GenericObject buttonHint;

    [SerializeField]
    private GameObject pauseMenuContent;

    [SerializeField]
    private UILabel countdownLabel;

    private GameManager _gameManager;

    public void Init(GameManager gameManager)
    {
        // Hide leaves only the pause button visible. The content and countdown label are reset so
        // the next pause starts from the menu.
        Hide();
        pauseMenuContent.SetActive(true);
        countdownLabel.enabled = false;
        _gameManager = gameManager;
        InGameHud hud = gameManager.InGameHUD;
        UserSession userSession = UserSession.Instance;
        buttonRetry.OnReleased = delegate()
        {
            ConfirmPanel.Instance.ShowChoice(
                            true,
                            hud.menuText.restartGameText,
                            delegate()
                            {
                                gameManager.RestartCurrentLevel();
                            },
                            delegate() { },
                            hud.menuText.yesText, hud.menuText.noText, false);
        };

        buttonQuit.OnReleased = delegate()
        {
            ConfirmPanel.Instance.ShowChoice(
                           true,
                           hud.menuText.quitGameText,
                           delegate()
                           {
                               // Quitting records a loss, and statistics and the session are saved
                               // before the level is left.
                               GameParameters.Instance.outParameters.win = false;
                               gameManager.GameFlow.SavePlayerStatistics();
                               UserSession.Instance.Save();
                               gameManager.QuitCurrentLevel();
                           },
                           delegate() { },
                           hud.menuText.yesText, hud.menuText.noText, false);
        };

        buttonClose.OnReleased = delegate()
        {
            StartCoroutine(ResumeCoroutine());
        };

        buttonVibrate.ButtonA.OnReleased = delegate()
        {
            userSession.GameState.vibrateOn = !userSession.GameState.vibrateOn;
            // The label uses color-tag markup to highlight the on or off word.
            buttonVibrate.Label.text = userSession.GameState.vibrateOn ? "vibrate [FFFF00]on[-]" : "vibrate [FFFF00]off[-]";
        };

        buttonHint.ButtonA.OnReleased = delegate()
        {
            userSession.GameState.hintOn = !userSession.GameState.hintOn;
            // Hint.Active is updated too, so the change applies at once, including clearing queued
            // hints.
            gameManager.Hint.Active = userSession.GameState.hintOn;

            buttonHint.Label.text = userSession.GameState.hintOn ? "hint [FFFF00]on[-]" : "hint [FFFF00]off[-]";
        };

        buttonSound.onStateChange = (bool state) =>
        {
            AudioOption.soundOn = state;
        };

        buttonMusic.onStateChange = (bool state) =>
        {
            AudioOption.musicOn = state;
        };

        buttonPause.OnReleased = delegate()
        {
            // One button both pauses and resumes, depending on the current pause state.
            if (!gameManager.GameFlow.Paused)
            {
                Show();
                gameManager.GameFlow.SwitchPause();
            }
            else
            {
                StartCoroutine(ResumeCoroutine());
            }
        };

        // Controls are set from the current settings, so they match before the first toggle.
        buttonMusic.isChecked = AudioOption.musicOn;
        buttonSound.isChecked = AudioOption.soundOn;
        buttonVibrate.Label.text = userSession.GameState.vibrateOn ? "vibrate [FFFF00]on[-]" : "vibrate [FFFF00]off[-]";
        buttonHint.Label.text = userSession.GameState.hintOn ? "hint [FFFF00]on[-]" : "hint [FFFF00]off[-]";
    }

    IEnumerator ResumeCoroutine()
    {
        pauseMenuContent.SetActive(false);
        countdownLabel.enabled = true;
        // realtimeSinceStartup advances regardless of Time.timeScale, so the countdown runs even
        // if game time is frozen.
        float startTime = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - startTime < 3)
        {
            float timeCountDown = 3 - (Time.realtimeSinceStartup - startTime);
            // Shows 3, 2, 1. For example, 2.4 seconds left floors to 2 and displays 3.
            countdownLabel.text = (Mathf.FloorToInt(timeCountDown) + 1).ToString();
            yield return new WaitForEndOfFrame();
        }
        countdownLabel.enabled = false;
        pauseMenuContent.SetActive(true);
        // The game resumes only after the countdown, and the menu content is reactivated for the
        // next pause.
        _gameManager.GameFlow.SwitchPause();
        Hide();
    }

    public void Show()
    {
        buttonPause.gameObject.SetActive(false);
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        buttonPause.gameObject.SetActive(true);
        gameObject.SetActive(false);
    }
}
