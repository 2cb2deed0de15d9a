/*
 * Runs the main menu: on start it tries a Play Games sign-in if needed, shows the coin balance
 * and, for a Facebook user, alerts who is just ahead on the score list. The balance lives in
 * UserSession's game state; AddCoins and RemoveCoins change it, refresh the label and save at
 * once. Button handlers open the Facebook and Twitter pages from AppInfo or show the leaderboard.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Facebook.MiniJSON;

public class MainMenuController : BaseMenuController {
	
	[SerializeField]
	private SceneLoader _sceneLoader;
	[SerializeField]
	private UILabel _coins;
	[SerializeField]
	private SocialPanel social;
	[SerializeField]
	private GameObject coinRoot;
	
	public SceneLoader SceneLoader
	{
		get
		{
			return _sceneLoader;
		}
	}
	
	public GameObject CoinRoot
	{
		get
		{
			return coinRoot;
		}
	}
	
	public SocialPanel Social
	{
		get
		{
			return social;
		}
	}
	
		public int Coins
		{
			get
			{
				return UserSession.Instance.GameState.coins;
			}
			set
			{
				UserSession.Instance.GameState.coins = value;
			}
		}
	
	void Start ()
	{
		if (!GameCentreManager.LoggedIn)
		{
			GameCentreManager.Authenticate((bool success) =>
				{
					if (!success)
					{
						Debug.LogWarning("Failed to log into Game Center");
					}
				}
			);
		}
		
		// The n0 format adds group separators and no decimals, e.g. 12345 shows as 12,345 in an
		// English culture.
		_coins.text = string.Format("{0:n0}", Coins);
		
		if (FacebookFacade.LoggedIn)
		{
			FacebookFacade.GetScores((bool success, List<Dictionary<string, object>> list, string userID) =>
				{
					if (success)
					{
						var currentPlayerIndex = list.FindIndex((item) =>
								{
									var user = item["user"] as Dictionary<string, object>;
									var id = user["id"] as string;
									return id == userID;
								}
							);

						// Someone must come before the player in the list; index 0 or not found
						// (-1) shows no alert.
						if (currentPlayerIndex > 0)
						{
							var currentPlayer = list[currentPlayerIndex];
							var currentPlayerScore = int.Parse(currentPlayer["score"].ToString());

							var opponent = list[currentPlayerIndex - 1];
							var opponentScore = int.Parse(opponent["score"].ToString());
							var opponentUser = opponent["user"] as Dictionary<string, object>;
							var opponentID = opponentUser["id"] as string;
							var opponentName = opponentUser["name"] as string;

							// The entry just before the player is the opponent, e.g. opponent 1000
							// and player 800 reads "200 points ahead".
							var alertText = string.Format("{0} is {1:n0} points ahead!", opponentName, opponentScore - currentPlayerScore);
							// A cached picture is shown at once; otherwise it is fetched, cached
							// by id, then shown.
							if (FacebookFacade.picCache.ContainsKey(opponentID))
							{
								UIAlert.Instance.ShowAlert(alertText, FacebookFacade.picCache[opponentID]);
							}
							else
							{
								FacebookFacade.GetPicForID(opponentID, (tex) =>
									{
										FacebookFacade.picCache[opponentID] = tex;
										UIAlert.Instance.ShowAlert(alertText, tex);
									}
								);
							}
						}
					}
				}
			);
		}
	}
	
	private IEnumerator LoadImage(Action<Texture> onDone)
	{
		WWW imageReq = new WWW("http://studio.example/blog/header.jpg");
		
		// Waits for the download to finish before handing its texture to onDone.
		yield return imageReq;
		
		onDone(imageReq.textureNonReadable);
	}
	
	public void Refresh()
	{
		_coins.text = string.Format("{0:n0}", Coins);
	}
	
	public bool RemoveCoins(int amount)
	{
		Coins -= amount;
		_coins.text = string.Format("{0:n0}", Coins);
		
		// Saving right after the change keeps the stored balance in step with the label.
		UserSession.Instance.Save();
		
		return true;
	}
	
	public bool AddCoins(int amount)
	{
		Coins += amount;
		_coins.text = string.Format("{0:n0}", Coins);
		
		UserSession.Instance.Save();
		
		return true;
	}
	
	void OnFacebookPage(GameObject go)
	{
		Application.OpenURL(AppInfo.FacebookURL);
	}
	
	void OnTwitterPage(GameObject go)
	{
		Application.OpenURL(AppInfo.TwitterURL);
	}

	void OnGameCenterPage(GameObject go)
	{
		GameCentreManager.OpenPage();
	}
}
