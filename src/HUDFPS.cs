/*
 * Caps the frame rate at 60 and removes the attached GUIText component on Awake.
 */
using UnityEngine;

public class HUDFPS : MonoBehaviour 
{
	private void Awake()
	{
		Application.targetFrameRate = 60;
		Destroy(guiText);
	}
}
