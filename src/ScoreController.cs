/*
 * Runs the score screen, which shows one list at a time: achievements, player stats, or a
 * leaderboard from local records, Facebook or GameCentreManager. Button handlers go through
 * RunAction, which remembers the view, clears the old rows and builds new ones that Attach stacks
 * with the running _itemOffset. A leaderboard source is chosen by storing a loader in
 * _leaderboardAction, which OnLeaderboards calls. The asynchronous loaders set _activeState first,
 * and their callbacks return early if it has changed since.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.SocialPlatforms;

public class ScoreController : BaseMenuController
{
// Fields

	private ActiveState _activeState = ActiveState.None;

	[SerializeField]
	private UILabel warningLabel;

	[SerializeField]
	private GenericObject buttonFacebook;
	// Spinning waiting icon for network communication
	[SerializeField]
	private GameObject loader;
	[SerializeField]
	private Transform blockerAnchor;
	[SerializeField]
	private MainMenuController controller;
	[SerializeField]
	private UIWidget scrollArea;

	[SerializeField]
	private UIButtonMessage buttonAchievements;
	[SerializeField]
	private UIButtonMessage buttonLeaderboards;
	[SerializeField]
	private UIButtonMessage buttonStats;
	[SerializeField]
	private UIButtonMessage buttonLeaderboardLocal;
	[SerializeField]
	private UIButtonMessage buttonLeaderboardWorld;
	[SerializeField]
	private UIButtonMessage buttonLeaderboardFacebook;

	[SerializeField]
	private GameObject scorePanel;
	[SerializeField]
	private GameObject leaderboardSelectPanel;

	[SerializeField]
	private UIDraggablePanel dragPanel;
	[SerializeField]
	private Transform table;
	[SerializeField]
	private ScoreItem scorePrefab;
	[SerializeField]
	private StatsController statsPrefab;
	[SerializeField]
	private AchievementItem achievementItemPrefab;

	[SerializeField]
	private LevelItemDescription survivalLevels;
	/// <summary>
	/// Rows created by Attach, which ClearList destroys and empties.
	/// </summary>
	private List<GameObject> _spawnedItems;
	/// <summary>
	/// The view that RunAction ran most recently. Init reruns it on each Enter, so the screen
	/// reopens on the last tab.
	/// </summary>
	private Action _lastAction;
	/// <summary>
	/// Called by OnLeaderboards and set by the three source buttons. It is kept between visits and
	/// defaults to local scores.
	/// </summary>
	private Action _leaderboardAction;
	[SerializeField]
	private Collider draggableBackGround;

	[SerializeField]
	private bool test;

    /// <summary>
    /// Static, so fetched scores stay available to later instances. LoadLeaderboards falls back to
    /// them when given null.
    /// </summary>
    private static IUserProfile[] cachedProfiles;
    private static IScore[] cachedScores;
	
	/// <summary>
	/// Init runs only after the spring-in animation finishes.
	/// </summary>
	public override void Enter ()
	{
		SpringIn (scorePanel, () => { Init(); });
	}

	public override void Leave ()
	{
		warningLabel.text = string.Empty;
		loader.SetActive(false);
		buttonFacebook.gameObject.SetActive(false);
		Achievements.Instance.Unload();
		// Needed to clear list after spring out
		SpringOut(scorePanel, ClearList);
		NGUITools.SetActive(leaderboardSelectPanel.gameObject, false);
	}

	/// <summary>
	/// Each handler calls SetupButtons first to re-arm every button, then clears its own handler,
	/// so the current tab ignores presses until another tab is chosen. Reversing the two steps
	/// would leave it armed.
	/// </summary>
	void SetupButtons()
	{
		warningLabel.text = string.Empty;
		loader.SetActive(false);
		buttonFacebook.gameObject.SetActive(false);
		
		buttonStats.OnReleased = () => {
			_activeState = ActiveState.Stats;
			SetupButtons();
			buttonStats.OnReleased = null;
			RunAction(OnStats);
		};
		
		buttonLeaderboards.OnReleased = () => {
			SetupButtons();
			buttonLeaderboards.OnReleased = null;
			RunAction(OnLeaderboards);
		};

		buttonAchievements.OnReleased = () => {
			_activeState = ActiveState.Achievements;
			SetupButtons();
			buttonAchievements.OnReleased = null;
			RunAction(OnAchievements);
		};

		// Storing the source before RunAction lets OnLeaderboards call it, and reopening
		// leaderboards later reuses it.
		buttonLeaderboardLocal.OnReleased = () => {
			SetupButtons();
			buttonLeaderboardLocal.OnReleased = null;
			_leaderboardAction = LoadLeaderboardLocal;
			RunAction(OnLeaderboards);
		};

		buttonLeaderboardFacebook.OnReleased = () => {
			SetupButtons();
			buttonLeaderboardFacebook.OnReleased = null;
			_leaderboardAction = LoadLeaderboardFacebook;
			RunAction(OnLeaderboards);
		};

		buttonLeaderboardWorld.OnReleased = () => {
			SetupButtons();
			buttonLeaderboardWorld.OnReleased = null;
			_leaderboardAction = LoadLeaderboardGameCenter;
			RunAction(OnLeaderboards);
		};
	}

	/// <summary>
	/// ClearList resets _itemOffset before the command runs, so the new rows start at the top
	/// rather than below the old ones.
	/// </summary>
	void RunAction(Action command)
	{
		_lastAction = command;
		ClearList();
		command();
		dragPanel.ResetPosition();
	}

	void Init()
	{
		SetupButtons();
		RunAction(_lastAction);
	}

	/// <summary>
	/// Defaults are achievements on the first Enter and local scores as the leaderboard source.
	/// With test set, the screen opens at once.
	/// </summary>
	void Awake()
	{
		_spawnedItems = new List<GameObject>();
		_lastAction = OnAchievements; 			
		_leaderboardAction = LoadLeaderboardLocal;
		
		if (test)
		{
			Enter();
		}
		else
		{
			NGUITools.SetActive(scorePanel.gameObject, false);
			NGUITools.SetActive(leaderboardSelectPanel.gameObject, false);
		}

		loader.SetActive(false);
		warningLabel.text = string.Empty;
		buttonFacebook.gameObject.SetActive(false);
		// Disabling the collider blocks repeated taps during login; LoadLeaderboardFacebook
		// re-enables it when it shows the button again. After a successful login, scores load only
		// if the Facebook tab is still active.
		buttonFacebook.ButtonA.OnReleased = () => {
			
			((MonoBehaviour)buttonFacebook).collider.enabled = false;

			FacebookFacade.Login(success => {
				if (success)
				{
					warningLabel.text = string.Empty;
					buttonFacebook.gameObject.SetActive(false);
					if (_activeState == ActiveState.LeaderBoardFacebook)
						LoadFacebookScores();
				}
			});

		};
	}

	void OnLeaderboards()
	{
		NGUITools.SetActive(leaderboardSelectPanel.gameObject, true);
		draggableBackGround.enabled = true;
		_leaderboardAction();
	}

	void OnAchievements()
	{
		NGUITools.SetActive(leaderboardSelectPanel.gameObject, false);
		draggableBackGround.enabled = true;
		LoadAchievements(Achievements.Instance);
	}

	void OnStats()
	{
		NGUITools.SetActive(leaderboardSelectPanel.gameObject, false);
		StatsController stats = Instantiate(statsPrefab) as StatsController;
		draggableBackGround.enabled = false;
		stats.Init(controller);
		
		Attach(stats.gameObject);
	}

	/// <summary>
	/// Stacks rows downwards, with _itemOffset holding the total height so far. For rows 40 and 60
	/// high, the first moves down 0, the second 40 and a third 100. Each row is then shifted left
	/// by half the clip width and down by half the clip height. Its sliced sprites are stretched to
	/// the clip width and the row height.
	/// </summary>
	void Attach(GameObject item)
	{
		GameUtil.Attach(table.gameObject, item.gameObject, true);
		_spawnedItems.Add(item.gameObject);
		Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(item.transform);
		item.transform.localPosition -= new Vector3(0, _itemOffset, 0);
		_itemOffset += bounds.size.y ;
		
		UIPanel panel = dragPanel.GetComponent<UIPanel>();

		item.transform.localPosition += new Vector3(-panel.clipRange.z, -panel.clipRange.w , 0) * .5f;
		
		UISlicedSprite[] sprites = item.GetComponentsInChildren<UISlicedSprite>();

		foreach(UISlicedSprite slicedSprite in sprites)
		{
			slicedSprite.transform.localScale = new Vector3(panel.clipRange.z, bounds.size.y, 1);
		}
	}

	private void LoadAchievements(IAchievementDescription[] descriptions)
	{
		foreach (IAchievementDescription description in descriptions)
		{
			AchievementItem item = Instantiate(achievementItemPrefab) as AchievementItem;
			item.Init(description);
			Attach(item.gameObject);
		}
	}

	/// <summary>
	/// Rows follow the order of the settings list, and each one's progress is looked up by
	/// achievement name.
	/// </summary>
	void LoadAchievements(Achievements achievements)
	{
		foreach (AchievementsSettings.Achievement achievement in achievements.AS.achievements)
		{
			Achievements.AchievementProgress data = achievements [achievement.name];

			AchievementItem item = Instantiate(achievementItemPrefab) as AchievementItem;
			item.SetLabel(achievement, data);
			Attach(item.gameObject);
		}
	}

    /// <summary>
    /// A null list reuses the cached scores; any other list replaces the cache before the rows are
    /// built.
    /// </summary>
    void LoadLeaderboards(IScore[] scores)
    {
        if (scores == null && cachedScores != null)
        {
            GenerateLeaderboardList(cachedProfiles, cachedScores);
            return;
        }
        // Fresh scores replace the stored ones. The user id list is built but not used.
        cachedScores = scores;

        List<string> userIDs = new List<string>();
        foreach (var score in scores)
        {
            userIDs.Add(score.userID);
        }

        GenerateLeaderboardList(cachedProfiles, cachedScores);
    }

	/// <summary>
	/// An empty array adds one placeholder row. Each entry is read as a GPGScoreProxy to reach the
	/// rank and display name of the wrapped GPGScore.
	/// </summary>
	void GenerateLeaderboardList(IUserProfile[] userProfiles, IScore[] scores)
	{
		
		if (scores.Length == 0)
		{
			ScoreItem scoreItem = Instantiate(scorePrefab) as ScoreItem;
			scoreItem.labelScore.text = "No scores recorded";
			scoreItem.labelName.text = string.Empty;
			Attach(scoreItem.gameObject);
		}

		for(int i = 0; i < scores.Length; i++)
		{
            GPGScoreProxy score = scores[i] as GPGScoreProxy;
			ScoreItem scoreItem = Instantiate(scorePrefab) as ScoreItem;
			scoreItem.labelScore.text = string.Format("{0:n0}", score.GPGScore.value);
			scoreItem.labelName.text = string.Format("{0}. {1}", score.GPGScore.formattedRank, score.GPGScore.displayName);
			Attach(scoreItem.gameObject);
		}

		dragPanel.ResetPosition();
	}
	
	private void LoadLeaderboardLocal()
	{
		_activeState = ActiveState.LeaderBoardLocal;
		// Copied so that filtering and sorting leave the saved top scores untouched.
		var topScore =  new List<GameState.ScoreRecord>(UserSession.Instance.GameState.TopScores);

		// Keeps only records whose level is a survival level, so the name lookup below always
		// finds a description.
		topScore.RemoveAll(obj => survivalLevels.GetLevelDescription(obj.levelName) == null);
		// Sorts by score, highest first: 300, 1200, 800 becomes 1200, 800, 300.
		topScore.Sort((x, y) => y.score.CompareTo(x.score));
		
		if(topScore != null && topScore.Count > 0)
		{
			foreach(GameState.ScoreRecord item in topScore)
			{
				ScoreItem scoreItem = Instantiate(scorePrefab) as ScoreItem;
				scoreItem.labelScore.text = string.Format("{0:n0}", item.score);
				scoreItem.labelName.text = survivalLevels.GetLevelDescription(item.levelName).displayName;
				Attach(scoreItem.gameObject);
			}
		}else{
			ScoreItem scoreItem = Instantiate(scorePrefab) as ScoreItem;
			scoreItem.labelScore.text = "No scores recorded";
			scoreItem.labelName.text = "Chaos Mode";
			Attach(scoreItem.gameObject);
		}

	}
	
	void LoadLeaderboardFacebook()
	{
		// The state is set before the asynchronous permission check, so the callback in
		// LoadFacebookScores accepts its result.
		_activeState = ActiveState.LeaderBoardFacebook;

		FacebookFacade.CurrentPermissions((read, write) => {
			if (read)
			{
				LoadFacebookScores();
			}
			else
			{
				warningLabel.text = "Connect to Facebook.";
				buttonFacebook.gameObject.SetActive(true);
				((MonoBehaviour)buttonFacebook).collider.enabled = true;
			}
		}, false);
	}

	void LoadLeaderboardGameCenter()
	{
		// Setting the state first lets the callback below drop results that arrive after another
		// tab was chosen.
		_activeState = ActiveState.LeaderBoardGameCenter;

        if (GameCentreManager.LoggedIn)
		{
            loader.SetActive(true);
            GameCentreManager.LoadScores((ok, scores) => {
				if (_activeState != ActiveState.LeaderBoardGameCenter) return;

				loader.SetActive(false);

				if (ok)
				{
					LoadLeaderboards(scores);
				}
				else
				{
					warningLabel.text = "Not signed in.";
				}

			});
		}
		else
		{
			warningLabel.text = "Not signed in.";
		}
	}

// Commons

	private float _itemOffset;

	/// <summary>
	/// Also unloads the achievement data. The null check covers calls made before Awake creates the
	/// list, and resetting _itemOffset makes the next Attach start at the top.
	/// </summary>
	void ClearList()
	{
		Achievements.Instance.Unload();
		if (_spawnedItems != null)
		{
			foreach (GameObject obj in _spawnedItems)
			{
				NGUITools.Destroy(obj);
			}
		
			_spawnedItems.Clear();
		}
		_itemOffset = 0;
	}
	
	/// <summary>
	/// Waits one second and hides the loader. If the given state is still active, it adds ten rows
	/// with the given label, each scored 1,000,000 divided by its rank: 1,000,000, then 500,000,
	/// then 333,333.
	/// </summary>
	IEnumerator GenerateDummyScores(string label, ActiveState state)
	{
		yield return new WaitForSeconds(1.0f);
	
		loader.SetActive(false);

		if (_activeState != state) yield break;

		for(int i = 0; i < 10; i++)
		{
			ScoreItem item = Instantiate(scorePrefab) as ScoreItem;
			item.labelScore.text = string.Format("{0:n0}", (1000000/(i+1)));
			item.labelName.text = label;
			Attach(item.gameObject);
		}

		dragPanel.ResetPosition();		
	}

	/// <summary>
	/// Rows follow the order of the returned list and are numbered from 1, and the signed-in user's
	/// row is shown in red. A picture comes from picCache when present; otherwise it is fetched and
	/// cached.
	/// </summary>
	void LoadFacebookScores()
	{
 		loader.SetActive(true);
		
		FacebookFacade.GetScores((success, list, userID) => {
			
			if (_activeState != ActiveState.LeaderBoardFacebook) return;

			loader.SetActive(false);
			if (success)
			{
				int order = 0;

				foreach (var item  in list)
				{
					var user = (item["user"] as Dictionary<string, object>);
					var userid = user["id"] as string;
					var fbname = string.Format("{0}. {1}", ++order, (user["name"] as string));
					ScoreItem scoreItem = Instantiate(scorePrefab) as ScoreItem;
					scoreItem.labelScore.text = string.Format("{0:n0}", item["score"]);
					scoreItem.labelName.text = fbname;
					Attach(scoreItem.gameObject);
					
					if (userid == userID)
					{
						scoreItem.labelName.color = Color.red;
						scoreItem.labelScore.color = Color.red;
					}

					if (FacebookFacade.picCache.ContainsKey(userid))
					{
						scoreItem.facepic.mainTexture = FacebookFacade.picCache[userid];
					}
					else
					{
						FacebookFacade.GetPicForID(userid, (tex) => {
							// A second fetch of the same id, for example when the list repeats
							// it, replaces the first picture.
							FacebookFacade.picCache[userid] = tex;
							
							// ClearList may destroy the row before the picture arrives, and
							// Unity's null check on destroyed objects then skips it.
							if (scoreItem != null && scoreItem.facepic != null)
								scoreItem.facepic.mainTexture = tex;
						});
					}
				}
	
				dragPanel.ResetPosition();		
			}
			else
			{
				warningLabel.text = "Sorry, couldn't get scores now. Try again.";
			}
		});
	}

	/// <summary>
	/// None is the starting value. The asynchronous loaders compare against this state to ignore
	/// replies meant for another tab.
	/// </summary>
	private enum ActiveState
	{
		Achievements = 0,
		Stats = 1,
		LeaderBoardFacebook = 2,
		LeaderBoardGameCenter = 3,
		LeaderBoardLocal = 4,
		None = 5,
	}
}

public class ScoreItem : MonoBehaviour
{
	public UILabel labelScore;
	public UILabel labelName;
	public UITexture facepic;
}
