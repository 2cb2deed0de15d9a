/*
 * Applies the serialized frame rate and screen orientation settings once, on Awake.
 */
using UnityEngine;

public class ScreenAutoratationSettings : MonoBehaviour 
{
	[SerializeField]
	private bool _autorotateToPortrait;
	
	[SerializeField]
	private bool _autorotateToPortraitUpsideDown;
	
	[SerializeField]
	private int _targetFrameRate = 60;
	
	[SerializeField]
	private bool _autorotateToLandscapeLeft = true;

	[SerializeField]
	private bool _autorotateToLandscapeRight = true;
	
	[SerializeField]
	private ScreenOrientation _orientation = ScreenOrientation.AutoRotation;
	
	private void Awake()
	{
		Application.targetFrameRate = _targetFrameRate;
		Screen.autorotateToLandscapeLeft = _autorotateToLandscapeLeft;
		Screen.autorotateToLandscapeRight = _autorotateToLandscapeRight;
		Screen.autorotateToPortrait = _autorotateToPortrait;
		Screen.autorotateToPortraitUpsideDown = _autorotateToPortraitUpsideDown;
		// The autorotate flags are set first. With the default AutoRotation orientation, they
		// limit rotation to the two landscape directions unless changed in the Inspector.
		Screen.orientation = _orientation;
	}
}
