/*
 * Shows one level entry whose button either starts the level or reports it as locked. Init stores
 * the description and both callbacks and must come before Lock or Unlock, which swap the label
 * text, the lock sprites and the button's handler.
 */
using UnityEngine;
using System;

public class LevelItem : MonoBehaviour {
	
	[SerializeField]
	private UILabel labelName;
	[SerializeField]
	private UITexture imageHolder;
	
	
	[SerializeField]
	private UISprite locked;
	[SerializeField]
	private UISprite lockShade;
	
	[SerializeField]
	private UIButtonMessage buttonSelect;
	
	[SerializeField]
	private UISprite newLevelIndicator;
	
	private Action _onStart;
	private Action _onLocked;
	
	private LevelItemDescription.LevelDescription _description;
	
	public void Init(LevelItemDescription.LevelDescription description, Action onStart, Action onLocked)
	{
		labelName.text = description.displayName;
		_onStart = onStart;
		_onLocked = onLocked;
		
		_description = description;
	}
	
	public void Lock()
	{
		// The real name is hidden while locked; Unlock restores it from the stored description.
		labelName.text = "???";
		locked.gameObject.SetActive(true);
		lockShade.gameObject.SetActive(true);
		
		buttonSelect.OnReleased = _onLocked;
	}
	
	public void Unlock()
	{
		labelName.text = _description.displayName;
		locked.gameObject.SetActive(false);
		lockShade.gameObject.SetActive(false);
		
		buttonSelect.OnReleased = _onStart;
	}
	
	public void IndicateNew(bool newlyUnlocked)
	{
		NGUITools.SetActive(newLevelIndicator.gameObject, newlyUnlocked);
	}
	
	public void OnDisable()
	{
		// A disabled item keeps no handler, so Lock or Unlock must run again to give the button
		// one.
		buttonSelect.OnReleased = null;
	}
	
}
