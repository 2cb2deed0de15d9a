using UnityEngine;


/// <summary>
/// Fills the statistics text and offers a share button that pays a one-time coin reward.
/// </summary>
public class StatsController : MonoBehaviour {
	

	[SerializeField]
	UILabel labelStats;

	[SerializeField]
	CreateSnapshot snapShot;

	[SerializeField]
	UIButtonMessage shareButton;

	MainMenuController _controller;
	string _template;

	public void Init(MainMenuController controller)
	{
		_controller = controller;
		GameState gameState = UserSession.Instance.GameState;
		PlayerStatistics stats = gameState.Statistics;
		// The label's own text is the format template, holding placeholders 0 to 5 in the order of
		// the arguments. It is kept from the first call, so a later Init fills it again.
		if (_template == null) _template = labelStats.text;
		labelStats.text = string.Format(_template, 
		                                stats.score,
		                                GameUtil.FormatTime(stats.totalGameTime),
		                                stats.numOfEnemyKilled,
		                                stats.chestOpen,
		                                stats.coinGet,
		                                stats.numOfDeath);
		// Removing before adding keeps exactly one handler when Init runs more than once.
		shareButton.OnReleased -= PostToFacebook;
		shareButton.OnReleased += PostToFacebook;
	}

	void PostToFacebook()
	{
		GameState gameState = UserSession.Instance.GameState;
		CreateSnapshot snapShot = Instantiate(this.snapShot) as CreateSnapshot;
		snapShot.Init(true, success => {
			// hasShared limits the 100-coin reward to the first successful share.
			if (success && !gameState.hasShared)
			{
				_controller.AddCoins(100);
				gameState.hasShared = true;
				ConfirmPanel.Instance.ShowConfirm("Thanks for sharing. Here is 100 coins!", "Ok");
			}
		});
	}
}
