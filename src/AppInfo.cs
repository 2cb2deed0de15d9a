/*
 * Exposes app settings stored in one ScriptableObject asset through static read-only properties,
 * so callers never hold the asset themselves. Info loads the asset named AppInfo from a Resources
 * folder on first use and keeps it in a static field.
 */
using UnityEngine;

public class AppInfo : ScriptableObject {	
	private static AppInfo _appInfo;
	
	private static AppInfo Info
	{
		get
		{
			// Resources.Load gives null when no such asset exists, so a missing asset is retried
			// on every access and each getter then throws.
			if(_appInfo == null)
			{
				_appInfo = Resources.Load("AppInfo") as AppInfo;
			}

			return _appInfo;
		}
	}
	
	public static string TwitterConsumerKey
	{
		get{ return Info.twitterConsumerKey; }
	}
	
	public static string TwitterConsumerSecret
	{
		get{ return Info.twitterConsumerSecret; }
	}
	
	public static string BundleIdentifier
	{
		get{ return Info.bundleIdentifier; }
	}
	
	public static string AppName
	{
		get{ return Info.appName; }
	}
	
	public static string AppID
	{
		get{ return Info.appID; }
	}
	
	public static string FacebookAppID
	{
		get{ return Info.facebookAppID; }		
	}
	
	public static string FacebookURL
	{
		get{ return Info.facebookURL; }		
	}
	
	public static string TwitterURL
	{
		get{ return Info.twitterURL; }		
	}
	
	public static string LeaderBoard
	{
		get{ return Info.leaderboardAndroid; }		
	}
	
	public string twitterConsumerKey;
	public string twitterConsumerSecret;
	public string bundleIdentifier;
	public string appName;
	public string appID;
	public string facebookAppID;
	public string facebookURL;
	public string twitterURL;
	public string leaderboard;
	public string leaderboardAndroid;
	
	
	
}
