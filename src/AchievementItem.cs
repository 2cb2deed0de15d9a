/*
 * Fills one achievement row: Init shows a platform achievement description, and SetLabel shows a
 * configured achievement with its completion percentage, tinting the background once it is
 * achieved.
 */
using UnityEngine;
using LitJson;

public class AchievementItem : MonoBehaviour
{
	[SerializeField]
	Color	achievedColor;
	[SerializeField]
	UITexture				icon;
	[SerializeField]
	UILabel					labelTitle;
	[SerializeField]
	UILabel					labelDetail;
	[SerializeField]
	UISprite				bgAchieved;
	
	public void Init(UnityEngine.SocialPlatforms.IAchievementDescription ad)
	{
		labelTitle.text = ad.title;
		labelDetail.text = ad.achievedDescription;
	}

	public void SetLabel(AchievementsSettings.Achievement setting, Achievements.AchievementProgress progress)
	{

		float pct = 0;

		if (progress != null) {

			// Progress is capped at 1 before scaling and then rounded up, so 3 of 7 gives
			// ceil(42.857) = 43, and overshooting progress stays at 100.
			pct = Mathf.CeilToInt(Mathf.Min (1, (float)progress.progress / setting.totalProgress) * 100);

			if (progress.achieved) {
				pct = 100;
				bgAchieved.color = achievedColor;
			}

		}

		labelTitle.text = pct + "% " + setting.displayName;
		labelDetail.text = setting.description;
		icon.mainTexture = setting.iconComplete;
	}

	void OnDestroy()
	{
		// Just in case we loaded a crapton of textures we should dispose of them ASAP
		icon.mainTexture = null;
	}
}
