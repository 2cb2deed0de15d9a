/*
 * Drives the in-game HUD: score, coins, countdown, super-move gauge, damage shake, level banners
 * and floating score labels. Awake hides the panels and every public component field marked
 * DisableAtStart, and prepares a paused shake tween. Init then binds the game manager, sets up the
 * child menus and starts the HudAction loop. HudActions are queued callbacks run once per frame
 * until their isFinish check returns true. Init must run before AddHudAction, since it creates the
 * action list.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class InGameHud : MonoBehaviour
{
    /// <summary>
    /// Callbacks for one queued action; any of them may be null, and an action without isFinish is
    /// never removed.
    /// </summary>
    public class HudAction
    {
        public Action startAction;
        public Action finishAction;
        public Action updateAction;
        public Func<bool> isFinish;
        public bool started;
    }

    public class WarningFlareHud
    {
        public Vector2 screenPos;
        public float rotation;
        public bool enable;
    }

    [SerializeField]
    private SceneLoader sceneLoader;

    [SerializeField]
    private AttackReady attackReady;

    [SerializeField]
    private GameObject doubleCoinEffect;

    [SerializeField]
    private GameObject doubleScoreEffect;

    [SerializeField]
    private UILabel labelCountDown;

    [SerializeField]
    private GameObject superMoveGlow;

    [SerializeField]
    private UISlider superMoveGauge;

    [SerializeField]
    private UIPanel bottomLeftPanel;

    [SerializeField]
    private Transform lifeBarPanel;

    [SerializeField]
    private UILabel labelCoins;

    [SerializeField]
    private UILabel labelTimer;

    [SerializeField]
    private Transform[] hudPanels;

    [SerializeField]
    private GameObject nextLevel;

	#region Public fields

	[DisableAtStart]
	public UISprite damageTexture;

	public UILifeBlock uiLifeBlock;
	
	public UIComboScore uiComboScore;
	
	public MenuText menuText;
	
	public PauseMenu pauseMenu;
	
	public UIButtonMessage buttonPause;
    
    public GenericObject scoreLabelPrefab;
    
    public UISprite warningPrefab;
    
    public UISprite flarePrefab;
    
    public UIStartMessage uiStartMessage;
    
    public UIEndMessage uiEndMessage;

    [DisableAtStart]
    public RankScreen rankScreen;
    #endregion

    #region Private fields

    private bool superMoveGaugeAnim = false;

	private GameManager _gameManager;

    private List<HudAction> _hudActions = null;

    private Camera _uicamera = null;

    private Vector3 _originCoinLabelScale = new Vector3();

    /// <summary>
    /// Created in Awake and kept paused so that DamageShake can replay it from the start.
    /// </summary>
    GoTween _shakeTween;
	#endregion

	#region Accessors

    public SceneLoader SceneLoader
    {
        get
        {
            return sceneLoader;
        }
    }

    public AttackReady AttackReady
    {
        get
        {
            return attackReady;
        }
    }

    public GameObject DoubleCoinEffect
    {
        get
        {
            return doubleCoinEffect;
        }
    }

    public GameObject DoubleScoreEffect
    {
        get
        {
            return doubleScoreEffect;
        }
    }

    public bool ShowHud
    {
        set
        {
            foreach (Transform transformHud in hudPanels)
            {
                transformHud.gameObject.SetActive(value);
            }
        }
    }
    
	#endregion

	#region Method

	/// <summary>
	/// Only public fields are scanned, since GetFields without binding flags returns public
	/// members; marked fields whose type is not a Component are skipped.
	/// </summary>
	void Awake()
    {
        Type type = GetType();
        System.Reflection.FieldInfo[] infos = type.GetFields();
        foreach (System.Reflection.FieldInfo info in infos)
        {
            if (info.FieldType.IsSubclassOf(typeof(Component)))
            {
                foreach (object objAttribute in info.GetCustomAttributes(true))
                {
                    if (objAttribute is DisableAtStart)
                    {
                        Component comp = info.GetValue(this) as Component;
                        comp.gameObject.SetActive(false);
                    }
                }
            }
        }

        ShowHud = false;
        nextLevel.gameObject.SetActive(false);
        superMoveGlow.SetActive(false);
        superMoveGauge.transform.localScale = Vector3.one;

        // Stored so that the coin pulse can snap the label back to its original scale.
        _originCoinLabelScale = labelCoins.transform.localScale;

        _shakeTween = Go.to(lifeBarPanel.gameObject.transform, 0.3f,
            new GoTweenConfig().shake(new Vector3(0.02f, 0.02f,0.0f), GoShakeType.Position, 1));
        _shakeTween.pause();
    }

	public void Init(GameManager gameManager)
	{
        // Reset coin label
        UpdateCoins();

        // Finds the camera that renders this HUD's layer; Score uses it to place labels over world
        // positions.
        _uicamera = NGUITools.FindCameraForLayer(gameObject.layer);

		_gameManager = gameManager;
		pauseMenu.Init(_gameManager);

		uiEndMessage.Init(_gameManager);
		uiStartMessage.Init(_gameManager);

		ResetHudActions();
        StartCoroutine(UpdateHudActions());
	}	

    public void GameFinish()
    {
        uiComboScore.ResetScore();
        labelCountDown.enabled = false;
    }

    /// <summary>
    /// Negative time is shown as zero; 125.7 s gives 2 minutes and 5 seconds, shown as "02:05".
    /// </summary>
    public void SetTimer(float time)
    {
        time = Mathf.Clamp(time, 0.0f, float.MaxValue);
        string strTime = String.Format("{0:00}:{1:00}", Mathf.FloorToInt(time / 60.0f), Mathf.FloorToInt(time % 60.0f));
        labelCountDown.text = strTime;
    }
    #endregion

    /** General Event management mechanism for Scene: comparable to XNA update mechanism. **/

    public void ResetHudActions()
    {
        // Drops any queued actions without running their finish callbacks.
        _hudActions = new List<HudAction>();
    }


    /** Add score animation **/

    public void AddScore(Vector3 worldPosition, int score, float time)
    {
        StartCoroutine(Score(worldPosition, score, time));
    }

    /// <summary>
    /// Restarting before play makes repeated hits replay the whole shake instead of resuming it.
    /// </summary>
    public void DamageShake()
    {
        _shakeTween.restart();
        _shakeTween.play();
    }

    // Set new superMove value.
    public void SetSuperMoveGaugeValue(float value)
    {
        superMoveGauge.sliderValue = value;

        // The glow turns on only at exactly 1.0, and its sound plays only when the glow switches
        // from hidden to shown.
        if (value == 1.0f)
        {
            if (!superMoveGlow.activeSelf)
            {
                superMoveGlow.SetActive(true);
                superMoveGlow.audio.Play();
            }
        }
        else
        {
            if (superMoveGlow.activeSelf)
            {
                superMoveGlow.SetActive(false);
            }
        }
    }

    public void AddHudAction(Action startAction, Action finishAction, Action updateAction, Func<bool> isFinish)
    {
        HudAction action = new HudAction();
        action.startAction = startAction;
        action.finishAction = finishAction;
        action.updateAction = updateAction;
        action.isFinish = isFinish;
        _hudActions.Add(action);
    }

    public void UpdateScore(int value)
    {
        // "n0" adds group separators and no decimals, e.g. 12345 becomes "12,345" under an English
        // culture.
        labelTimer.text = string.Format("{0:n0}", value);
    }

    public void UpdateCoins()
    {
        labelCoins.text = string.Format("{0:n0}", UserSession.Instance.GameState.coins);
    }

    public void ShowCoinAddEffect()
    {
        StartCoroutine(CoinAdd());
    }

    /// <summary>
    /// Scales the coin label to 1.7 times its stored scale over 0.25 s and snaps it back when the
    /// tween ends; ignoreTimeScale keeps the tween running while time is scaled or paused.
    /// </summary>
    IEnumerator CoinAdd()
    {
        TweenScale coinscale = TweenScale.Begin(labelCoins.gameObject, 0.25f, 
            new Vector3(1.7f * _originCoinLabelScale.x, 1.7f * _originCoinLabelScale.y, 1f));
        coinscale.method = UITweener.Method.EaseInOut;
        coinscale.onFinished = delegate (UITweener tween)
        {
            labelCoins.transform.localScale = _originCoinLabelScale;
        };
        coinscale.ignoreTimeScale = true;
        yield return null;
    }

	/// <summary>
	/// Rewinds and replays the banner, raises the sound manager's pitch by 0.05 on every call, and
	/// hides the banner after one clip length.
	/// </summary>
	public IEnumerator NextLevel(string message)
	{
		
		nextLevel.gameObject.SetActive(true);
		string animName = nextLevel.animation.clip.name;		
		nextLevel.gameObject.GetComponentInChildren<UILabel>().text = message;
		nextLevel.gameObject.animation[animName].normalizedTime = 0.0f;
		nextLevel.gameObject.animation.Play();
		nextLevel.gameObject.audio.Play();

        _gameManager.SoundManager.Pitch += 0.05f;

        yield return new WaitForSeconds(nextLevel.animation[animName].length);

		nextLevel.SetActive(false);
	}

    /// <summary>
    /// The label takes the current combo multiplier's colour and is parented to the bottom-left
    /// panel before being moved over the world position at that panel's depth.
    /// </summary>
    protected IEnumerator Score(Vector3 worldPosition, int score, float time)
    {
        GenericObject scoreInstance = Instantiate(scoreLabelPrefab) as GenericObject;
        scoreInstance.Label.text = String.Format("+ {0}", score);        
        scoreInstance.Label.color = _gameManager.ScoreCombo.Multiplier.color;

        // Align local position to bottomLeftPanel
        GameUtil.Attach(bottomLeftPanel.transform, scoreInstance.transform);

        GameUtil.AlignWorldPos(
            _uicamera, scoreInstance.transform, worldPosition, bottomLeftPanel.transform.position.z);
        yield return null;
    }

    /// <summary>
    /// Finished actions are collected and removed after the loop. The loop runs over a copy, so a
    /// callback may add actions; they start on the next pass.
    /// </summary>
    protected IEnumerator UpdateHudActions()
    {
        while (true)
        {
            List<HudAction> removeHudActions = new List<HudAction>();
            // A new action's start, update and finish check all run in its first pass, so an
            // action can finish in the same frame it starts.
            foreach (HudAction hudAction in _hudActions.ToArray())
            {
                if (!hudAction.started)
                {
                    if (hudAction.startAction != null)
                    {
                        hudAction.startAction();
                    }
                    hudAction.started = true;
                }

                if (hudAction.updateAction != null)
                {
                    hudAction.updateAction();
                }

                if (hudAction.isFinish != null && hudAction.isFinish())
                {
                    if (hudAction.finishAction != null)
                    {
                        hudAction.finishAction();
                    }
                    removeHudActions.Add(hudAction);
                }
            }

            foreach (HudAction hudAction in removeHudActions)
            {
                _hudActions.Remove(hudAction);
            }

            yield return new WaitForEndOfFrame();
        }
    }
}
