/*
 * Moves one pooled kangaroo along the line the spawner gives it. KangarooMove places it near
 * startPosition and fires the first trigger. The Stateless machine's entry and exit actions start
 * animations, reset the hop counter and hide the renderer, while Update measures progress and
 * fires the next trigger: hop to a target, wait facing the player, punch on contact, or hop out to
 * endPosition. While out of Init, Update stamps the shared spawner info each frame, which keeps
 * the spawner from restarting a kangaroo that is still on stage.
 */
using UnityEngine;
using System.Collections;
using Stateless;

/// <summary>
/// One pooled kangaroo driven by a Stateless machine: Init -&gt; Enter (hop in) -&gt; Wait (face
/// player, maybe punch) -&gt; either ReEnter for another hop, Punch, or Exit back to Init. The
/// spawner restarts it through KangarooMove.
/// </summary>
public class Kangaroo : MonoBehaviour
{
    [SerializeField]
    private float _damage = 1f;
    [SerializeField]
    private float _moveSpeed;
    /// <summary>
    /// Number of extra hops before leaving: Wait compares _currentStopTime against it, so 3 gives
    /// three ReEnter hops after the first Enter and then Exit.
    /// </summary>
    [SerializeField]
    private int _stopTimes = 3;
    /// <summary>
    /// Seconds spent in Wait before hopping again or leaving; each turn toward the player adds one
    /// second.
    /// </summary>
    [SerializeField]
    private float _waitPlayerTime;
    
    [SerializeField]
    private BoxCollider _collider;
    [SerializeField]
    private Transform _handTransform;
    [SerializeField]
    private Transform _footTransform;

    /// <summary>
    /// Created in Start, so KangarooMove must not be called before this object's Start has run.
    /// </summary>
    private StateMachine<State, Trigger> _stateMachine;

    enum State
    {
        Init,
        Enter,
        Wait,
        Punch,
        Exit
    }

    enum Trigger
    {
        GoNext,
        ReEnter,
        Punch,
        Destroy
    }

    /// <summary>
    /// Hops made through ChooseNextRandomPosition since KangarooMove last reset it to zero.
    /// </summary>
    private int _currentStopTime;

    [HideInInspector]
    public Vector3 startPosition = Vector3.zero;
	[HideInInspector]
	public Vector3 endPosition = Vector3.zero;
    private Vector3 _direction = Vector3.zero;
    private Vector3 _targetPosition = Vector3.zero;
    /// <summary>
    /// Set while TurnAround runs and for one second after, so Wait does not start a second turn
    /// meanwhile.
    /// </summary>
    private bool _inTurn = false;
    public KangarooSpawner.KangarooInfo info;
	protected GameManager _gameManager;

    /// <summary>
    /// Distance covered in the current hop, reset on entry to Enter and Exit and compared with
    /// _targetDistance in Update.
    /// </summary>
    private float _moveDistance;
    private float _targetDistance;

    private float _currentWaitTime;

    private const string IDLE = "idle";
    private const string IDLE_STAND = "Stand idle";
    private const string IDLE_TO_PUNCH = "idle to stand to punch";
    private const string PUNCH = "punch";
    private const string PUNCH_TO_IDLE = "stand to punch to idle";
    private const string IDLE_TO_JUMP = "idle to jump";
    private const string JUMP = "Kangaroo jump loop";
    private const string JUMP_TO_IDLE = "jump to idle";
	protected void Start()
    {
        // Hidden until KangarooMove shows it; every path back to Init hides it again.
        GetComponentInChildren<Renderer>().enabled = false;
        ConfigStateMachine();

        _inTurn = false;
	}

	public GameManager gameManager
	{
		set
		{
			_gameManager = value;
		}
	}

