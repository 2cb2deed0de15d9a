/*
 * Plays the intro or ending story as a series of image panels with captions. Each panel fades in
 * over a background and stays until the skip button is pressed or ten seconds pass, then fades
 * out. The panel images load from Resources when a sequence starts. They are cleared and unused
 * assets unloaded before the sequence and after it ends. The ending plays automatically on Start
 * when the static gameFinished flag is set.
 */
using UnityEngine;
using System.Collections;
public class StoryController : MonoBehaviour {

    [SerializeField]
    private MenuText menuText;

    [SerializeField]
    private UILabel label;

    [SerializeField]
    private UISprite bg;

    [SerializeField]
    private UITexture[] introPanels;

    [SerializeField]
    private string[] introFileNames;

    [SerializeField]
    private UITexture[] outPanels;

    [SerializeField]
    private string[] outroFileNames;

    [SerializeField]
    private UIButtonMessage buttonSkip;

    /// <summary>
    /// Set by the skip button and cleared after each panel, so one press advances only the current
    /// panel.
    /// </summary>
    private bool _run = false;

    public static bool gameFinished = false;

    public void ShowIntro()
    {
        OnDisabled();
        // The loop runs over the file-name array, so introPanels needs at least as many entries as
        // introFileNames.
        for (int i = 0; i < introFileNames.Length; i++)
        {
            this.introPanels[i].mainTexture = Resources.Load(introFileNames[i], typeof(Texture2D)) as Texture2D;
        }
        StartCoroutine(this.Run(this.introPanels, this.menuText.storyIntro));
    }

    public void ShowEnding()
    {
        OnDisabled();
        for (int i = 0; i < outroFileNames.Length; i++)
        {
            this.outPanels[i].mainTexture = Resources.Load(outroFileNames[i], typeof(Texture2D)) as Texture2D;
        }
        StartCoroutine(this.Run(this.outPanels, this.menuText.storyEnd));
    }

    void Start()
    {
        OnDisabled();
        buttonSkip.OnReleased = () =>
        {
            _run = true;
        };

        // Cleared after use, so the ending plays only once per flag set.
        if (gameFinished)
        {
            ShowEnding();
            gameFinished = false;
        }
    }

    void OnDisabled()
    {
        NGUITools.SetActive(buttonSkip.gameObject, false);
        GameUtil.SetInactiveOff(bg);
        GameUtil.SetInactiveOff(introPanels);
        GameUtil.SetInactiveOff(outPanels);
        for (int i = 0; i < introFileNames.Length; i++)
        {
            this.introPanels[i].mainTexture = null;
        }
        for (int i = 0; i < outroFileNames.Length; i++)
        {
            this.outPanels[i].mainTexture = null;
        }
        this.label.text = string.Empty;
        // Runs after the panel textures are set to null, so textures loaded from Resources can be
        // freed.
        Resources.UnloadUnusedAssets();
    }

    IEnumerator Run(UITexture[] textures, string[] text)
    {
        float fadeTime = 0.5f;
        GameUtil.SetActiveOff(bg);
        NGUITools.SetActive(buttonSkip.gameObject, true);
        TweenColor.Begin(bg.gameObject, fadeTime, Color.white);
        // textures and text are indexed together, so text needs at least textures.Length entries.
        for (int i = 0; i < textures.Length; i++)
        {
            GameUtil.SetActiveOff(textures[i]);
            TweenColor.Begin(textures[i].gameObject, fadeTime, Color.white);
            label.text = text[i];
            TweenColor.Begin(label.gameObject, fadeTime, Color.white);
            float time = 0;
            // Holds the panel until skip is pressed or ten seconds of scaled time pass.
            while (!_run && time < 10f)
            {
                time += Time.deltaTime;
                yield return null;
            }
            TweenColor.Begin(textures[i].gameObject, fadeTime, Color.clear);
            TweenColor.Begin(label.gameObject, fadeTime, Color.clear);
            // Waits for the fade-out before clearing the skip flag, so a press during the fade
            // still counts for this panel.
            yield return new WaitForSeconds(fadeTime);
            _run = false;
        }
        // Set only after every panel has played, for both the intro and the ending.
        UserSession.Instance.GameState.storyViewed = true;
        TweenColor.Begin(bg.gameObject, fadeTime, Color.clear);
        OnDisabled();
    }
}
