/*
 * Wraps Google Play Games sign-in, leaderboard and achievement calls behind static methods that
 * take completion callbacks. The plugin answers through GPGManager events, so Init subscribes
 * once, and each request parks its callback in a static field that the matching event handler
 * later invokes. Each of these fields holds one callback, so a newer request replaces a pending
 * one's. Every public request first goes through Authenticate, which either answers at once or
 * waits for the sign-in event.
 */
using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms;
using System.Collections.Generic;
using System;


public static class GameCentreManager
{
	
	private static System.Action<bool> _verify;
	private static System.Action _successSubmitScore;
	private static System.Action<bool, IScore[]> _loadScore;

	static bool _inited = false;

	/// <summary>
	/// The _inited guard keeps the handlers from being added twice, which would make every event
	/// fire its callback twice.
	/// </summary>
	private static void Init()
	{
		if (!_inited)
		{
				GPGManager.authenticationSucceededEvent += authenticationSucceededEvent;
				GPGManager.authenticationFailedEvent += authenticationFailedEvent;
				GPGManager.submitScoreSucceededEvent += submitScoreSucceededEvent;
				GPGManager.loadScoresSucceededEvent += loadScoresSucceededEvent;
				GPGManager.loadScoresFailedEvent += loadScoresFailedEvent;

			_inited = true;
		}
	}

	public static bool LoggedIn
	{
		get
		{
			return PlayGameServices.isSignedIn();
		}
	}
	
	public static void OpenPage()
	{
		PlayGameServices.showLeaderboard(AppInfo.LeaderBoard, GPGLeaderboardTimeScope.AllTime);
	}

	public static void Authenticate(System.Action<bool> verify)
	{
		if (!_inited)
		{
			Init();
		}
		
		// Not signed in: the callback waits in _verify until authenticationSucceededEvent or
		// authenticationFailedEvent fires. Signed in: it is called at once with true, but only
		// when its Target is non-null.
		if (!PlayGameServices.isSignedIn())
		{
			_verify = verify;
			    
			PlayGameServices.authenticate();
		}
		else if (verify != null && verify.Target != null)
		{
			verify(true);
		}
		
	}
	
	public static void ReportAchievements(Achievements ach, System.Action onDone = null)
	{
		// This delegate may run later, once sign-in finishes, so onDone below can run before any
		// achievement is reported.
		Authenticate(delegate(bool authenticated) 
		{
			if (authenticated)
			{
				// Metadata is read once signed in, so it is current.
				var achievementMetadatas = PlayGameServices.getAllAchievementMetadata();
				foreach(var achievement in ach.AS.achievements)
				{
					var progress = ach[achievement.name];
					// Achievements with no local progress entry, or whose progress is not marked
					// modified, are skipped.
					if (progress == null)
					{
						continue;
					}
					
					if (!progress.modified)
					{
						continue;
					}
					
					GPGAchievementMetadata foundMetadata = null;
					// Linear search over all metadata for the entry whose achievementId equals the
					// local identify value; if several match, the last one wins.
					for(int i = 0; i < achievementMetadatas.Count; i++)
					{
						var metadata = achievementMetadatas[i];
						Debug.Log(string.Format("Achievement: {0}. Num of steps: {1}. Total steps: {2}. Progress: {3}", metadata.name, metadata.numberOfSteps, metadata.completedSteps, metadata.progress));
						
						if (metadata.achievementId == achievement.identify)
						{
							foundMetadata = metadata;
						}
					}
					
					if (foundMetadata != null)
					{
						UpdateGPAchievement(foundMetadata, achievement, progress);
					}
				
				}
			}
			
		});
		
		if (onDone != null)
		{
			onDone();
		}
		
	}
	
	//report score and process achievements
	public static void ReportScore(long score, System.Action onDone = null)
	{
		if (!_inited)
		{
			Init();
		}
		
		// Stored before sign-in so submitScoreSucceededEvent can call it once the plugin confirms
		// the submit.
		_successSubmitScore = onDone;
		
		Authenticate(delegate(bool authenticated) {
			if (authenticated)
			{
				PlayGameServices.submitScore(AppInfo.LeaderBoard, score);
			}
		});
	}
	
