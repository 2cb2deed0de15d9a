/*
 * Draws an immediate-mode debug panel over the values registered in GameTweaker. An unlabeled
 * 80-pixel button in the top-right corner toggles the panel. When it is open, a box covering 90%
 * of the screen holds a scrollable list with one label per key, plus controls for int and float
 * entries. Every change goes through SetTweakValue, so the registry's range check and PlayerPrefs
 * saving still apply.
 */
using UnityEngine;

public class GameTweakerUI : MonoBehaviour {

	public bool isActive;
	protected Vector2 _scrollPosition = new Vector2();
	
	public GUIStyle style;
	
	protected Rect backGround = new Rect();
	
	protected void OnGUI()
	{
		if(GUI.Button(new Rect(Screen.width - 80, 0, 80, 80), string.Empty ))
		{
			isActive = !isActive;
		}
				
		if( isActive )
		{		
			// On a 1000x800 screen the panel is 900x720, and the margins (1000-900)/2 = 50 and
			// (800-720)/2 = 40 center it.
			int width = (int)(Screen.width * 0.9f);
			int height = (int)(Screen.height * 0.9f);
			int marginX = (Screen.width - width) / 2;
			int marginY = (Screen.height - height) / 2;
			
			GameTweaker tweaker = GameTweaker.Instance;
		
			backGround = new Rect(marginX, marginY, width, height);
			GUI.Box(backGround, string.Empty );
			
			GUILayout.BeginArea(backGround);
			
			_scrollPosition = GUILayout.BeginScrollView(_scrollPosition);
				GUILayout.BeginVertical();
				
				foreach( string key in tweaker.TweakValues.Keys )
				{
					GameTweaker.TweakValue val = ( GameTweaker.TweakValue)tweaker.TweakValues[key];

					GUILayout.Label(key + " : " + val.value.ToString(), style, GUILayout.Width( backGround.width - 40 ));
					if( val.value is int )
					{
						GUILayout.BeginHorizontal(GUILayout.Width(backGround.width - 40));
						int targetVal = 0;

						// The - and + buttons step by one and rely on SetTweakValue to reject a
						// step past either end of the range.
						if(GUILayout.Button("-", GUILayout.Width(100)))
						{
							targetVal = (int)val.value - 1;
							tweaker.SetTweakValue( key, targetVal );
						}

						// The slider result is truncated to int and only sent when it differs, so
						// an untouched slider does not save on every GUI pass.
						targetVal = (int)GUILayout.HorizontalSlider((int)val.value, (int)val.minValue, (int)val.maxValue);
						if(targetVal != (int)val.value) 
						{
							tweaker.SetTweakValue( key, targetVal );
						}

						if(GUILayout.Button("+", GUILayout.Width(100)))
						{
							targetVal = (int)val.value + 1;
							tweaker.SetTweakValue( key, targetVal );
						}

						GUILayout.EndHorizontal();

				    }
					else if( val.value is float )
					{
						float targetVal = GUILayout.HorizontalSlider((float)val.value, (float)val.minValue, (float)val.maxValue, GUILayout.Width( backGround.width - 40 ));
						if(targetVal != (float)val.value) 
						{
							tweaker.SetTweakValue( key, targetVal );
						}
					}
					GUILayout.Space(20);
				}
				
				GUILayout.EndVertical();
			GUILayout.EndScrollView();
			
			GUILayout.EndArea();
		}
	}
}
