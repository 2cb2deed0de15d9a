/*
 * Drives the tutorial overlay: sliding message panels, a hand that acts out gestures, a fading
 * popup and flashing indicator icons. ShowMessage picks a panel for the position, slides it in and
 * stores a continuation in _continueMessage. OnContinue first runs any one-shot forceContinue,
 * then runs that continuation only once the panel's tweens have finished (_tweening false). Init
 * places the panels and stops the indicators.
 */
using UnityEngine;
using System.Collections;

public class TutorialHud : MonoBehaviour
{
	public enum MenuPos
	{
		Top,
		Centre,
		Bottom,
		None
	}

	public const string HAND_POINT = "point";
	public const string HAND_TAP = "single tap";
	public const string HAND_DOUBLE_TAP = "double tap";
	public const string HAND_SWIPE = "swipe";
	private const float PANEL_SIZE = 100;
	[SerializeField] private GameObject successParticle;
	[SerializeField] private Transform particleSpawnPoint;

	
	[SerializeField] private GenericObject handTap;
	[SerializeField] private GenericObject msgTop;
	[SerializeField] private GenericObject msgBottom;
	[SerializeField] private GenericObject msgCentre;
	[SerializeField] private UILabel labelDemo;
	[SerializeField] private UILabel labelTry;
	private System.Action _continueMessage;

	private bool _tweening;
	private GenericObject _activeMenu;
	private MenuPos _activePos;
	
	public IndicatorIcon[] jumpIndicatorIcons;
	public IndicatorIcon[] strafeIndicatorIcons;
	
	public GenericObject HandTap { get { return handTap; } }
	public UILabel LabelDemo { get { return labelDemo; } }
	public System.Action forceContinue;
	
	public void HideButton()
	{
		if (_activeMenu != null && _activeMenu.ButtonA.gameObject.activeSelf)
		{
			_activeMenu.ButtonA.gameObject.SetActive(false);
		}
	}
	
	public void ShowButton(float delay = 0)
	{
		// Invoke uses scaled game time, and the button appears only if a menu is active and its
		// button is hidden at that moment.
		Invoke("ShowButtonDelayed", delay);
	}
	
	private void ShowButtonDelayed()
	{
		if (_activeMenu != null && !_activeMenu.ButtonA.gameObject.activeSelf)
		{
			_activeMenu.ButtonA.gameObject.SetActive(true);
		}
	}
	
	public void StopStrafeIndicator()
	{
		foreach (IndicatorIcon icon in strafeIndicatorIcons)
		{
			icon.Stop();
		}
	}
	
	public void StopJumpIndicator()
	{
		foreach (IndicatorIcon icon in jumpIndicatorIcons)
		{
			icon.Stop();
		}
	}

	public void StartJumpIndicator()
	{
		foreach (IndicatorIcon icon in jumpIndicatorIcons)
		{
			icon.StartSingleFlash();
		}
	}
	
	public void StartStrafeIndicator()
	{
		foreach (IndicatorIcon icon in strafeIndicatorIcons)
		{
			icon.StartSingleFlash();
		}
	}

	public void Init()
	{
		msgBottom.transform.localPosition = Vector3.down * PANEL_SIZE;
		// The centre panel's right-hand offset from GameUtil.GetNGUIRatio is also where
		// ShowMessage starts it and where HideMessage returns it.
		msgCentre.transform.localPosition = Vector3.right * GameUtil.GetNGUIRatio(msgCentre.gameObject, UICamera.mainCamera.pixelWidth);
		msgTop.transform.localPosition = Vector3.up * PANEL_SIZE;
		
		StopStrafeIndicator();
		StopJumpIndicator();
	}
	
	public void ShowPopup(string message, float duration = 4)
	{
		labelTry.gameObject.SetActive(true);
		labelTry.text = message;
		labelTry.alpha = 1;
		// The text stays at full alpha for duration seconds and then fades to 0 over one second;
		// each call also spawns a success particle.
		TweenAlpha t = TweenAlpha.Begin(labelTry.gameObject, 1, 0);
		t.from = 1;
		t.to = 0;
		t.delay = duration;
		GameObject.Instantiate(successParticle, particleSpawnPoint.position, Quaternion.identity);
	}
	
