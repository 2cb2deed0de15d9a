/*
 * Shows a modal panel where the player picks story or survival mode, then confirms or cancels.
 * Instance builds the panel from a prefab on first use; Show slides it in, rewires the buttons and
 * refreshes the description. The chosen mode stays in a static field that other code reads through
 * SelectedGameType.
 */
using UnityEngine;
using HaloSnap;
using System;

public class GameModePanel : StaticUI {
	[SerializeField]
	private GameObject panelContainer;
	[SerializeField]
	private UISprite panelBlocker;
	[SerializeField]
	private UILabel _labelModeDescription;
	[SerializeField]
	private UIButtonMessage _buttonOK;
	[SerializeField]
	private UIButtonMessage _buttonCancel;
	[SerializeField]
	private UIButtonMessage _buttonStoryMode;
	[SerializeField]
	private UIButtonMessage _buttonChaosMode;
	[SerializeField]
	private MenuText _menuText;
	
	/// <summary>
	/// Static, so the choice outlives the panel and keeps the enum's default value until a mode
	/// button is pressed.
	/// </summary>
	static LevelDefinition.GameType _selectedGameType;
	
	static GameModePanel _instance = null;
	public static LevelDefinition.GameType SelectedGameType
	{
		get
		{
			return _selectedGameType;
		}
	}
	
	public static GameModePanel Instance
	{
		get
		{
					if (_instance == null)
					{
						var loaded = Resources.Load("Prefabs/Menu/Game Mode Panel");
						var go = Instantiate(loaded) as GameObject;
						
						foreach (Transform child in go.transform)
						{
							// Children are flagged DontSave, which keeps them out of saved scenes.
							child.gameObject.hideFlags = HideFlags.DontSave;
						}
						
						_instance = go.GetComponent<GameModePanel>();
					}
			
			return _instance;
		}
	}
	
	void OnDestroy()
	{
		// Only the instance's own object goes; no fresh panel is built just to be destroyed.
		if (_instance == this)
		{
			Destroy(_instance.gameObject);
		}
		Resources.UnloadUnusedAssets();
	}
	
	
	public void Show(System.Action onOK = null, System.Action onCancel = null)
	{
		Setup();
		
		gameObject.SetActive(true);
	
		UpdateUI();
		
		// Handlers are reassigned on every Show, so only the latest onOK and onCancel are ever
		// called.
		_buttonStoryMode.OnReleased = () =>
		{
			_selectedGameType = LevelDefinition.GameType.Story;
			UpdateUI();
		};
		
		_buttonChaosMode.OnReleased = () =>
		{
			_selectedGameType = LevelDefinition.GameType.Survival;
			UpdateUI();
		};
		
		_buttonOK.OnReleased = () =>
		{
			Hide();
			
			if (onOK != null)
			{
				onOK();
			}
		};
		
		_buttonCancel.OnReleased = () =>
		{
			Hide();
			
			if (onCancel != null)
			{
				onCancel();
			}
		};
	}
	
	public void Hide()
	{
		gameObject.SetActive(false);
	}
	
	void UpdateUI()
	{
		// Any type other than Story shows the chaos text and checks the chaos box.
		if (_selectedGameType == LevelDefinition.GameType.Story)
		{
			_labelModeDescription.text = _menuText.gameModeStoryDescriptionText;
			
			_buttonStoryMode.GetComponent<UICheckbox>().isChecked = true;
		}
		else
		{
			_labelModeDescription.text = _menuText.gameModeChaosDescriptionText;
			
			_buttonChaosMode.GetComponent<UICheckbox>().isChecked = true;
		}
		
	}
	
	void Setup()
	{
		AttachToUI(-200);
		
		var duration = 0.5f;
		
		var root = NGUITools.FindInParents<UIRoot>(gameObject);
		var xf = panelContainer.transform;
		// Starts the container one UIRoot manualHeight above its rest position, then tweens it to
		// zero over 0.5 seconds while the blocker fades from clear to white at 0.9 alpha.
		xf.localPosition = root.manualHeight * Vector3.up;
		
		var tween = TweenPosition.Begin(xf.gameObject, duration, Vector3.zero);
		tween.method = UITweener.Method.EaseInOut;
		
		var tweenColor = TweenColor.Begin(panelBlocker.gameObject, duration, Color.black);
		tweenColor.from = Color.clear;
		tweenColor.to = new Color(1f, 1f, 1f, .9f);
	}
	
	void OnDisable()
	{
		
	}
}
