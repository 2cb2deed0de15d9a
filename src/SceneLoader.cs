/*
 * Changes scene after a fade-out animation. LoadLevel stores the target for PreloaderController
 * and opens the configured loading scene. LoadNextLevel loads the next scene index directly. Start
 * can trigger a load after a delay, and ClickCheck can trigger one on any left click or tap. Both
 * load clickLoadLevel through the loading scene when it is set, and the next scene otherwise.
 * _loading lets only the first request start a fade.
 */
using UnityEngine;
using System.Collections;

public class SceneLoader : MonoBehaviour
{
    [SerializeField]
    private string loadScene = "Load Screen";

    [SerializeField]
    private float delay;

    [SerializeField]
    private bool timedLoad;

    [SerializeField]
    private bool clickToSkip;

    [SerializeField]
    private string clickLoadLevel;

    private bool _loading;

    public void LoadLevel(string level)
    {
        // The target is stored before the _loading check, so a call made during a load still
        // overwrites it.
        PreloaderController.sceneToLoad = level;
        if (!_loading)
        {
            _loading = true;
            StartCoroutine(FadeAndLoad(loadScene));
        }
    }
    
    IEnumerator Start()
    {
        // targetFrameRate is application-wide, so the 60 cap holds for later scenes as well.
        Application.targetFrameRate = 60;
        if (clickToSkip)
        {
            StartCoroutine(ClickCheck());
        }
        if (timedLoad)
        {
            yield return new WaitForSeconds(delay);
            if (!string.IsNullOrEmpty(clickLoadLevel))
            {
                LoadLevel(clickLoadLevel);
            }
            else
            {
                LoadNextLevel();
            }
        }

    }

    IEnumerator ClickCheck()
    {
        while (true)
        {
            // Yielding first skips the frame this coroutine starts on, so a click from that frame
            // is not read.
            yield return null;
            if (Input.GetMouseButtonDown(0))
            {
                if (!string.IsNullOrEmpty(clickLoadLevel))
                {
                    LoadLevel(clickLoadLevel);
                }
                else
                {
                    LoadNextLevel();
                }
            }
        }
    }

    void LoadNextLevel()
    {
        if (!_loading)
        {
            _loading = true;
            StartCoroutine(FadeAndLoad(Application.loadedLevel + 1));
        }
    }

    IEnumerator FadeAndLoad(string level)
    {
        string animName = "fade out";
        animation.Play(animName);
        // Waits until the fade animation's normalized time reaches 1, one full playthrough, before
        // loading.
        while (animation[animName].normalizedTime < 1)
        {
            yield return null;
        }
        Application.LoadLevel(level);
    }


    /// <summary>
    /// Same fade as the string overload, but loads by build index.
    /// </summary>
    IEnumerator FadeAndLoad(int level)
    {
        string animName = "fade out";
        animation.Play(animName);
        while (animation[animName].normalizedTime < 1)
        {
            yield return null;
        }
        Application.LoadLevel(level);
    }
}
