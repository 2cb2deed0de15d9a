/*
 * Shows an achievement toast from a panel prefab that Instance loads on first use. ShowAchievement
 * restarts Show, which plays the panel animation once with the display name and complete icon,
 * then swaps in the description and plays the animation again.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SocialPlatforms;

public class UIAchievements : StaticUI 
{
    [SerializeField]
    UITexture texture = null;
    [SerializeField]
    UILabel labelDescription = null;
    [SerializeField]
    Animation anim = null;

    static UIAchievements _instance;
    public static UIAchievements Instance
    {
        get
        {
            // The prefab loads only while no instance exists, and its direct children are marked
            // DontSave.
            if (_instance == null)
            {
                Object prefab = Resources.Load("Prefabs/Menu/Panel Achievement");
                GameObject rootGO = Instantiate(prefab) as GameObject;

                foreach (Transform childTransform in rootGO.transform)
                {
                    childTransform.gameObject.hideFlags = HideFlags.DontSave;
                }

                _instance = rootGO.GetComponent<UIAchievements>();
            }
            return _instance;
        }
    }

    public void ShowAchievement(AchievementsSettings.Achievement achievement)
    {
        gameObject.SetActive(true);
        // A Show still running is stopped, so a new achievement restarts the sequence instead of
        // mixing texts.
        StopAllCoroutines();
        StartCoroutine(Show(achievement));
    }

    public void Preload()
    {
        gameObject.SetActive(false);
    }

    void Awake()
    {
        AttachToUI(-100);
    }

    void OnDestroy()
    {
        if (Instance != null)
        {
            Destroy(Instance.gameObject);
        }

        Resources.UnloadUnusedAssets();
    }


    IEnumerator Show(AchievementsSettings.Achievement achievement)
    {
        labelDescription.text = achievement.displayName;
        texture.mainTexture = achievement.iconComplete;

        anim.Rewind();
        anim.Play();

        // Waits frame by frame until the clip's normalized time reaches 1, meaning one full play.
        while (anim[anim.clip.name].normalizedTime < 1.0f)
            yield return null;

        labelDescription.text = achievement.description;

        anim.Rewind();
        anim.Play();
    }
}
