/*
 * Shows the social panel with Facebook share and rate buttons, each swapped for a done label once
 * GameState records that action. Show hides the menu close button and Hide restores it.
 */
using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms;
using Facebook.MiniJSON;

public class SocialPanel : MonoBehaviour {
	[SerializeField]
	private MainMenuController controller;

	[SerializeField]
	private MenuText menuText;

	[SerializeField]
	private CreateSnapshot snapShot;

	[SerializeField]
	private UIButtonMessage buttonFacebook;
	[SerializeField]
	private UIButtonMessage buttonRate;

	[SerializeField]
	private UILabel labelRated;
	[SerializeField]
	private UILabel labelShared;

	public void Show()
	{
		NGUITools.SetActive(MenuController.Instance.CloseButton.gameObject, false);

		gameObject.SetActive (true);

		RefreshButtons();
	}

	void RefreshButtons()
	{
		// Each flag shows either its label or its button, never both.
		var state = UserSession.Instance.GameState;
		labelShared.gameObject.SetActive(state.hasShared);
		buttonFacebook.gameObject.SetActive(!state.hasShared);

		labelRated.gameObject.SetActive(state.hasRated);
		buttonRate.gameObject.SetActive(!state.hasRated);
	}

	void Hide(GameObject go)
	{
		NGUITools.SetActive(MenuController.Instance.CloseButton.gameObject, true);

		gameObject.SetActive (false);
	}

	void PostFacebook(GameObject go)
	{
		var state = UserSession.Instance.GameState;
		var snap = Instantiate (snapShot) as CreateSnapshot;
		// The first successful share pays 100 coins through the controller and sets hasShared;
		// later shares only reopen the panel.
		snap.Init(true, (success) =>
		{
			if (success)
			{
				Show();
				
				if(!state.hasShared)
				{
					//facebook reward
					controller.AddCoins(100);
					
					state.hasShared = true;
					ConfirmPanel.Instance.ShowConfirm("Thanks for sharing. Here is 100 coins!", "Ok");

					RefreshButtons();
				}
			}
		});
	}

	void Rate(GameObject go)
	{
		var state = UserSession.Instance.GameState;
	
		// A successful rate sets hasRated and reopens the panel, whose refresh then hides the rate
		// button.
		RateMeManager.Rate((success) =>
		{
			if (success)
			{
				state.hasRated = true;
				Show();
			}
		});
	}
}
