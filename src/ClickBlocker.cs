/*
 * Shows a full-screen input blocker with a loading caption. The lazily created singleton fades its
 * sprite in over the UI camera and runs an optional callback when the fade ends. It fades back out
 * and deactivates on HideBlocker, or five seconds after the latest ShowBlocker call.
 */
using UnityEngine;
using System.Collections;

public class ClickBlocker : StaticUI {
	
	[SerializeField]
	private UISprite _blocker;
	[SerializeField]
	private float _tweenTime = 0.5f;
	
	[SerializeField]
	private GenericObject spriteLoaderIcon;
	
	[SerializeField]
	private UILabel labelLoader;

	private static ClickBlocker _instance;
	/// <summary>
	/// The first access instantiates the panel prefab from Resources, and its direct children are
	/// flagged DontSave so they are not written into the scene.
	/// </summary>
	public static ClickBlocker Instance {	
		get {
			if(_instance == null) {
				Object prefab = Resources.Load("Prefabs/Menu/Panel Blocker");
				GameObject clone = Instantiate(prefab) as GameObject;
				foreach(Transform cloneTrans in clone.transform) {
					cloneTrans.gameObject.hideFlags = HideFlags.DontSave;	
				}
				_instance = clone.GetComponent<ClickBlocker>();
			}
			return _instance;
		}
	}
	
	private float _timeOut = 5f;
	
	void Awake() {
		// The blocker starts hidden, so a fresh instance blocks nothing until ShowBlocker runs.
		NGUITools.SetActive(gameObject, false);
	}
		
	void OnDestroy() {
		if(Instance != null)
		    Destroy(Instance.gameObject);
		Resources.UnloadUnusedAssets();
	}
	
	public void ShowBlocker(Transform trans = null, string text = "Loading", System.Action onDone = null) {
		labelLoader.text = text;	
		Setup(trans);
		_blocker.color = Color.clear;
		TweenColor tColor = TweenColor.Begin(_blocker.gameObject, _tweenTime, Color.white);
		tColor.method = UITweener.Method.EaseInOut;	
		tColor.onFinished = (tween) => {
			// Clearing the handler stops it firing again if a later tween on this sprite reuses
			// the same tweener.
			tween.onFinished = null;
			if(onDone != null) onDone();
		};
		// Restarting the timeout means repeated calls extend it instead of stacking several hide
		// timers.
		StopAllCoroutines();
		StartCoroutine(TimeOut());
	}
	
	
	private void Setup(Transform trans) {
		if(trans == null) {
			trans = transform;	
		}
		NGUITools.SetActive(gameObject, true);
		Camera cam = NGUITools.FindCameraForLayer(gameObject.layer);
		
		GameUtil.Attach(cam.transform, transform, true);
		GameUtil.MoveZAxis(transform, -110f, Space.Self);
	}
	
	public void HideBlocker(System.Action onDone = null) {
		TweenColor tColor = TweenColor.Begin(_blocker.gameObject, _tweenTime, Color.clear);
		tColor.method = UITweener.Method.EaseInOut;	
		tColor.onFinished = (tween) => {
			tween.onFinished = null;
			NGUITools.SetActive(gameObject, false);
			if(onDone != null) onDone();
		};
	}
		
	private IEnumerator TimeOut() {
		yield return new WaitForSeconds(_timeOut);		
		HideBlocker();
	}
}
