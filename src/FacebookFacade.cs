/*
 * Wraps the Facebook SDK in static, callback-based helpers for login, permission checks, score
 * reads and writes, photo upload and profile pictures. Each public call reports its result through
 * an Action, usually after a chain: Init, then a permissions lookup via /me/permissions, then the
 * Graph request itself. Each successful lookup caches the permissions, and Init skips SDK
 * initialisation once it has completed. Several steps use a temporary GameObject with a
 * CoroutineRunner so a callback runs after the end of the frame, and that object is destroyed once
 * the callback has run.
 */
using System;
using System.Text;
using Facebook;
using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;
using UnityEngine;

public class FacebookFacade {
	
	private static  Action _onLoggedOut;
	private static Action<bool> _onLoggedIn;
	private static Action<bool> _onCheckPublish;
	public static Dictionary<string, Texture2D> picCache = new Dictionary<string, Texture2D>();

	private static Action _onFailedGraphRequest = null;
	private static Action _onFailedPost = null;
	
	
	/// <summary>
	/// Reports false until Init has completed, so the SDK is not queried before it is ready.
	/// </summary>
	public static bool LoggedIn {
		get {
			if(!_fbInit) return false;
			return FB.IsLoggedIn;
		}	
	}
		
	#region Login and Session
	
	/*
	*	Inits and Login to Facebook
	* 	param:	loggedIn: login event, reports whether the login was successful
	*/
	public static void Login(Action<bool> loggedIn) {	
        // Initialises first. An existing session reports true at once; otherwise the SDK login
        // asks for the read permission, and the result is whatever IsLoggedIn says after the frame
        // ends.
        Init(() => { 
        	if(FB.IsLoggedIn) {
	        	loggedIn(true);   
        	}
        	else {
        		FB.Login("user_games_activity", (result) => {
					// The coroutine needs a MonoBehaviour host, so a throwaway GameObject carries
					// one and is destroyed after the callback.
					UnityEngine.GameObject runnerObj = new UnityEngine.GameObject();
					CoroutineRunner runner = runnerObj.AddComponent<CoroutineRunner>();
					runner.StartCoroutine(
						DelayedLogin(() => {
							loggedIn(FB.IsLoggedIn);
						    UnityEngine.GameObject.Destroy(runnerObj);
						})
					);
        		});
        	}
        });
	}
	
	private static bool _hasPublishPermission = false;
	private static bool _hasPublishActions = false;
	private static bool _hasInit = false;
	private static bool _calledInit = false;
	public static bool _authPublish = false;

	private static bool _fbInit = false;
		
	/// <summary>
	/// After initialisation finishes, onReady runs at the end of that frame; once _fbInit is set,
	/// later calls run onReady immediately.
	/// </summary>
	public static void Init(InitDelegate onReady) {
		if(!_fbInit) {
			FB.Init(() => { 
				_fbInit = true;

				UnityEngine.GameObject runnerObj = new UnityEngine.GameObject();
			    CoroutineRunner runner = runnerObj.AddComponent<CoroutineRunner>();
			    runner.StartCoroutine(
					DelayedLogin(() => {
						onReady();
				        GameObject.Destroy(runnerObj);
				    })
			    );
			});
		}
		else {
			onReady();	
		}
	}
		
	/// <summary>
	/// Yields to the end of the current frame before running the action.
	/// </summary>
	private static IEnumerator DelayedLogin(Action onComplete) {
        yield return new WaitForEndOfFrame();
        onComplete();
    }
    
	
    private static Dictionary<string, object> _cachedPermissions = null;
    /// <summary>
    /// Gives null when not logged in or when the request fails; with useCached and an earlier
    /// result, it skips the request.
    /// </summary>
    private static void GetPermissions(Action<Dictionary<string, object>> onDone, bool useCached = false) {		
		if(!FB.IsLoggedIn) {
			onDone(null);
			return;
		}
		
		if(useCached && _cachedPermissions != null) {
			onDone(_cachedPermissions);
			return;	
		}
		FB.API("/me/permissions", HttpMethod.GET, (response) => {
			if(string.IsNullOrEmpty(response.Error)) {
				
				var result = Json.Deserialize(response.Text) as Dictionary<string,object>;
				var data = result["data"] as List<object>;
				// Only the first entry of the data list is kept, as a map whose keys are the
				// granted permission names.
				_cachedPermissions = data[0] as Dictionary<string, object>;
				
				StringBuilder sb = new StringBuilder();
				foreach(string key in _cachedPermissions.Keys) {
					sb.Append(key.ToString()).Append(",");						
				}
				Debug.Log("Refresh permissions " + sb.ToString());
				onDone(_cachedPermissions);
			}
			else {
				Debug.LogWarning("FB Error "  + response.Error);
				onDone(null);	
			}
		});
	}
	
	/*
	*	Assume already have read access
	* 	Only selecting a list of write features
	*/
	private static void RequestWritePermissions(Action<bool> onComplete) {
		// Asks the SDK login for publish_actions, then rechecks the permissions and succeeds only
		// if both read and write are now present.
		FB.Login("publish_actions", (fbResult) => {
			if(string.IsNullOrEmpty(fbResult.Error)) {
				CurrentPermissions((canWrite, canRead) => {	
					onComplete(canWrite && canRead);
				});
			}
			else {
				onComplete(false);	
			}
		});
	}
	
