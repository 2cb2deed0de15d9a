/*
 * Runs the character selection menu. It spawns the chosen character's model, lets the player
 * rotate it by dragging and cycle through characters, shows speed and attack-speed star ratings
 * with a price, and sells locked characters for coins. Start loads unlock state and spawns the
 * saved selection, while Enter and Leave animate the panel and start or stop the drag loop.
 * SpawnCharacter is the shared path that swaps the model and refreshes the name, unlock button,
 * ratings and price. The selection is written back to the game parameters only when the shown
 * character is unlocked.
 */
using LitJson;
using System;
using UnityEngine;
using System.Collections;

public class PlayerSelectController : BaseMenuController
{
	[SerializeField]
	UILabel								labelName;
	[SerializeField]
	UILabel								priceLabel;
	[SerializeField]
	GameObject							priceRoot;
	[SerializeField]
	UIButtonMessage						unlockButton;
	[SerializeField]
	GameObject							particleUnlock;
	[SerializeField]
	GameObject							particleHit;
	[SerializeField]
	StoreParameters						storeParameters;
	[SerializeField]
	CharacterInfo[]						characterInfos;
	[SerializeField]
	Transform							spawnPoint;
	[SerializeField]
	MainMenuController					menuController;
	[SerializeField]
	UITable								attackSpeedRatingTable;
	[SerializeField]
	UITable								speedRatingTable;
	[SerializeField]
	GameObject							fullStar;
	[SerializeField]
	GameObject							halfStar;
	[SerializeField]
	MenuText							menuText;
	[SerializeField]
	GameObject							panelMain;

	/// <summary>
	/// Index into characterInfos of the character on show; it can point at a locked one while
	/// browsing.
	/// </summary>
	int									_selectedIndex;
	GameObject							_spawnedCharacter;
	GameParameters						_gameParameters;
	GameState							_gameState;

	//=========================
	[Serializable]
	class CharacterInfo
	{
		/// <summary>
		/// Set from saved state in Start or after a purchase; locked characters show their price
		/// and the unlock button.
		/// </summary>
		public bool						unlocked;
		public PlayerParameterPreset	preset;
	}

	//=============

	public override void Enter ()
	{
		gameObject.SetActive (true);

		SpringIn (panelMain, () => {
			StopAllCoroutines ();
			StartCoroutine (UpdateLoop ());
			menuController.CoinRoot.SetActive (true);
		});

		_selectedIndex = _gameParameters.inParameters.selectedPlayer;
		unlockButton.gameObject.SetActive (false);

		UpdateRatings (characterInfos [_selectedIndex]);
		UpdatePrice (characterInfos [_selectedIndex]);
	}

	public override void Leave ()
	{
		menuController.CoinRoot.SetActive (false);

		SpringOut (panelMain);
		ClearTable (speedRatingTable);
		ClearTable (attackSpeedRatingTable);

		// Leave reuses this so the selection is committed on every exit from the menu.
		OnDestroy ();

		// When leaving on a locked character, the saved selection's model is spawned back, so the
		// scene shows the character that will be played.
		if (!characterInfos [_selectedIndex].unlocked) {
			StartCoroutine (SpawnCharacter (_gameParameters.inParameters.selectedPlayer));

		}
	}
		
	void Start ()
	{
		_gameParameters = GameParameters.Instance;
		_gameState = UserSession.Instance.GameState;

		StartCoroutine (SpawnCharacter (_gameParameters.inParameters.selectedPlayer, () => {
			unlockButton.gameObject.SetActive (false);
		}));
		_selectedIndex = _gameParameters.inParameters.selectedPlayer;

		foreach (var info in characterInfos) {
			// Matching is by preset name against the saved list of unlocked characters.
			if (_gameState.UnlockedCharacters.Contains (info.preset.name)) {
				info.unlocked = true;
			}
		}
	}

	/// <summary>
	/// Besides stopping coroutines, this commits _selectedIndex to the game parameters when that
	/// character is unlocked.
	/// </summary>
	void OnDestroy ()
	{
		StopAllCoroutines ();

		if (characterInfos [_selectedIndex].unlocked) {
			_gameParameters.inParameters.selectedPlayer = _selectedIndex;
		} 
	}

	IEnumerator UpdateLoop ()
	{	
		InputManager manager = new InputManager ();
		float velocity = 0;
	
		while (true) {

			if (_spawnedCharacter != null) {
				manager.UpdateTouchControls (
					(begin) => {
					
				}, 
					(move) => {
						// Swipe around
						velocity += -move.pos.x * Time.deltaTime;
					
					}, (end) => {
					
					
				});
			
				// Drag velocity decays toward zero every frame, so the model slows down smoothly
				// after a drag.
				velocity = Mathf.Lerp (velocity, 0, Time.deltaTime * 2.0f);
			
				_spawnedCharacter.transform.Rotate (0, velocity, 0);
			}
		
			yield return null;
		}
	}
		
	int GetPrice (string name)
	{
		foreach (var temp in storeParameters.characters) {
			// Returns the price of the first store entry whose title contains the name, or 0 when
			// none does.
			if (temp.title.Contains (name)) {
				return temp.price;
			}
		}

		return 0;
	}