    private void ConfigStateMachine()
    {
        _stateMachine = new StateMachine<State, Trigger>(State.Init);

        _stateMachine.Configure(State.Init)
            .Permit(Trigger.GoNext, State.Enter);

        _stateMachine.Configure(State.Enter)
            .OnEntry(() => {
                animation.CrossFade(JUMP, 0.3f);

                // TurnAround flips the kangaroo by a half turn, so it starts only when the stored
                // hop direction differs from the current facing.
                if (_direction != transform.forward)
                    StartCoroutine(TurnAround());
                _moveDistance = 0;
            })
            .Permit(Trigger.GoNext, State.Wait);

        _stateMachine.Configure(State.Wait)
            .OnEntry(() =>
            {
                // turn around
                Vector2 toPlayer = (_gameManager.Player.cachedTransform.position - transform.position).normalized;
                // Only an angle over 90 degrees, with the player behind, starts the half turn.
                if (Vector3.Angle(transform.forward, toPlayer) > 90.0f)
                {
                    StartCoroutine(TurnAround());
                }

				_currentWaitTime = 0.0f;

				animation.CrossFade(IDLE_STAND, 0.5f);
			})
			.Permit(Trigger.ReEnter, State.Enter)
			.Permit(Trigger.Punch, State.Punch)
            .Permit(Trigger.GoNext, State.Exit);

        _stateMachine.Configure(State.Punch)
            .OnEntry(() =>
            {
                _gameManager.ParticleManager.CreateEffect(ParticleManager.ParticleType.KangarooPunch, _handTransform.position, Quaternion.identity);
                _gameManager.Player.Fell(_damage);
				animation.CrossFade(PUNCH, 0.5f);
				animation.CrossFadeQueued(IDLE);
            })
			.OnExit(() =>
			{
				// Punch leaves only to Init, so this hides the kangaroo until the spawner calls
				// KangarooMove again.
				GetComponentInChildren<Renderer>().enabled = false;
			})
			.Permit(Trigger.Destroy, State.Init);

        _stateMachine.Configure(State.Exit)
            .OnEntry(() =>
            {
				if (_direction != transform.forward)
					StartCoroutine(TurnAround());
                animation.CrossFade(JUMP, 0.5f);

                _moveDistance = 0;
            })
            .OnExit(() => {
                // Resets the turn flag for the next run, since a TurnAround may still be holding
                // it.
                _inTurn = false;
                GetComponentInChildren<Renderer>().enabled = false;
            })
            .Permit(Trigger.GoNext, State.Init);
    }

    /// <summary>
    /// Aims past the player along x: if the kangaroo is nearer startPosition than the player is,
    /// the end side is chosen, otherwise the start side, landing 20 to 40 percent of the way from
    /// the player to that point. With start x 0, end x 100, player x 50 and kangaroo x 30, the end
    /// side wins and a factor of 0.3 gives x 65. The target's y and z come from the chosen point.
    /// </summary>
    private void ChooseNextRandomPosition()
    {
        Vector3 myPosition = startPosition;
        if (Mathf.Abs(transform.position.x - startPosition.x) <
            Mathf.Abs(_gameManager.Player.cachedTransform.position.x - startPosition.x))
        {
            myPosition = endPosition;
        }
        _targetPosition = myPosition;
        _targetPosition.x = Mathf.Lerp(_gameManager.Player.cachedTransform.position.x,
            myPosition.x, Random.Range(0.2f, 0.4f));


        _currentStopTime++;

		_direction = (_targetPosition - transform.position).normalized;
        _targetDistance = Vector3.Distance(_targetPosition, transform.position);

        _stateMachine.Fire(Trigger.ReEnter);
    }

    void ExitStage()
    {
        _targetPosition = endPosition;
        _direction = (_targetPosition - transform.position).normalized;
        _targetDistance = Vector3.Distance(_targetPosition, transform.position);

        _stateMachine.Fire(Trigger.GoNext);
    }

