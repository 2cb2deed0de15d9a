/*
 * Once a second, while the game is in the in-game state, rebuilds gameplay totals by adding event
 * data from the GameplayEventRecorder singleton onto a history baseline. The totals appear in a
 * draggable IMGUI window that a UI button toggles. The window uses reflection to list every field
 * tagged with the marker attribute, with its value and a per-second rate, then a hit rate. Start
 * must run first, since it creates both data objects, finds the GameManager and wires the button.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Reflection;

public class GameAnalyzer : MonoBehaviour {

	public static string key = "GA";

	public const int margin = 20;
	
	/// <summary>
	/// Marker with no members; DisplayWindow only checks whether a field carries it to decide
	/// whether to show that field.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class AnalyzeField : System.Attribute
	{
		
	}
	
	public class AnalyzeData
	{
		public double gameTime;
		
		[AnalyzeField]
		public int dodgeTime;
		[AnalyzeField]
		public int strafeTime;
		[AnalyzeField]
		public int jumpTime;
		[AnalyzeField]
		public int fireShuriken;
		
		[AnalyzeField]
		public int killed;//use this for analysis as gamemanager.killed is not 
		[AnalyzeField]
		public int killEnemy;
		
		
		[AnalyzeField]
		public int hitEnemy;
		[AnalyzeField]
		public int hitByShuriken;
		[AnalyzeField]
		public int hitByEnviroment;
		
		
		[AnalyzeField]
		public int coinGet;
		[AnalyzeField]
		public double healthGet;
		[AnalyzeField]
		public int enemyThrowRamen;
		[AnalyzeField]
		public int enemyThrowShuriken;
		[AnalyzeField]
		public int enemySpawned;
		
		/// <summary>
		/// Every field is overwritten with history plus the recorder's current data, so totals are
		/// recomputed each call rather than accumulated. Repeated calls with no new events give the
		/// same values. For example, a history jumpTime of 3 plus 2 PerformJump events gives 5.
		/// </summary>
		public void RefreshData(AnalyzeData history ,GameplayEventRecorder eventRecorder)
		{
			// Elapsed seconds since the recorder's startTime are added to the history time.
			gameTime = history.gameTime + Time.time - eventRecorder.startTime;
			dodgeTime = history.dodgeTime+ eventRecorder[GameplayEventRecorder.EventType.Dodge];
			strafeTime = history.strafeTime+ eventRecorder[GameplayEventRecorder.EventType.Strafe];
			jumpTime = history.jumpTime+ eventRecorder[GameplayEventRecorder.EventType.PerformJump];
			fireShuriken = history.fireShuriken+ eventRecorder[GameplayEventRecorder.EventType.FireShuriken];
			
			hitEnemy = history.hitEnemy + eventRecorder[GameplayEventRecorder.EventType.EnemyGetHit];
			killed = history.killed + eventRecorder[GameplayEventRecorder.EventType.Killed];
			killEnemy = history.killEnemy + eventRecorder[GameplayEventRecorder.EventType.KillEnemy];
			hitByShuriken = history.hitByShuriken+ eventRecorder[GameplayEventRecorder.EventType.HitByShuriken];
			hitByEnviroment = history.hitByEnviroment+ eventRecorder[GameplayEventRecorder.EventType.HitByEnviromentTrap];
			
			enemyThrowRamen = history.enemyThrowRamen + eventRecorder[GameplayEventRecorder.EventType.EnemyThrowRamen];
			enemyThrowShuriken = history.enemyThrowShuriken + eventRecorder[GameplayEventRecorder.EventType.EnemyThrowShuriken];
			enemySpawned = history.enemySpawned + eventRecorder[GameplayEventRecorder.EventType.EnemySpawned];
			// These two fields use the recorder's SumInt and SumFloat for their event types
			// instead of its indexer.
			coinGet = history.coinGet + eventRecorder.SumInt( GameplayEventRecorder.EventType.GetCoin );
			healthGet = history.healthGet + eventRecorder.SumFloat( GameplayEventRecorder.EventType.GainHealth );
		}
	}
	
	private string levelKey;
	
	protected AnalyzeData _analyzeData;
	
	//pretty dumb, as the analyze is working in memory only, (Cross Session would not be supported)
	//this is used for analyze within the level. If we save session on the checkpoint, then we can use history record to recover.
	protected AnalyzeData _historyAnalyzeData;
	protected GameManager _gameManager;
	
	[SerializeField]
	private UIButtonMessage activeButton;
	
    private Rect windowRect;
	private bool _active = false;

	void Start()
	{
		_gameManager = FindObjectOfType(typeof(GameManager)) as GameManager;
		// The window is inset by margin on every side, so a 1280x720 screen gives a 1240x680
		// window at (20,20).
		windowRect = new Rect(margin, margin, Screen.width - (margin*2), Screen.height - (margin*2));
		_analyzeData = new AnalyzeData();
		_historyAnalyzeData = new AnalyzeData();
		// OnGUI draws only while _active is true, so each button release shows or hides the
		// window.
		activeButton.OnReleased = () => { _active = !_active; };
		StartCoroutine(FetchRoutine());
	}

	void OnGUI()
	{
		if (_active) windowRect = GUI.Window(0, windowRect, DisplayWindow, "Game Analyzer");
	}

	protected void Fetch()
	{

        // Outside the InGame state, or with no manager or state machine, no refresh happens and
        // the last totals stay as they were.
        if (_gameManager != null && _gameManager.GameFlow.StateMachine != null && _gameManager.GameFlow.StateMachine.IsInState(GameFlow.States.InGame))
        {
            _analyzeData.RefreshData( _historyAnalyzeData,GameplayEventRecorder.Instance );
        }
	}
	
	protected IEnumerator FetchRoutine()
	{
		while( true )
		{
			Fetch();
            // The displayed values can therefore be up to a second behind the recorder.
            yield return new WaitForSeconds(1f);
		}
	}
	
	private void DisplayWindow(int windowID)
	{
		GUILayout.BeginVertical();
		string buffer = string.Format("Total time played this level: {0}", _analyzeData.gameTime.ToString( "0.00" ));
		GUILayout.Label( buffer);
		System.Type helpType = _analyzeData.GetType();
		// GetFields returns public instance fields, so untagged gameTime is skipped in the loop;
		// it is shown separately above.
		IList<FieldInfo> fieldInfos = new List<FieldInfo>(helpType.GetFields());
		
		foreach( FieldInfo info in fieldInfos )
		{
			bool isDisplayable = false;
			object[] attrs = info.GetCustomAttributes( true );
			
		    foreach(object attr in attrs)
		    {
		        AnalyzeField authAttr = attr as AnalyzeField;
		        if (authAttr != null)
		        {
					isDisplayable = true; 
					break;
		        }
		    }
		    
			if( isDisplayable )
			{
				object val = info.GetValue( _analyzeData );
				GUILayout.BeginHorizontal();
				buffer = string.Format("{0} : {1}.",info.Name, val.ToString());
				GUILayout.Label(buffer, GUILayout.Width( Screen.width * 0.4f ) );
				// The value's text is parsed back to a double so int and double fields share one
				// path. For example, 30 jumps over 60 seconds shows 0.50. A gameTime of 0 makes
				// the division non-finite.
				buffer = string.Format("{0} per second", (double.Parse(val.ToString()) / _analyzeData.gameTime).ToString("0.00") );
				GUILayout.Label(buffer);
				GUILayout.EndHorizontal();
			}
		}
		// The float cast avoids integer division. For example, 4 hits from 8 shuriken shows 0.50,
		// and 0 shuriken gives a non-finite result.
		buffer = string.Format("hit rate: {0}.",((float)_analyzeData.hitEnemy / _analyzeData.fireShuriken).ToString("0.00"));
		GUILayout.Label(buffer);

		GUILayout.EndVertical();
		// Only a 20-pixel strip across the top of the window acts as the drag handle.
		GUI.DragWindow(new Rect(0, 0, 10000, 20));
	}
}
