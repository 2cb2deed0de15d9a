using UnityEngine;

/// <summary>
/// Base of the menu sections that MenuController enters and leaves through its state machine;
/// panels spring in and out with a short scale tween.
/// </summary>
public class BaseMenuController : MonoBehaviour {

	private const float springTime = 0.25f;

	public virtual void Enter() {
	}

	public virtual void Leave() {
	}

	/// <summary>
	/// Activates the panel and scales it up from nothing to its own scale, then calls onComplete.
	/// </summary>
	protected void SpringIn(GameObject panel, System.Action onComplete) {
		Vector3 scale = panel.transform.localScale;
		panel.SetActive(true);
		panel.transform.localScale = Vector3.zero;
		Spring(panel, scale, onComplete);
	}

	/// <summary>
	/// Scales the panel down to nothing, deactivates it with its scale restored, then calls
	/// onComplete.
	/// </summary>
	protected void SpringOut(GameObject panel, System.Action onComplete = null) {
		Vector3 scale = panel.transform.localScale;
		Spring(panel, Vector3.zero, () => {
			panel.SetActive(false);
			panel.transform.localScale = scale;
			if(onComplete != null) onComplete();
		});
	}

	private void Spring(GameObject panel, Vector3 scale, System.Action onFinished) {
		TweenScale tween = TweenScale.Begin(panel, springTime, scale);
		tween.method = UITweener.Method.EaseInOut;
		tween.onFinished = (t) => {
			t.onFinished = null;
			if(onFinished != null) onFinished();
		};
	}

	protected void LeaveImmediate(GameObject panel) {
		panel.SetActive(false);
	}
}
