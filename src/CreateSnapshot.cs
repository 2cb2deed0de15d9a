/*
 * Builds a stats card showing the selected player's model, name and session statistics, then
 * captures it from the screen and posts it to Facebook as a PNG. Init must run before Start to set
 * auto-posting and the result callback. Start either uploads at once or wires up the post and
 * close buttons. The card is destroyed when the post completes or when it is closed.
 */
using UnityEngine;
using System.Collections;
using System;

public class CreateSnapshot : StaticUI {
		
	private int width = 480;
	private int height = 320;
	#region Inspector
	[SerializeField]
	private UILabel labelName;	
	
	[SerializeField]
	private UILabel labelStats;
	
	[SerializeField]
	private UIButtonMessage button;
	
	[SerializeField]
	private UIButtonMessage buttonClose;
	
	[SerializeField]
	PlayerParameterPreset[] presets;
	
	[SerializeField]
	private Transform spawnPoint;
	
	private Action<bool> _onPosted;
	
	private bool _autoPost;
	#endregion
	
	/// <summary>
	/// Call this before Start runs, since Start reads both values; Start replaces a null callback
	/// with a no-op.
	/// </summary>
	public void Init(bool autoPost, Action<bool> onPosted) {
		_autoPost = autoPost;
		_onPosted = onPosted;
	}
	
	void Start() {
		if(_onPosted == null) {
			_onPosted = (posted) => {};
		}
		
		AttachToUI(-50f);
		int index = GameParameters.Instance.inParameters.selectedPlayer;
		
		// The selected player index picks the preset, so presets needs an entry for every
		// selectable player.
		PlayerParameterPreset preset = presets[index];
		GameObject clone = Instantiate(preset.model) as GameObject;
		GameUtil.Attach(spawnPoint, clone.transform, true);
		GameUtil.SetLayer(clone, gameObject.layer);
		labelName.text = preset.name;
		
		PlayerStatistics statistic = UserSession.Instance.GameState.Statistics;
        // The label's inspector text is the format string, with placeholders {0} to {5} for score,
        // formatted play time, kills, chests, coins and deaths.
        labelStats.text = string.Format(labelStats.text, statistic.score, GameUtil.FormatTime(statistic.totalGameTime),
            statistic.numOfEnemyKilled, statistic.chestOpen, statistic.coinGet, statistic.numOfDeath);
		
		if(_autoPost) {
			StartCoroutine(UploadPNG());
		}
		else {
			button.OnReleased += () => {
				StartCoroutine(UploadPNG());
			};
		
			buttonClose.OnReleased += () => {
				_onPosted(false);
				Destroy(gameObject);
			};
		}
	}
	
	IEnumerator UploadPNG() {
		// Disabling both buttons stops a second upload or a close while the capture is running.
		buttonClose.GetComponent<UIImageButton>().collider.enabled = false;
		button.GetComponent<UIImageButton>().collider.enabled = false;
		
		Camera camera = NGUITools.FindCameraForLayer(gameObject.layer);
		UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
		// Screen pixels per UI unit: for example 640 / 320 gives 2, and 768 / 320 gives 2.4.
		float ratio = (float)camera.pixelHeight / root.activeHeight;
			
		// Waiting until the frame is rendered lets ReadPixels read the finished card.
		yield return new WaitForEndOfFrame();

		int ratioWidth = Mathf.FloorToInt(width * ratio);
		int ratioHeight = Mathf.FloorToInt(height * ratio);

		Texture2D texture = new Texture2D(ratioWidth, ratioHeight, TextureFormat.RGB24, false);
		// Reads a centred rectangle of the scaled card size; on a 1136 by 640 screen with ratio 2,
		// that is 960 by 640 pixels starting at x 88, y 0.
		texture.ReadPixels(new Rect(Screen.width * 0.5f - ratioWidth * 0.5f, Screen.height * 0.5f - ratioHeight * 0.5f, ratioWidth, ratioHeight), 0, 0);
		texture.Apply();

		ClickBlocker.Instance.ShowBlocker(transform, "Posting...");
		
		Texture2D textureResized = new Texture2D(width, height, TextureFormat.RGB24, false);
		// Bilinear sampling at normalized coordinates scales the capture back to 480 by 320 at any
		// screen density.
		for (int i = 0; i < width; i++) {
			for (int j = 0; j < height; j++) {
				textureResized.SetPixel(i, j, texture.GetPixelBilinear((float)i  / width, (float)j / height));
			}
		}
		textureResized.Apply();

		byte[] bytes = textureResized.EncodeToPNG();
		Destroy(texture);
		Destroy(textureResized);
				
		FacebookFacade.PostImage(bytes, "My Ninja Chaos stats. Challenge me on the facebook leaderboards! ", (success) => {
			if(success) {
				_onPosted(true);
			}
			else {
				_onPosted(false);
				ConfirmPanel.Instance.ShowConfirm("Sorry couldn't post to Facebook", ()=>{}, "Cancel");
			}
			
			Destroy(gameObject);
			ClickBlocker.Instance.HideBlocker();
		});
	}
}