    void Update()
    {
        float moveSpeed = 0;
        if (_stateMachine.IsInState(State.Enter))
        {
            // The last step can overshoot the target by up to one frame of movement before GoNext
            // fires.
            if (_moveDistance < _targetDistance)
            {
                float distance = _moveSpeed * Time.deltaTime;
                _moveDistance += distance;
                transform.position += _direction * distance;
            }
            else
            {
                _stateMachine.Fire(Trigger.GoNext);
                return;
            }
        }
        else if (_stateMachine.IsInState(State.Wait))
        {
            _currentWaitTime += Time.deltaTime;
            if (_currentWaitTime > _waitPlayerTime)
            {
                if (_currentStopTime < _stopTimes)
                {
                    ChooseNextRandomPosition();
                }
                else
                {
                    ExitStage();
                }

                return;
            }

            // If in turn, don't check player
            if (!_inTurn)
            {
				Vector2 toPlayer = (_gameManager.Player.cachedTransform.position - transform.position).normalized;
                if (Vector3.Angle(transform.forward, toPlayer) > 90.0f)
                {
                    StartCoroutine(TurnAround());
                    // Pushes back both the wait timeout and the half-second punch threshold by one
                    // second.
                    _currentWaitTime -= 1;
                }
            }
            Bounds playersBounds = _gameManager.Player.collider.bounds;
            // A punch needs overlapping bounds, a player on the ground and not invincible, and at
            // least half a second of waiting.
            if (playersBounds.Intersects(_collider.bounds) && !_gameManager.Player.invincible && _gameManager.Player.IsOnGround && _currentWaitTime > 0.5f)
            {
                _stateMachine.Fire(Trigger.Punch);
                return;
            }
        }
        else if (_stateMachine.IsInState(State.Punch))
        {
            if (!animation.IsPlaying(PUNCH))
            {
                _gameManager.ParticleManager.CreateEffect(ParticleManager.ParticleType.EnemyDeath, transform.position, Quaternion.identity);
                _stateMachine.Fire(Trigger.Destroy);
                return;
            }
        }
		else if (_stateMachine.IsInState(State.Exit))
        {
			if (_moveDistance < _targetDistance)
			{
				float distance = _moveSpeed * Time.deltaTime;
				_moveDistance += distance;
				transform.position += _direction * distance;
			}
			else
			{
				_stateMachine.Fire(Trigger.GoNext);
				return;
			}
		}

        // This stamp keeps the spawner's elapsed time near zero while the kangaroo is on stage.
        // Frames that fire a trigger return early and skip it.
        if (!_stateMachine.IsInState(State.Init))
        {
            info.timeLastActiveTime = Time.time;
            _gameManager.ShadowRenderer.SetPosFloor(transform.position);
        }
    }

    /// <summary>
    /// Shows the kangaroo, faces it from startPosition toward endPosition and sets the first hop to
    /// land 40 to 60 percent along. Only from Init does GoNext start a run; Enter, Wait and Exit
    /// would advance instead, and Punch does not permit it.
    /// </summary>
    public void KangarooMove()
    {
        animation.Play(JUMP);

        GetComponentInChildren<Renderer>().enabled = true;

        _targetPosition = Vector3.Lerp(startPosition, endPosition, Random.Range(0.4f, 0.6f));

        _direction = (endPosition - startPosition).normalized;
        transform.forward = _direction;

        // The integer Random.Range excludes its upper bound, so with start x 0 and end x 100 the
        // spawn x is -10 to 9 while the target x is 40 to 60.
        transform.position = startPosition + _direction * Random.Range(-10, 10);

        _targetDistance = Vector3.Distance(_targetPosition, transform.position);

        _currentStopTime = 0;

		_stateMachine.Fire(Trigger.GoNext);
    }

    /// <summary>
    /// The timer grows by 1.5 per second, so the turn takes about two thirds of a second. It then
    /// snaps to the exact reversed rotation and holds _inTurn for one more second.
    /// </summary>
    IEnumerator TurnAround()
    {
        _inTurn = true;
        float timer = 0;
        Quaternion start = Quaternion.LookRotation(transform.forward);
        Quaternion end = Quaternion.LookRotation(-transform.forward);

        while (timer < 1f)
        {
            transform.rotation = Quaternion.Slerp(start, end, timer);
            timer += Time.deltaTime * 1.5f;
            yield return null;
        }

        transform.rotation = end;

        yield return new WaitForSeconds(1f);
        _inTurn = false;
    }

    void TrigDust()
    {
        _gameManager.ParticleManager.CreateEffect(ParticleManager.ParticleType.KangarooDust, _footTransform.position, Quaternion.identity);
    }
}
