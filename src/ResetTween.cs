/*
 * Re-enables the UITweener on this object and resets it when ResetAnim is invoked.
 */
using UnityEngine;

public class ResetTween : MonoBehaviour 
{
	private void ResetAnim(GameObject go)
	{
		UITweener tween = GetComponent<UITweener>();
		tween.enabled = true;
		tween.Reset();		
	}
}