	public static void LoadAchievements(Action<bool, IAchievementDescription[]> onLoaded)
	{
		if (!_inited)
		{
			Init();
		}
		
		Authenticate((authenticated) =>
		{
			if (authenticated)
			{
				Social.LoadAchievementDescriptions((descriptions) =>
				{
					// An empty description array is reported as failure with null.
					if (descriptions.Length > 0)
					{
						onLoaded(true, descriptions);
					}

					else
					{
						onLoaded(false, null);
					}
				});
			}
			else
			{
				onLoaded(false, null);
			}
		});
	}
	
	public static void LoadScores(Action<bool, IScore[]> onLoaded)
	{
		if (!_inited)
		{
			Init();
		}

		// Held for loadScoresSucceededEvent or loadScoresFailedEvent, since the plugin returns
		// scores only through those events.
		_loadScore = onLoaded;
						
		Authenticate((authenticated) =>
		{
			if (authenticated)
			{
				PlayGameServices.loadScoresForLeaderboard(AppInfo.LeaderBoard, GPGLeaderboardTimeScope.AllTime, false, true);

				Debug.Log(AppInfo.LeaderBoard);
			}
			else
			{
				onLoaded(false, null);
			}
		});
	}

	private static void authenticationSucceededEvent (string param)
	{
		if (_verify != null)
		{
			_verify(true);
		}
	}

	private static void authenticationFailedEvent (string error)
	{
		if (_verify != null)
		{
			_verify(false);
		}
	}

	private static void submitScoreSucceededEvent (string leaderboardId, Dictionary<string, object> scoreReport)
	{
		if (_successSubmitScore != null)
		{
			_successSubmitScore();
		}
	}

	private static void UpdateGPAchievement(GPGAchievementMetadata meta, AchievementsSettings.Achievement achievement, Achievements.AchievementProgress progress)
	{
		// Already complete on the service, so nothing is sent.
		if (meta.progress == 1.0)
		{
			//fully completed - do nothing
			return;
		}

		if (progress.achieved)
		{
			// Achieved and stepped: increments by the remaining steps, e.g. 10 steps with 4
			// completed sends 6.
			if (meta.numberOfSteps > 1)
			{
				//incrementable achievement
				var foundSteps = (int)meta.completedSteps;
				PlayGameServices.incrementAchievement(meta.achievementId, (int)meta.numberOfSteps - foundSteps);
			}
			else if (meta.numberOfSteps == 0)
			{
				// normal achievement - do unlock
				if (achievement.secret)
				{
					PlayGameServices.revealAchievement(meta.achievementId);
				}
				PlayGameServices.unlockAchievement(meta.achievementId, true);
			}
		}
		else
		{
			// Not yet achieved: sends only the gain over the service's count, e.g. local progress
			// 7 against 4 completed sends 3; equal or lower local progress sends nothing.
			var foundSteps = (int)meta.completedSteps;
			var progressSteps = (int)progress.progress;
			if (progressSteps > foundSteps)
			{
				PlayGameServices.incrementAchievement(meta.achievementId, progressSteps - foundSteps);	
			}
		}
		
	}

	private static void loadScoresFailedEvent (string leaderboardId, string error)
	{
		if (_loadScore != null)
		{
			_loadScore(false, null);
		}
	}

	private static void loadScoresSucceededEvent (List<GPGScore> scores)
	{
		if (_loadScore != null)
		{
			// Each GPGScore is wrapped in a GPGScoreProxy so the callback receives the
			// UnityEngine.SocialPlatforms IScore type.
			var list = new List<IScore>();
			for(int i = 0; i < scores.Count; i++)
			{
				list.Add(new GPGScoreProxy(scores[i]));
			}

			_loadScore(true, list.ToArray());


		}
	}
}