	/// <summary>
	/// The callback receives read first and write second; with no session, both are false and no
	/// request is made.
	/// </summary>
	public static void CurrentPermissions(Action<bool, bool> onCheckPublish, bool useCached = false) {	
		if(!FB.IsLoggedIn) {
			onCheckPublish(false, false);
			return;	
		}
		
		GetPermissions((currentPerm) => {
			if(currentPerm != null) {				
				// Write access requires the publish_actions permission.
				bool foundWrite = currentPerm.ContainsKey("publish_actions");
				
				// Either permission name counts as read access.
				bool foundRead = currentPerm.ContainsKey("user_games_activity") || 
							currentPerm.ContainsKey("basic_info");
				
				onCheckPublish(foundRead, foundWrite);	
			}
			else {
				onCheckPublish(false, false);
			}
		}, useCached);
	}
			
	/*
	* 	Check write permissions
	* 	if read permissions not present, login and request write permissions
	* 	if read permisisons present, request write permissions
	*/
	public static void CheckWritePermissions(Action<bool> onCheckPublish) {
		// Escalates step by step: full access succeeds at once, read-only access requests
		// publishing, and no read access logs in first and then requests publishing.
		CurrentPermissions((canRead, canWrite) => {
			if(canWrite && canRead) {
				onCheckPublish(true);
				return;
			}
			
			if(canRead) {
				RequestWritePermissions((successWrite) => {
					onCheckPublish(successWrite);
					return;
				});
				return;
			}
					
			Login((successLogin) => {	
				if(successLogin) {
					RequestWritePermissions((successWrite) => {
						onCheckPublish(successWrite);
						return;
					});	
				}
				else {
					onCheckPublish(false);	
				}
			});
		});
	}
		
	#endregion
	#region API/ UI Request
	
	/*
	* 	Porformed a batch request for all score and save the results of both queries
	* 	Success is only for request response,
	*/
	public static void GetScores(Action<bool, List<Dictionary<string, object>>, string> onComplete) {
		// Without read access, failure is reported with an empty id; request or parse failures
		// report a null id instead.
		CurrentPermissions((read, write) => {
			if(!read) {
				onComplete(false, null, string.Empty);
				return;
			}
			// One batched POST to the root path runs two GETs, the user's own profile and the
			// app's score list, and the responses come back in that order.
			var batch = new List<Dictionary<string,object>>();

			var meMethods = new Dictionary<string,object>();
			meMethods["method"] = "get";
			meMethods["relative_url"] = "me";
			batch.Add(meMethods);
			
			var scoreMethods = new Dictionary<string,object>();
			scoreMethods["method"] = "get";
			scoreMethods["relative_url"] = FB.AppId + "/scores";
			batch.Add(scoreMethods);
			
			var param = new Dictionary<string, string>();
			param["batch"] = Json.Serialize(batch);
			Debug.Log(Json.Serialize(batch));
			FB.API("/", HttpMethod.POST, (fbResult) => {
				if(!string.IsNullOrEmpty(fbResult.Error)) {
					Debug.LogWarning(fbResult.Error);
					onComplete(false, null, null);	
					return;
				}
				
				var results = Json.Deserialize(fbResult.Text) as List<object>;
				if(results == null) {
					Debug.LogWarning("results not list " + fbResult.Text);
					onComplete(false, null, null);	
					return;
				}
				
				// Index 0 is the user request and index 1 the scores request; each body is itself
				// a JSON string that needs a second parse.
				var user = results[0] as Dictionary<string, object>;
				var scores = results[1] as Dictionary<string, object>;
				
				var userBody = user["body"] as string;
				var scoreBody = scores["body"] as string;
				
				var userJSON = Json.Deserialize(userBody) as Dictionary<string, object>;
				if(userJSON == null) {
					Debug.LogWarning("user body not table");
					onComplete(false, null, null);	
					return;
				}
				
				var scoreJSON = Json.Deserialize(scoreBody) as Dictionary<string, object>;
				if(scoreJSON == null) {
					Debug.LogWarning("score body not table");
					onComplete(false, null, null);	
					return;
				}
				
				var dataJSONList = scoreJSON["data"] as List<object>;
				if(dataJSONList == null) {
					Debug.LogWarning("score not list");	
					onComplete(false, null, null);
					return;
				}
				var scoreJSONList = new List<Dictionary<string, object>>();
				foreach(Dictionary<string, object> score in dataJSONList) {
					scoreJSONList.Add(score);
				}
				
				// On success the callback gets each score entry as a dictionary, plus the user's
				// id.
				onComplete(true, scoreJSONList, userJSON["id"] as string);
			}, param);
		});
	}
	
