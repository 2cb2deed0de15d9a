/*
 * Drives in-game hints for actions the player has been neglecting. Each frame, Update checks every
 * hint type's timer and queues the overdue ones through ShowHint. A coroutine on a separate runner
 * object takes one queued hint at a time and shows it through the tutorial HUD. When the player
 * performs an action, the matching type's timer restarts and it is dropped from the queue, so
 * hints appear only while an action goes unused. Init fills the history with the four types,
 * subscribes to player and pause events and starts the coroutine; Update only visits types that
 * Init added.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Hint : MonoBehaviour
{
    public enum HintType
    { 
        SuperMove,
        Attack,
        SingleTap,
        DoubleTap
    }

    /// <summary>
    /// Per-type record: lastShowTime is the last moment the hint was queued or its action was
    /// performed, and showTimes counts both, which is checked against the config's maxHintTime.
    /// </summary>
    private class HintHistory
    {
        public float lastShowTime;

        public int showTimes;

        public HintHistory()
        {
            Reset();
        }

        public void Reset()
        {
            // Starting from the current time means a fresh or reset record waits a full waitTime
            // before its first hint.
            lastShowTime = Time.time;
            showTimes = 0;
        }
    }

    [SerializeField]
    private HintConfig _hintConfig;

    [SerializeField]
    private GameManager _gameManager;

    [SerializeField]
    private TutorialHud _tutorialHud;

    [SerializeField]
    private MenuText _menuText;

    /// <summary>
    /// These two counters decide which variant of each tap hint is shown; see the DoubleTap and
    /// SingleTap cases in ProcessHintQueue.
    /// </summary>
    private int _dodgePerformed = 0;

    private int _jumpPerformed = 0;

    [SerializeField]
    private float _messageWait = 2;

    private Dictionary<HintType, HintHistory> _hintHistory = new Dictionary<HintType, HintHistory>();

    /// <summary>
    /// Pending hints in arrival order. ShowHint never adds a type that is already present, so each
    /// type appears at most once.
    /// </summary>
    private List<HintType> _hintQueue = new List<HintType>();

    private bool _active = true;

    /// <summary>
    /// Turning hints off hides any visible hand and popup. Turning them on restarts every type's
    /// wait from now and zeroes the action counters. Either way the queue is emptied.
    /// </summary>
    public bool Active
    {
        set 
        {
            _active = value;
            _hintQueue.Clear();

            if (!_active)
            {
                StopIndicator();
            }
            else
            {
                foreach (HintHistory hist in _hintHistory.Values)
                {
                    hist.Reset();
                }

                _dodgePerformed = 0;
                _jumpPerformed = 0;
            }
        }
    }

    public void Init()
    {
        _hintHistory = new Dictionary<HintType, HintHistory>();
        _hintHistory[HintType.SingleTap] = new HintHistory();
        _hintHistory[HintType.Attack] = new HintHistory();

        _hintHistory[HintType.DoubleTap] = new HintHistory();
        _hintHistory[HintType.SuperMove] = new HintHistory();
        _hintQueue = new List<HintType>();
        
        _dodgePerformed = 0;
        _jumpPerformed = 0;

        // A double jump counts as both a double-tap and a single-tap action, so it postpones both
        // hints.
        _gameManager.Player.onJump += delegate(bool isDoubleJump) 
        {
            if (isDoubleJump)
            {
                OnHintAction(HintType.DoubleTap);
                OnHintAction(HintType.SingleTap);
            }
            else
            {
                OnHintAction(HintType.SingleTap);
            }

            _jumpPerformed++;
        };

        _gameManager.Player.onDodge += delegate()
        {
            OnHintAction(HintType.DoubleTap);
            OnHintAction(HintType.SingleTap);

            _dodgePerformed++;
        };

        _gameManager.Player.onAttack += delegate()
        {
            OnHintAction(HintType.Attack);
        };

        // A strafe counts toward dodges, not jumps. Once dodges outnumber jumps, the tap hints
        // switch to their jump variants.
        _gameManager.Player.onStrafe += delegate()
        {
            OnHintAction(HintType.SingleTap);
            _dodgePerformed++;
        };

        _gameManager.Player.onSuperMove += delegate()
        {
            OnHintAction(HintType.SuperMove);
        };

        _gameManager.GameFlow.OnPause += delegate(bool paused) 
        {
            StopIndicator();
        };

        // The queue coroutine is started on a new GameObject, so its lifetime is tied to that
        // runner rather than to this component.
        GameObject coroutinesObject = new GameObject("Hint runner");
        CoroutineRunner advertRunner = (CoroutineRunner)coroutinesObject.AddComponent(typeof(CoroutineRunner));
        advertRunner.StartCoroutine(ProcessHintQueue());

        // After more than three games, hints are switched off once. For example, numOfGame 4 with
        // the flag unset turns hintOn off and sets the flag. The flag stops this from overriding a
        // player who turns hints back on.
        GameState gameState = UserSession.Instance.GameState;
        if (!gameState.hintAutoDisabled && gameState.Statistics.numOfGame > 3)
        {
            gameState.hintOn = false;
            gameState.hintAutoDisabled = true; //no need to auto disable gain if user regree
        }

        // The saved preference replaces the default true of _active.
        _active = gameState.hintOn; 
    }

    public void StopIndicator()
    {
        _tutorialHud.HidePopup();
        _tutorialHud.HideHand();
    }

    /// <summary>
    /// Performing an action counts like a showing: it bumps showTimes, restarts the wait and
    /// cancels any queued hint of that type.
    /// </summary>
    private void OnHintAction(HintType hintType)
    {
        _hintHistory[hintType].showTimes++;
        _hintHistory[hintType].lastShowTime = Time.time;

        _hintQueue.RemoveAll((HintType obj) =>
        {
            return obj == hintType;
        });
    }

    private void ShowHint(HintType hintType)
    {
        // Hints are suppressed while inactive, in tutorial levels, or when the type is already
        // queued.
        if (!_active || _gameManager.Timeline.levelDefinition.isTutorial || _hintQueue.Contains(hintType)) return;

        // Counting and timestamping at queue time, not display time, keeps Update from re-queuing
        // the same type on the next frame.
        _hintHistory[hintType].showTimes++;
        _hintHistory[hintType].lastShowTime = Time.time;
        _hintQueue.Add(hintType);
    }

    void Update()
    {
        if (!_active || _gameManager.Timeline.levelDefinition.isTutorial) return;
        foreach (HintType hintType in _hintHistory.Keys)
        {
            HintConfig.Config hintConfig = _hintConfig.GetHintConfig(hintType);
            HintHistory hist = _hintHistory[hintType];

            // While the super-move gauge is below full, its timer is held at now. The super move
            // hint therefore only becomes due waitTime after the gauge fills.
            if (hintType == HintType.SuperMove && _gameManager.Player.SuperMoveGauge < 1.0f)
            {
                hist.lastShowTime = Time.time;   
            }

            // A hint is due when it has been counted fewer than maxHintTime times and more than
            // waitTime seconds have passed. For example, waitTime 10 and a last action at 5 make
            // it due after time 15.
            if (hist.showTimes < hintConfig.maxHintTime && Time.time - hist.lastShowTime > hintConfig.waitTime)
            {
                ShowHint(hintType);
            }
        }
    }

    private IEnumerator ProcessHintQueue()
    {
        while (true)
        {
            // One hint is taken per cycle. After showing it, the loop waits _messageWait and then
            // a fixed 4 seconds before the next one. With an empty queue it just yields a frame.
            if (_hintQueue.Count > 0)
            {
                HintType type = _hintQueue[0];
                _hintQueue.RemoveAt(0);

                Vector3 screenPos;

                // Without a HUD the hint is still dequeued, and the 4 second pause still applies.
                if (_tutorialHud != (TutorialHud)null)
                {
                    switch (type)
                    {
                        case HintType.Attack:
                            // The attack hint is skipped when there are no enemies. The swipe
                            // direction is the screen-space vector from the player to the first
                            // enemy.
                            if (_gameManager.Enemies.Count > 0)
                            {
                                Camera cam = Camera.main;

                                Vector3 screenPosEnemy = cam.WorldToScreenPoint(_gameManager.Enemies[0].cachedTransform.position);
                                Vector3 screenPosPlayer = cam.WorldToScreenPoint(_gameManager.Player.cachedTransform.position);
                                Vector3 vel = screenPosEnemy - screenPosPlayer;

                                _tutorialHud.ShowHandAction("swipe", new Vector3(Screen.width * 0.5f, Screen.height * 0.25f, 0), vel, delegate() { }, 2 / 4.0f, true);
                                _tutorialHud.ShowPopup(_menuText.hintAttack, _messageWait);
                                yield return new WaitForSeconds(_messageWait);
                            }
                            break;
                        case HintType.DoubleTap:
                            // If jumps are at least as many as dodges, it shows the dodge text low
                            // on screen with x at 25% or 75% of the width. Otherwise it shows the
                            // double-jump text high on screen with x at 20%, 50% or 80%.
                            if (_jumpPerformed >= _dodgePerformed)
                            {
                                screenPos = new Vector3((0.25f + Random.Range(0, 2) * 0.5f) * Screen.width, Screen.height * 0.25f, 0);
                                _tutorialHud.ShowPopup(_menuText.hintDodge, _messageWait);
                            }
                            else
                            {
                                screenPos = new Vector3((0.2f + Random.Range(0, 3) * 0.3f) * Screen.width, Screen.height * 0.75f, 0);
                                _tutorialHud.ShowPopup(_menuText.hintDoubleJump, _messageWait);
                            }
                            _tutorialHud.ShowHandAction("double tap", screenPos, Vector2.up, delegate() { }, 2 / 4.0f, true);
                            yield return new WaitForSeconds(_messageWait);
                            break;
                        case HintType.SingleTap:
                            // Same placement rule as DoubleTap, choosing between the strafe and
                            // jump texts.
                            if (_jumpPerformed >= _dodgePerformed)
                            {
                                 screenPos = new Vector3((0.25f + Random.Range(0, 2) * 0.5f) * Screen.width, Screen.height * 0.25f, 0);
                                 _tutorialHud.ShowPopup(_menuText.hintStrafe, _messageWait);
                            }
                            else
                            {
                                 screenPos = new Vector3((0.2f + Random.Range(0, 3) * 0.3f) * Screen.width, Screen.height * 0.75f, 0);
                                 _tutorialHud.ShowPopup(_menuText.hintJump, _messageWait);
                            }
                            _tutorialHud.ShowHandAction("single tap", screenPos, Vector2.up, delegate() { }, 2 / 4.0f, true);
                            yield return new WaitForSeconds(_messageWait);
                            break;
                        case HintType.SuperMove:
                           _tutorialHud.ShowHandAction("swipe", new Vector3(Screen.width * 0.5f, Screen.height * 0.25f, 0),Vector3.down, delegate() { }, 2 / 4.0f, true);
                           _tutorialHud.ShowPopup(_menuText.hintSupermove, _messageWait);
                           yield return new WaitForSeconds(_messageWait);
                            break;
                    }
                }

                yield return new WaitForSeconds(4);
            }

            yield return null;
        }
    }
}
