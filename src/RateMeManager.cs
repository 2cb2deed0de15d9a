/*
 * Sends the player to rate the app and records in PlayerPrefs that it happened. Rate opens the
 * Android store page for the current package and reports success at once; onRatePopUpClose handles
 * an iOS rate popup's result.
 */
using UnityEngine;

public static class RateMeManager
{
	private static System.Action<bool> _onComplete;
	
	public static bool HasRatedOrCancelled
	{
		get
		{
			// Only the key's presence counts; its value is never read.
			return PlayerPrefs.HasKey("player-has-rated");
		}	
	}
	
	public static void Rate(System.Action<bool> onComplete)
	{
		_onComplete = onComplete;

var jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
var obj_Activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
string packageName = obj_Activity.Call<string>("getPackageName");

			Application.OpenURL("market://details?id=" + packageName);

			PlayerPrefs.SetInt("player-has-rated", 1);
			_onComplete(true);
		
	}
	
	private static void onRatePopUpClose(CEvent e)
	{
		var popUp = e.dispatcher as IOSRateUsPopUp;
		
		popUp.removeEventListener("complete", onRatePopUpClose);
			
		var dialogResult = (IOSDialogResult)e.data;
		
		var retVal = false;
		
		// Rated and declined both set the key and report true; remind leaves it unset and reports
		// false, so the prompt can return.
		switch(dialogResult)
		{
			case IOSDialogResult.RATED:
				PlayerPrefs.SetInt("player-has-rated", 1);
				retVal = true;
				break;
			
			case IOSDialogResult.REMIND:
				break;
			
			case IOSDialogResult.DECLINED:
				PlayerPrefs.SetInt("player-has-rated", 1);
				retVal = true;
				break;
		}
		
		if (_onComplete != null && _onComplete.Target != null)
		{
			_onComplete(retVal);
		}
	}
}
