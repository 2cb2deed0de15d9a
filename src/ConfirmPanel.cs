/*
 * Provides a modal message panel, created on first use from a Resources prefab, that shows either
 * one confirm button or a yes/no pair. Each Show call runs Setup, which attaches the panel to the
 * UI camera, slides the container in from above and fades in the backdrop. It then stores the OK
 * and Cancel actions that OnOK and OnCancel run. Hide and OnDisable both clear those actions, so a
 * press after closing does nothing.
 */
using UnityEngine;

public class ConfirmPanel : StaticUI {
	
	#region Inspector
	[SerializeField]
	private UILabel labelMessage;
		
	[SerializeField]
	private GameObject panelContainer;
	
	[SerializeField]
	private UISprite panelBlocker;

	[SerializeField]
	private GenericObject panelConfirm;
	
	[SerializeField]
	private GenericObject panelChoice;
	#endregion
		
	private System.Action _onOK;
	private System.Action _onCancel;
	
	private static ConfirmPanel _instance;
	/// <summary>
	/// Setup sets this flag and only Hide clears it, so callers can check whether a dialog is open.
	/// </summary>
	private bool _isActive;
	public bool IsActive {
		get {
			return _isActive;
		}
	}
	
	public static ConfirmPanel Instance {
		get {
			if(_instance == null) {
				Object prefab = Resources.Load("Prefabs/Menu/Panel Confirm");
				GameObject clone = Instantiate(prefab) as GameObject;
				foreach(Transform cloneTrans in clone.transform) {
					cloneTrans.gameObject.hideFlags = HideFlags.DontSave;	
				}
				_instance = clone.GetComponent<ConfirmPanel>();
			}
			return _instance;
		}
	}
	
	void OnDestroy() {
		// Only the object registered as the singleton destroys its GameObject; any other copy just
		// unloads unused assets.
		if(_instance == this)
		    Destroy(_instance.gameObject);
		Resources.UnloadUnusedAssets();
	}
	
	public void ShowChoice(string yes = "Yes", string no = "No") {
		// Shows a yes/no choice with no message and no callbacks, so either button just hides the
		// panel.
		ShowChoice(true, null, null, yes, no);
	}
	
	public void ShowChoice(bool autoHide, string label = "", System.Action onOK = null, string yes = "Yes", string no = "No" , bool renderBlocker = true) {
		ShowChoice(autoHide, label, onOK, null, yes, no, renderBlocker);
	}
	
	/*
	* 	Show only confirm 
	*/
	
	public void ShowConfirm(string label = "", string yes = "Yes") {
		ShowConfirm(label, null, yes);
	}
	
	public void ShowConfirm(string label = "", System.Action onOK = null, string yes= "Yes") {
		Setup(true);
		labelMessage.text = label;
		panelConfirm.gameObject.SetActive(true);
		panelChoice.gameObject.SetActive(false);
		gameObject.SetActive(true);
		
		// Hide runs before the caller's action, so that action can open a new dialog without it
		// being closed straight afterwards.
		_onOK = () => {
			Hide(); 
            if(onOK != null)	
              onOK();
            
		};
		
		panelConfirm.Label.text = yes;
	}
		
	/*
	*	Default to close panel when OK or CANCEL are pressed
	*	without autoHide, onOK hides the choice buttons, which must be reset before opening a new session
	*/
	public void ShowChoice(bool autoHide, string label = "", System.Action onOK = null, System.Action onCancel = null, string yes = "Yes", string no = "No", bool renderBlocker = true) {
		Setup(renderBlocker);
		labelMessage.text = label;
		panelConfirm.gameObject.SetActive(false);
		panelChoice.gameObject.SetActive(true);
		gameObject.SetActive(true);
		
		if(autoHide) {
			_onOK = () => {
				Hide(); 
	            if(onOK != null)	
	              onOK();
	            
			};
			
			_onCancel = () => {
				Hide(); 
	            if(onCancel != null)	
	              onCancel();	
			};
		}
		else {
			// Without autoHide the caller's actions replace Hide, so the panel stays open unless
			// they close it; a missing action falls back to Hide.
			_onOK = onOK == null ? () => {Hide();} : onOK;
			_onCancel = onCancel == null ? () => {Hide();} : onCancel;
			// This runs after the caller's OK action and hides the choice buttons; the next
			// ShowChoice call turns them back on.
			_onOK += () => {
				panelChoice.gameObject.SetActive(false);	
			};
		}
		
		panelChoice.Label.text = yes;
		panelChoice.LabelB.text = no;
	}
	
	public void Hide() {
		_onOK = null; 
		_onCancel = null;
		_isActive = false;
		gameObject.SetActive(false);
	}
	
	private void Setup(bool renderBlocker) {

        AttachToUI(-200f);

		float tweenTime = 0.25f;
								
		UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
		Transform cTrans = panelContainer.transform;
		
		//start above the screen and slide in
		cTrans.localPosition = root.manualHeight * Vector3.up;
		
		// Slides the container from manualHeight units above down to its resting position in 0.25
		// seconds.
		TweenPosition tPosition = TweenPosition.Begin(cTrans.gameObject, tweenTime, Vector3.zero);
		tPosition.method = UITweener.Method.EaseInOut;
		
		_isActive = true;
		
		//if request transparent background, don't render blocker
		
		if(renderBlocker) {
			// The from and to values set just below override Begin's target, so the backdrop
			// actually fades from clear to white at 90% alpha.
			TweenColor tColor = TweenColor.Begin(panelBlocker.gameObject, tweenTime, Color.black);
			tColor.from = Color.clear;
			tColor.to = new Color(1f,1f,1f, 0.9f);
		}
		else {
			panelBlocker.alpha = 0f;
		}
	}
	
	void Awake() {
	}
		
	void OnDisable() {
		// Dropping the actions whenever the panel is disabled keeps a later press from running a
		// stale callback.
		_onOK = null; 
		_onCancel = null;
	}
	
	/// <summary>
	/// The pressed object is ignored; whatever OK action the last Show call stored runs, or nothing
	/// runs after Hide.
	/// </summary>
	void OnOK(GameObject go) {
		if(_onOK != null) {
			_onOK();	
		}
	}
	
	void OnCancel(GameObject go) {
		if(_onCancel != null) {
			_onCancel();	
		}
	}
}