	public void HidePopup()
	{
		labelTry.gameObject.SetActive(false);
	}

	public void ShowMessage(MenuPos pos, string message)
	{
		ShowMessage(pos, message, () => { return; }, false);
	}
	
	public void ShowMessage(MenuPos pos, string message, System.Action onComplete, bool showButton)
	{
		// true maps to a delay of 0, which shows the button at once; false maps to -1, which keeps
		// it hidden.
		ShowMessage(pos, message, onComplete, showButton ? 0 : -1);
	}
	
	public void ShowMessage(MenuPos pos, string message, System.Action onComplete, float showButtonDelay = 2f, bool autoHide = true)
	{
		_activePos = pos;
		
		Vector3 start = Vector3.zero, end = Vector3.zero;
		GenericObject panel = null;
		// Bottom slides from 0 up to 100, Top from 0 down to -100, and Centre from its right-hand
		// offset to 0.
		switch (pos)
		{
			case MenuPos.Bottom:
				start = Vector3.zero;
				end = Vector3.up * PANEL_SIZE;
				panel = msgBottom;
				break;
			case MenuPos.Top:
				start = Vector3.zero;
				end = Vector3.down * PANEL_SIZE;
				panel = msgTop;
				break;
			case MenuPos.Centre:
				start = Vector3.right * GameUtil.GetNGUIRatio(msgCentre.gameObject, UICamera.mainCamera.pixelWidth);
				end = Vector3.zero;
				panel = msgCentre;
				break;
		}
		
		// An earlier message's pending button timer is dropped, so it cannot switch a button on.
		Go.killAllTweensWithTarget(this);
		panel.ButtonA.gameObject.SetActive(true);
		// A positive delay hides the button and uses a tween on this component only as a timer to
		// show it later; with the default of 2 it shows after two seconds. 0 leaves the button
		// shown, and a negative value hides it.
		if (showButtonDelay > 0)
		{
			panel.ButtonA.gameObject.SetActive(false);
			Go.to(this, showButtonDelay, new GoTweenConfig().onComplete(delegate { panel.ButtonA.gameObject.SetActive(true); }));
		}
		else if (showButtonDelay < 0)
		{
			panel.ButtonA.gameObject.SetActive(false);
		}
		
		panel.Label.text = message;
		_activeMenu = panel;

		DoTween(_activeMenu.transform, start, end, onComplete, autoHide);
	}

	public void HideHand()
	{
		// StopAllCoroutines stops only this component's routines. PlayAndHide runs on handTap and
		// ends because deactivating that object stops its coroutines. Killing the move tween also
		// keeps its onComplete from starting a new routine.
		StopAllCoroutines();
		Go.killAllTweensWithTarget(handTap.transform);
		handTap.gameObject.SetActive(false);
	}

	public void ShowHandAction(string animName, Vector3 position)
	{
		ShowHandAction(animName, position, Vector2.up, null, 0.5f, true);
	}

	public void ShowHandAction(string animName, Vector3 position, Vector2 direction, System.Action onAction = null, float delay = 0.5f, bool tweenPos = true)
	{
		position += Vector3.back;
		
		HideHand();
		
		handTap.transform.up = direction;
		handTap.gameObject.SetActive(true);
		Animation anim = handTap.ObjAnimation;
		anim.Play(animName);
		// The clip starts but is frozen on its first pose until PlayAndHide sets its speed back to
		// 1.
		anim[animName].speed = 0;
		
		if (tweenPos)
		{
			Go.to(handTap.transform, 0.25f, new GoTweenConfig().localPosition(position, false).setEaseType(GoEaseType.QuadInOut).onComplete(delegate { handTap.StartCoroutine(PlayAndHide(handTap, animName, onAction, delay)); }));
		}
		else
		{
			handTap.transform.localPosition = position;
			handTap.StartCoroutine(PlayAndHide(handTap, animName, onAction, delay));
		}
	}

