/*
 * Waits one second after the scene starts, then loads the scene named in the static sceneToLoad.
 */
using UnityEngine;
using System.Collections;

public class PreloaderController : MonoBehaviour {

    public UILabel labelPercent = null;
    public UIFilledSprite filledSpriteLoadingBar = null;

    /// <summary>
    /// Must be set before this scene's Start runs.
    /// </summary>
    public static string sceneToLoad;

    protected void Awake()
    {
    }

	// Use this for initialization
    IEnumerator Start()
    {
        yield return new WaitForSeconds(1f); //For animation to play
        Application.LoadLevel(sceneToLoad);
	}
}
