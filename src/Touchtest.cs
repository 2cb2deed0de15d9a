/*
 * Test screen for InputManager touch handling. On-screen buttons choose whether
 * UpdateTouchControls runs from Update or from FixedUpdate, and a slider sets
 * Application.targetFrameRate from 0 to 200. Swipe and tap callbacks log to the console and append
 * to a short list drawn on screen.
 */
using UnityEngine;
using System.Collections.Generic;

public class Touchtest : MonoBehaviour {

	InputManager _inputManager;
	bool fixedUpdate;
	
	void Start()
	{
		_inputManager = new InputManager();
		useGUILayout = false;
		    Application.targetFrameRate = 60;
	}
	private List<string> consoleOutput = new List<string>();
	
	void OnGUI()
	{
		if( GUI.Button( new Rect( 0, 0, 200, 100 ), "Update" ) )
		{
			fixedUpdate = false;
		}
		if( GUI.Button( new Rect( 250, 0, 200, 100 ), "Fixed Update" ) )
		{
			fixedUpdate = true;
		}
		
		GUI.Label(new Rect(0,80,200,120), "Swipe " + Application.targetFrameRate);
		
		    // The slider value is truncated to int, so fractional positions round down.
		    Application.targetFrameRate = (int)GUI.HorizontalSlider(new Rect(0, 120, Screen.width, 50), Application.targetFrameRate, 0, 200, GUI.skin.box, GUI.skin.box);
		for( int i = 0; i < consoleOutput.Count; i++ )
		{
			GUI.Label(new Rect(0, 220 + ( i * 50 ),200,200),consoleOutput[i]);
		}
		// Removes one entry per OnGUI call while more than two are held, so the list settles at
		// two lines even after a burst.
		if( consoleOutput.Count > 2 )
		{
			consoleOutput.RemoveAt(0);
		}
	}
	
	void Update()
	{
		if( ! fixedUpdate )
		{
			_inputManager.UpdateTouchControls (
			(InputManager.SwipeInfo swipeinfo) => {
				Debug.Log("Swiped " + swipeinfo.delta);
				consoleOutput.Add("Swiped " + swipeinfo.delta);
			},
			(InputManager.TapInfo tapInfo) => {
				Debug.Log("Tapped " + tapInfo.isDoubleTap);
				consoleOutput.Add("Tap " + tapInfo.isDoubleTap);
			});
		}
	}
	
	void FixedUpdate()
	{
		if( fixedUpdate )
		{	
			_inputManager.UpdateTouchControls (
			(InputManager.SwipeInfo swipeinfo) => {
				Debug.Log("Swiped " + swipeinfo.delta);
				consoleOutput.Add("Swiped " + swipeinfo.delta);
			},
			(InputManager.TapInfo tapInfo) => {
				Debug.Log("Tapped " + tapInfo.isDoubleTap);
				consoleOutput.Add("Tap " + tapInfo.isDoubleTap);
			});
		}
	}
}