	#region Images Requests
	/*
	*	Request from facebook graph image association of the image to personal account
	*	Graph request
	*/
	public static void PostImage(byte[] bytes, string message, Action<bool> onComplete) {
		// Needs write permission, which may trigger a login or a permission request; without it,
		// the callback gets false and nothing is posted.
		CheckWritePermissions((canWrite) => {
			if(canWrite) {					
				WWWForm wwwForm = new WWWForm();
				wwwForm.AddField("message", message + "Get the game here https://itunes.apple.com/au/app/ninja-chaos/id537565945");
				// The form carries the caller's message with a fixed suffix, plus the PNG bytes as
				// the picture field.
				wwwForm.AddBinaryData("picture", bytes);
				FB.API("me/photos", HttpMethod.POST, (fbResult) => {
					if(string.IsNullOrEmpty(fbResult.Error)) {
						onComplete(true);
					}
					else {
						Debug.LogWarning("Failed to post image " + fbResult.Error);
						onComplete(false);		
					}
				}, wwwForm);
			}
			else {
				onComplete(false);	
			}
		});
	}	
	
	/*
	* 	Post to /me/scores to update score to facebook.
	*/
	private static void PostScoreInternal(int score, Action<bool> onComplete) {
		var param = new Dictionary<string, string> {
			{ "score", score.ToString() }
		};
		
		FB.API("me/scores", HttpMethod.POST, (fbResult) => {
			if(string.IsNullOrEmpty(fbResult.Error)) {
				// Success requires the response text to be exactly true; any other body counts as
				// failure even without an error.
				onComplete(fbResult.Text == "true");
			}
			else {
				onComplete(false);
			}
		}, param);
	}
	/// <summary>
	/// Uses cached permissions, reads picture.data.url from the Graph response and downloads that
	/// image, giving null on a request, parse or download error.
	/// </summary>
	public static void GetPicForID(string id, Action<Texture2D> onComplete) {
		CurrentPermissions((read, write) => {
			if(!read) {
				onComplete(null);	
				return;
			}
			FB.API(id + "?fields=picture", HttpMethod.GET, (fbResult) => {
				if(!string.IsNullOrEmpty(fbResult.Error)) {
					Debug.LogWarning(fbResult.Error);
					onComplete(null);
				}
				else {
					var graphJSON = Json.Deserialize(fbResult.Text)  as Dictionary<string, object>;
					if(graphJSON == null) {
						Debug.LogWarning("not valid json " + fbResult.Text);
						onComplete(null);
					}
					else {
						var picTable = graphJSON["picture"] as Dictionary<string, object>;
						var data = picTable["data"] as Dictionary<string, object>;
						string url = data["url"] as string;
						GameObject runnerObj = new GameObject();
						CoroutineRunner runner = runnerObj.AddComponent<CoroutineRunner>();
						runner.StartCoroutine(LoadImage(url, (tex) => {
							onComplete(tex);
							GameObject.Destroy(runnerObj);
						}));
					}
				}
			});
		}, true);
	}
	
	private static IEnumerator LoadImage(string url, Action<Texture2D> onComplete) {
		WWW req = new WWW(url);
        yield return req;
        if(req.error == null) {
            // On success the callback gets the downloaded texture without readable pixel data; any
            // error gives null.
            onComplete(req.textureNonReadable);
        }
        else {
            onComplete(null);
        }
	}
		
	public static void PostScore(int score, Action<bool> onComplete) {
		CheckWritePermissions((canWrite) => {
			if(canWrite) {
				// Reads the user's current scores first, so a lower score never replaces a higher
				// one.
				FB.API("me/scores", HttpMethod.GET, (fbResult) => {
					if(!string.IsNullOrEmpty(fbResult.Error)) {
						Debug.LogWarning("Score request error " + fbResult.Error);
						onComplete(false);
						return;
					}
					
					var dataTable = Json.Deserialize(fbResult.Text) as Dictionary<string, object>;
					if(dataTable == null) {
						Debug.LogWarning("Score data not valid");	
						onComplete(false);	
						return;
					}
					
					var scoreData = dataTable["data"] as List<object>;
					if(scoreData == null) {
						Debug.LogWarning("Score data list does not exist.");	
						onComplete(false);	
						return;	
					}
					
					foreach(var dataEntry in scoreData) {
						var dataEntryTable = dataEntry as Dictionary<string, object>;
						
						var application = dataEntryTable["application"] as Dictionary<string, object>;
						var id = application["id"] as string;
						
						// Only the entry whose application id matches this app's configured id is
						// compared, with surrounding spaces ignored.
						if(id.Trim() == AppInfo.FacebookAppID.Trim()) {
							long repScore = (long)dataEntryTable["score"];							
							// With a stored 1200, a new 1500 is posted; a new 900 posts nothing
							// and still reports success.
							if((int)repScore < score) {
								PostScoreInternal(score, (succeed) => {
									onComplete(succeed);
								});
							}
							else {
								onComplete(true);
							}
							
							return;
						}
					}
					
					// If there is no stored score for this app, the new score is posted.
					PostScoreInternal(score, (succeed) => {
						onComplete(succeed);
					});
				});
			}
			else {
				onComplete(false);	
			}
		});
	}
	
	#endregion	
	#endregion
}