	public void UpdateText(string text, bool shake = true)
	{
		_activeMenu.Label.text = text;
		if (shake)
		{
			// Any earlier shake is killed first so shakes do not stack; the new shake jitters the
			// label by up to 20 units over half a second.
			Go.killAllTweensWithTarget(_activeMenu.Label.transform);
			Go.to(_activeMenu.Label.transform, 0.5f, new GoTweenConfig().shake(Vector3.one * 20, GoShakeType.Position, 1, true).setIterations(1, GoLoopType.PingPong));
		}
	}
	
	public void HideMessage()
	{
		Vector3 end = Vector3.zero;
		switch (_activePos)
		{
			case MenuPos.Bottom:
			case MenuPos.Top:
				end = Vector3.zero;
				break;
			case MenuPos.Centre:
				end = Vector3.right * GameUtil.GetNGUIRatio(msgCentre.gameObject, UICamera.mainCamera.pixelWidth);
				break;
		}
		
		// The panel slides back to where ShowMessage started it, and _tweening is cleared when it
		// arrives.
		Go.to(_activeMenu.transform, 0.25f, new GoTweenConfig().localPosition(end, false).setEaseType(GoEaseType.BackIn).onComplete(delegate { _tweening = false; }));
	}
	
	private IEnumerator PlayAndHide(GenericObject obj, string animName, System.Action onAction, float delay)
	{
		// With delay 0.5 the hand holds its frozen pose for half a second, plays the clip, runs
		// onAction, and then holds the final pose another half second before hiding.
		yield return new WaitForSeconds(delay);
		Animation anim = obj.ObjAnimation;
		anim[animName].speed = 1;
		while (anim.IsPlaying(animName))
		{
			yield return null;
		}
		
		if (onAction != null)
		{
			onAction();
		}
		yield return new WaitForSeconds(delay);
		obj.gameObject.SetActive(false);
	}
	
	private void DoTween(Transform target, Vector3 start, Vector3 end, System.Action onComplete, bool autoHide)
	{
		_tweening = true;
		target.localPosition = start;
		target.localRotation = Quaternion.identity;
		GoTween t1 = Go.to(target, 0.25f, new GoTweenConfig().localPosition(end, false).setEaseType(GoEaseType.BackOut));
		// After the 0.25 s slide, the panel scales to 1.2 and back over two 0.125 s ping-pong
		// passes; _tweening clears only when this chain ends.
		GoTween t2 = Go.to(target, 0.125f, new GoTweenConfig().scale(Vector3.one * 1.2f, false).setIterations(2, GoLoopType.PingPong).setEaseType(GoEaseType.QuadInOut));
		
		GoTweenChain chain = new GoTweenChain();
		chain.append(t1);
		chain.append(t2);
		
		chain.play();
		chain.setOnCompleteHandler(delegate { _tweening = false; });
		
		if (autoHide)
		{
			// With autoHide the continuation clears itself, slides the panel back and calls
			// onComplete on arrival, so a second continue does nothing. Without autoHide the panel
			// stays and each continue calls onComplete again.
			_continueMessage = delegate {
				_continueMessage = null;
				_tweening = true;
				Go.to(target, 0.25f, new GoTweenConfig()
					.localPosition(start, false).setEaseType(GoEaseType.BackIn)
					.onComplete(delegate { onComplete(); _tweening = false; }));
			};
		}
		else
		{
			_continueMessage = delegate {
				onComplete();
			};
		}
	}
	
	private void OnContinue()
	{
		// forceContinue fires once and is cleared, even while a panel is still tweening.
		if (forceContinue != null)
		{
			forceContinue();
			forceContinue = null;
		}
		
		if (_tweening)
			return;
		
		if (_continueMessage != null)
		{
			_continueMessage();
		}
	}
}