	IEnumerator SpawnCharacter (int index, System.Action onDone = null)
	{
		var tweenTime = 0.25f;

		// The old model is replaced only after this short delay.
		yield return new WaitForSeconds (tweenTime);

		if (_spawnedCharacter != null) {
			Destroy (_spawnedCharacter.gameObject);
		}
	
		_spawnedCharacter = Instantiate (characterInfos [index].preset.model, spawnPoint.transform.position, spawnPoint.rotation) as GameObject;

		if (!characterInfos [index].unlocked) {
			unlockButton.gameObject.SetActive (true);
		} else {
			unlockButton.gameObject.SetActive (false);
		}

		labelName.text = characterInfos [index].preset.name;
		Instantiate (particleHit, spawnPoint.transform.position + Vector3.down * 5.0f, Quaternion.Euler (90, 0, 0));
		UpdateRatings (characterInfos [index]);
		UpdatePrice (characterInfos [index]);
	
		yield return new WaitForSeconds (1);

		if (onDone != null) {
			onDone ();
		}
	}

	void UpdatePrice (CharacterInfo info)
	{
		priceRoot.SetActive (!info.unlocked);
		priceLabel.text = string.Format ("{0:n0}", GetPrice (info.preset.name));

	}

	void UpdateRatings (CharacterInfo info)
	{
		ClearTable (speedRatingTable);
		ClearTable (attackSpeedRatingTable);

		UpdateRatingTable (attackSpeedRatingTable, info.preset.attackSpeedRating);
		UpdateRatingTable (speedRatingTable, info.preset.speedRating);
	}

	void ClearTable (UITable table)
	{
		var gameObjects = new System.Collections.Generic.List<Transform> ();
	
		if (table != null) {
			foreach (Transform child in table.transform) {
				gameObjects.Add (child);
			}
		}

		foreach (var go in gameObjects) {
			NGUITools.Destroy (go.gameObject);
		}

		table.repositionNow = true;
	}

	void UpdateRatingTable (UITable table, float rating)
	{
		var fullCount = Mathf.FloorToInt (rating);

		for (int i = 0; i < fullCount; i++) {
			var go = Instantiate (fullStar) as GameObject;
			NGUITools.SetActive (go.gameObject, table.gameObject.activeSelf);
			GameUtil.Attach (table.transform, go.transform, true);
		}

		// rating * 10 % 10 is non-zero when the first decimal is: 2.5 gives 25 % 10 = 5, so two
		// full stars and one half star, while 3.0 gives three full stars.
		var hasHalf = (rating * 10 % 10) != 0;

		if (hasHalf) {
			var go = Instantiate (halfStar) as GameObject;
			NGUITools.SetActive (go.gameObject, table.gameObject.activeSelf);
			GameUtil.Attach (table.transform, go.transform, true);
		}

		table.Reposition ();
	}

	void OnNext (GameObject go = null)
	{
		// Wraps around: with four characters, next from index 3 goes to 0.
		_selectedIndex = (_selectedIndex == characterInfos.Length - 1) ? 0 : (_selectedIndex + 1);

		StartCoroutine (SpawnCharacter (_selectedIndex, () => {

		}));
	}

	void OnPrevious (GameObject go = null)
	{
		// Previous from index 0 wraps to the last index.
		_selectedIndex = (_selectedIndex == 0) ? characterInfos.Length - 1 : (_selectedIndex - 1);
	
		StartCoroutine (SpawnCharacter (_selectedIndex, () => {
		
		}));
	}

	void OnUnlock (GameObject go)
	{
		var info = characterInfos [_selectedIndex];
		var preset = info.preset;

		// With too few coins only a notice is shown; otherwise the confirm callback deducts the
		// coins, marks the character unlocked, records it and saves the session.
		if (GetPrice (preset.name) > menuController.Coins) {
			ConfirmPanel.Instance.ShowChoice (true, menuText.notEnoughCoinText, () => {
			}, menuText.yesText, menuText.noText, true);
		} else {

			ConfirmPanel.Instance.ShowChoice (true, string.Format (menuText.unlockQuestionText, preset.name, GetPrice (preset.name)), () => {

				if (!menuController.RemoveCoins (GetPrice (preset.name))) {
					Debug.LogError ("Failed to remove coins");
				}

				info.unlocked = true;
				Instantiate (particleUnlock, spawnPoint.transform.position + Vector3.down * 5.0f, Quaternion.Euler (90, 0, 0));
				
				unlockButton.gameObject.SetActive (false);
				_gameState.UnlockedCharacters.Add (preset.name);

				priceRoot.SetActive (false);

				// The achievement is set when the unlocked list holds one fewer entry than the
				// number of characters.
				if (_gameState.UnlockedCharacters.Count == characterInfos.Length - 1) {
					// Unlocked all
					
					Achievements.Instance.SetProgress ("ULC", 1);
				}

				UserSession.Instance.Save ();
			}, menuText.unlockText, menuText.cancelText, true);
					
		}

	}
}
