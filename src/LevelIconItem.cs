/*
 * Draws one level icon in a level select grid with lock, new and number markers, and tracks a
 * single selection across all icons through a static field. Select recolours the previously
 * selected icon and the new one, then passes the level to the controller's UpdateInfo.
 */
using UnityEngine;

public class LevelIconItem : MonoBehaviour {
	[SerializeField]
	UISprite sprite;
	[SerializeField]
	UISprite newIndicator;
	[SerializeField]
	UISprite lockIndicator;
	
	[SerializeField]
	Color selectedColor;
	[SerializeField]
	Color normalColor;
	[SerializeField]
	UILabel levelNumber;
	
	[SerializeField]
	Color lockedNormalColor;
	[SerializeField]
	Color lockedSelectedColor;
	
	bool _locked;
	
	public static LevelIconItem selectedLevelIconItem;
	
	[HideInInspector]
	public LevelSelectController levelSelectContorller;
	
	[HideInInspector]
	protected LevelItemDescription.LevelDescription _levelDescription;
	
	public bool Locked
	{
		get
		{
			return _locked;
		}
	}
	
	public LevelItemDescription.LevelDescription LevelDescription
	{
		get
		{
			return _levelDescription;
		}
	}
	
	public void Select()
	{
		// Selecting the current item again does nothing, so UpdateInfo is not repeated.
		if (selectedLevelIconItem != this)
		{
			if (selectedLevelIconItem != null)
			{
				selectedLevelIconItem.UnSelected();				
			}	
			
			if (Locked)
			{
				sprite.color = lockedSelectedColor;
			}
			else
			{
				sprite.color = selectedColor;	
			}
			
			levelSelectContorller.UpdateInfo(_levelDescription, Locked);
			
			selectedLevelIconItem = this;
		}
		
	}
	
	protected void UnSelected()
	{
		if (Locked)
		{
			sprite.color = lockedNormalColor;
		}	
		else
		{
			sprite.color = normalColor;
		}
	}
	
	public void Init(bool locked, bool isNewlyUnlocked, LevelItemDescription.LevelDescription levelDescription)
	{
		newIndicator.enabled = isNewlyUnlocked;
		lockIndicator.enabled = locked;
		// The number label is hidden for locked levels, leaving only the lock icon.
		levelNumber.enabled = !locked;
		levelNumber.text = levelDescription.displayIndex.ToString();
		
		_levelDescription = levelDescription;
		
		_locked = locked;
		
		// Unlocked icons keep whatever colour the sprite already has until they are selected.
		if (locked)
		{
			sprite.color = lockedNormalColor;
		}
	}
}
