/*
 * Draws an IMGUI timeline of recorded gameplay events, shown or hidden by an unlabeled button near
 * the top-right corner. Each event from the recorder singleton is placed by its time: one 60-pixel
 * row per minute below a 50-pixel header, with its horizontal position proportional to the second
 * within that minute. The eventDisplays table gives each event type an icon and a visibility flag.
 * The Config Display toggle swaps the timeline for checkboxes that edit those flags in place.
 */
using UnityEngine;

public class GameplayEventRecorderUI : MonoBehaviour 
{
	
	public bool isActive = false;
	public bool isConfig = false;
	[System.Serializable]
	public class EventDisplay
	{
		public GameplayEventRecorder.EventType eventType;
		public Texture2D icon; 	
		public bool isDisplay;
	}
	public EventDisplay[] eventDisplays;
	protected Vector2 _scrollPosition = Vector2.zero;
	protected Rect backGround = new Rect();
	
	/// <summary>
	/// Linear search in which the first entry for a type wins. A missing table or an unknown type
	/// yields null, which makes OnGUI skip the event.
	/// </summary>
	protected Texture2D GetIcon(GameplayEventRecorder.EventType eventType)
	{
		if (eventDisplays == null) return null;
		foreach (var eFunc in eventDisplays) {
			if (eFunc.eventType == eventType) {
				return eFunc.icon;
			}
		}
		return null;
	}
	
	protected bool IsDisplay(GameplayEventRecorder.EventType eventType)
	{
		if (eventDisplays == null) return false;
		foreach (var eFunc in eventDisplays) {
			if (eFunc.eventType == eventType) {
				return eFunc.isDisplay;
			}
		}
		return false;
	}
	
	protected void OnGUI()
	{
		if (GUI.Button(new Rect(Screen.width-160,0,80,80),string.Empty)) 
			isActive = !isActive;
		
		if (!isActive) return;
		
		// The panel covers 90% of the screen and is centred: on a 1000x800 screen it is 900x720 at
		// (50, 40).
		int bWidth = (int) (Screen.width * 0.9f);
		int bHeight = (int) (Screen.height * 0.9f);
		int bX = (Screen.width - bWidth) / 2;
		int bY = (Screen.height - bHeight) / 2;
		
		GameplayEventRecorder logger = GameplayEventRecorder.Instance;
		backGround = new Rect(bX,bY,bWidth,bHeight);
		
		GUI.Box(backGround,string.Empty);		
		isConfig = GUI.Toggle(new Rect(bX,bY,100,30),isConfig,"Config Display");
		
		float width = backGround.width * 0.9f;
		float height = backGround.height * 0.9f;
		float x = (backGround.width - width ) / 2;
		float y = (backGround.height - height ) / 2;
		Rect scroll =  new Rect(x,y,width,height);
		// Rows for the elapsed time plus one for the minute in progress; the scroll content is
		// that many 60-pixel rows plus the 50-pixel header.
		int countMinutes = Mathf.FloorToInt((Time.time - logger.startTime) / 60.0f) + 1;

		
		Rect scrollRect = new Rect(0, 0, x, countMinutes * 60.0f + 50.0f);
		_scrollPosition = GUI.BeginScrollView(scroll,_scrollPosition, scrollRect);		


		if (isConfig == false) {
			
			float posY = 0;
			
			//render header
			for (int i = 0; i < 6; i++) {
				// Labels 0 to 50 mark ten-second steps across the width of a minute row.
				Rect rectTime = new Rect(i / 6.0f * width,0,70,50);
				GUI.Label(rectTime,(i*10f).ToString("0"));
			}
			
			posY += 50;
			
			foreach (var evt in logger.gameplayEvents) {
	
				Texture2D icon = GetIcon(evt.type);
				bool display = IsDisplay(evt.type);
				
				if (icon == null || !display) continue;
				
				float posX = 0.0f;
				// Example: an event at 75 s goes in row 1, a quarter of the way across, at y = 60
				// + 50 = 110. The 30-pixel icon is centred horizontally on posX.
				int countMinute = Mathf.FloorToInt(evt.time / 60.0f); 
				posX = width *(evt.time - countMinute * 60.0f) / 60.0f;
				float evtY = countMinute * 60.0f + posY;
				Rect evtRect = new Rect(posX -15.0f, evtY, 30.0f, 30.0f);
				GUI.DrawTexture(evtRect, icon);
			}
		}
		else {
			GUILayout.BeginVertical();
			for (int i =0;i<eventDisplays.Length;i++) {
				eventDisplays[i].isDisplay = GUILayout.Toggle(eventDisplays[i].isDisplay, eventDisplays[i].eventType.ToString());
			}
			GUILayout.Space(20);
			GUILayout.EndVertical();
		}
		GUI.EndScrollView();
	}
}
