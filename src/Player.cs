/*
 * Drives the player character: touch taps and swipes, live or queued, become triggers on a
 * Stateless state machine whose entry actions start coroutines for jumping, strafing, dodging,
 * throwing shurikens, the special move and taking hits. Init creates the input manager and calls
 * SetupSystem, which spawns the selected model, builds the machine and fires Intro; the Intro
 * coroutine moves it on through Enabled into Idle, where each Update polls input. Most action
 * coroutines fire Idle when they end, which returns control to the Idle state that permits the
 * next action. LateUpdate keeps the player inside the stage bounds, fills the super-move gauge and
 * ends attack cooldowns, while trigger collisions heal or damage. Death disables the machine and
 * offers a second life, and SecondChance rebuilds the model and replays the intro.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Stateless;

public class Player : MonoBehaviour {
    /// <summary>
    /// Payload of the Hit trigger; ownerIndex picks the attacker from
    /// GameManager.GeneratedEnemyTypes when a hit is fatal, and stays 0 when Damage builds the
    /// struct.
    /// </summary>
    public struct WeaponInfo {
        public WeaponType weaponType;
        public float damage;
        public int ownerIndex;
    }

    public enum WeaponType {
        Bomb,
        Shruiken,
        Spike,
        FallingRoof,
        SnowBall,
        Snake,
        Kangaroo
    }

    /// <summary>
    /// Jumping through Hit are configured as substates of Enabled, so Enabled's Disable and Intro
    /// permits and its exit action, which stops input polling, apply to all of them; DodgingAttack
    /// and StrafeAttack nest one level deeper under Dodging and Strafe.
    /// </summary>
    public enum State {
        Intro,
        Enabled,
        Disabled,
        Paused,

        Jumping,
        Strafe,
        Dodging,
        Special,
        Idle,
        Attacking,
        Fell,
        DodgingAttack,
        StrafeAttack,
        Hit
    }

    /// <summary>
    /// Jump, Dodge, Strafe, Attack, Hit and Fell are fired with typed arguments through the
    /// parameterised trigger fields built in SetupStateMachine; the others are fired bare.
    /// </summary>
    public enum Trigger {
        Disable,

        Intro,
        Ready,
        Dodge,
        Jump,
        Strafe,
        Special,
        Pause,
        Fell,
        Attack,
        Idle,
        Hit
    }

    public enum AttackType {
        NormalAttack,
        AccuracyBased
    }

    /// <summary>
    /// While positive, each jump apex schedules a re-fire of the same jump 0.1 s later and takes
    /// one off the count; see Jump.
    /// </summary>
    public int autoDoubleJumpCount = 0;

    public struct JumpInfo {
        public int direction;
        public int jumpLevel;
    }

    public struct DeathInfo {
        public Enemy.EnemyInfo enemy;
        public Vector3 position;
    }

    public struct CandidateTarget {
        public Transform target;
        public int priority;

        public CandidateTarget(Transform target, int priority) {
            this.target = target;
            this.priority = priority;
        }
    }

    /// <summary>
    /// In AccuracyBased mode, zeroes the vertical miss offset applied to locked-on throws.
    /// </summary>
    [SerializeField]
    private bool alwaysHit = false;

    public float animSpeedDodge = 1f;
    public float speedDodge = 10f;
    public float animSpeedStrafe = 2f;
    public float speedStrafe = 10f;
    public float animSpeedJump = 1f;

    /// <summary>
    /// x is the sideways speed of a side jump, its sign chosen by which side of the screen was
    /// tapped, and y is the starting upward speed of every jump.
    /// </summary>
    public Vector2 speedJump = new Vector2(10f, 10f);

    /// <summary>
    /// Seconds of attack cooldown after each throw; ShootShuriken copies it into
    /// _attackCoolDownTime.
    /// </summary>
    public float fireRate = .1f;
    /// <summary>
    /// Gauge units added per second in LateUpdate, overwritten from SuperMoveParameters by the fill
    /// level; a rate of 0.1 fills the gauge from 0 to 1 in ten seconds. Destroy sets it to 0 so the
    /// gauge stops during death.
    /// </summary>
    public float superMoveFillRate;
    /// <summary>
    /// Distance below the top of the stage bounds at which Jump caps the player's height.
    /// </summary>
    public float boundaryHeightAdjust;


    /// <summary>
    /// Multiplies every cross-fade duration, so a value of 2 doubles each blend time.
    /// </summary>
    [HideInInspector]
    public float animSpeedScale = 1f;

    /// <summary>
    /// These enable flags gate live input only; taps and swipes queued through QueueTap and
    /// QueueSwipe are processed with force set and bypass them.
    /// </summary>
    [HideInInspector]
    public bool jumpEnabled = true;

    [HideInInspector]
    public bool dodgeEnabled = true;

    [HideInInspector]
    public bool strafeEnabled = true;

    [HideInInspector]
    public bool superMoveEnabled = true;

    [HideInInspector]
    public bool attackEnabled = true;

    [HideInInspector]
    public bool doubleJumpEnabled = true;

    /// <summary>
    /// Both flags keep hits in OnEntryHit from lowering life; invincible also makes OnTriggerEnter
    /// ignore hazards entirely and keeps falls from costing life, which unlimitedLife does not.
    /// </summary>
    public bool invincible = false;
    public bool unlimitedLife = false;

    /// <summary>
    /// Half-width, as a fraction of screen width, of the central band in which a jump tap goes
    /// straight up.
    /// </summary>
    [SerializeField]
    private float deadZonePercentage = .133333f;
    /// <summary>
    /// Fractions of width (x) and height (y) that bound the corner area in which ProcessTap drops
    /// taps.
    /// </summary>
    [SerializeField]
    private Vector2 safeBoundPercentage = new Vector2(.066f, .1f);

    /// <summary>
    /// Highest jump level a chain can reach; 2 allows one mid-air re-jump, and SetupSystem adds
    /// extraJump to it once.
    /// </summary>
    [SerializeField]
    private int maxJumpTime = 2;
    /// <summary>
    /// Rate at which the downward pull grows during Jump; when the jump turns to falling,
    /// floatFactor scales both this rate and the current pull, so 0.5 halves them for a slower
    /// descent.
    /// </summary>
    [SerializeField]
    private float gravity = 2.5f;
    [SerializeField]
    private float floatFactor = 0.5f;

    public DangerZone dangerZone;
    public float currentLife;
    public float maxLife;

    public bool robot = false;
    public float accuracy;

    /// <summary>
    /// Reset to 0 by every hit and every fall.
    /// </summary>
    [HideInInspector]
    public int hitCombo;

    public System.Action<bool> onJump;
    public System.Action onDodge;
    public System.Action onStrafe;
    public System.Action onSuperMove;
    public System.Action onAttack;
    public System.Action onHit;

    /// <summary>
    /// Synthetic inputs wait here until the Enabled update loop takes at most one tap and one swipe
    /// per frame, and only while the game is not paused.
    /// </summary>
    private Queue<InputManager.SwipeInfo> queuedSwipe = new Queue<InputManager.SwipeInfo>();
    private Queue<InputManager.TapInfo> queuedTap = new Queue<InputManager.TapInfo>();

    public Transform cachedTransform;

    public void QueueTap(Vector2 pos, bool isDouble = false) {
        queuedTap.Enqueue(new InputManager.TapInfo() { pos = pos, isDoubleTap = isDouble });
    }

    /// <summary>
    /// With the default baseShurikenSpeed of 500, the fixed 0.2 gives a speed term of 500 / 0.2 =
    /// 2500 in ShootShuriken, which AccuracyBased mode then caps at shurikenMaxSpeed.
    /// </summary>
    public void QueueSwipe(Vector2 start, Vector2 end) {
        Vector2 delta = end - start;
        // startTime carries the swipe's duration, as InputManager fills it; a queued swipe counts as a quick one.
        queuedSwipe.Enqueue(new InputManager.SwipeInfo() { delta = delta, start = start, end = end, startTime = 0.2f });
    }

    public float SuperMoveGauge {
        get {
            return _superMoveGauge;
        }
        set {
            _superMoveGauge = value;
        }
    }

    public PlayerParameterPreset[] ParameterPresets {
        get {
            return parameterPresets;
        }
    }

    public AttackType AttackMode {
        get {
            return attackType;
        }
        set {
            attackType = value;
        }
    }
    public StateMachine<State, Trigger> StateMachine {
        get {
            return _stateMachine;
        }
    }

    private Material[] _cachedMaterials;
    /// <summary>
    /// Built once on first access from _renderers, so GetAllChildMeshRender must run first; reading
    /// Renderer.material gives each renderer its own material instance, so shader and float changes
    /// affect this player only. Destroy frees these instances and nulls the cache so it is rebuilt
    /// for the next model.
    /// </summary>
    protected Material[] CachedMaterials
    {
        get
        {
            if (_cachedMaterials == null)
            {
                _cachedMaterials = new Material[_renderers.Length];
                for (int i = 0; i < _renderers.Length; i++) {
                    _cachedMaterials[i] = _renderers[i].material;
                }
            }

            return _cachedMaterials;
        }
    }

    public void SetShader(Shader shader)
    {
        foreach (var mtl in CachedMaterials) {
            mtl.shader = shader;
        }
    }

    /// <summary>
    /// Reports only the first material's shader, which matches all the others after SetShader.
    /// </summary>
    public Shader GetShader()
    {
        if (CachedMaterials == null)
            return null;

        return CachedMaterials[0].shader;
    }

    public void SetMaterialFloat(string name, float value)
    {
        foreach (var mtl in CachedMaterials) {
            mtl.SetFloat(name, value);
        }
    }

    /// <summary>
    /// Unlike trigger hits, checks the temporary invincibility component rather than the invincible
    /// flag. The hit lands only if the current state permits Hit (Idle, Jumping, Strafe, Dodging,
    /// Attacking or their substates); otherwise the unhandled trigger is ignored.
    /// </summary>
    public void Damage(Vector3 pos, float radius, WeaponType type, float damage) {
        if (_invincible.isInvincible)
            return;

        var weaponInfo = new WeaponInfo() {
            damage = damage,
            weaponType = type
        };

        _stateMachine.Fire(_hitTrigger, weaponInfo);
    }

    /// <summary>
    /// Fell is permitted from Idle, Jumping, Strafe, Dodging, Attacking and their substates; in any
    /// other state this call does nothing.
    /// </summary>
    public void Fell(float damage) {
        _stateMachine.Fire(_fallTrigger, damage);
    }

    public virtual void Init(GameManager gameManager, bool proxy = false)
    {
        _inputManager = new InputManager();

        SetupSystem(gameManager);
    }

    /// <summary>
    /// Rebuilds the player after Destroy removed the model: the new model's renderers and Animation
    /// replace the old ones, and because Destroy nulled the material cache, CachedMaterials
    /// rebuilds from the new renderers. Firing Intro moves the machine from Disabled through Intro
    /// to Enabled and Idle. Unlike SetupSystem, the preset is not reapplied and extraJump is not
    /// added again, so maxJumpTime keeps its value; life is reset by SetStartLife and then raised
    /// by extraLife.
    /// </summary>
    public virtual void SecondChance() {
        var playerParam = parameterPresets[GameParameters.Instance.inParameters.selectedPlayer];

        // A null preset entry for the selected player falls back to the first preset.
        if (playerParam == null) {
            playerParam = parameterPresets[0];
        }

        var modelGO = Instantiate(playerParam.model) as GameObject;
        GameUtil.Attach(pivot, modelGO.transform);

        cachedTransform.position = new Vector3(cachedTransform.position.x,
                                                   _gameManager.floorPos,
                                                   cachedTransform.position.z);

        superMoveFillRate = superMoveParameters.superMoveFillRate[GameParameters.Instance.inParameters.superMoveFillLevel];

        GetAllChildMeshRender();

        _playerAnim = modelGO.GetComponentInChildren<Animation>();

        _attackHand = GameUtil.GetFirstChild(cachedTransform, "ShurikenSpawnDummy");

        _stateMachine.Fire(Trigger.Intro);
        collider.enabled = true;
        playerParam.SetStartLife(this);
        if (robot) {
            robotParticle.Init();
        }

        currentLife += GameParameters.Instance.inParameters.extraLife;
        maxLife += GameParameters.Instance.inParameters.extraLife;

        _gameManager.InGameHUD.uiLifeBlock.SetLife(Mathf.FloorToInt(currentLife));

        GameParameters.Instance.inParameters.numOfRestart--;
        accuracy = Mathf.Clamp01(accuracy);
        _canAttack = true;

        // Invincibility runs as a coroutine on the separate Invincible component, so it keeps
        // running when Player stops its own coroutines.
        _invincible.ResetState();
        _invincible.StartCoroutine(_invincible.GoInvincible());
        dangerZone.Reset();

        _inputManager.Reset();
    }

    /// <summary>
    /// Order matters here: _gameManager is set before Fire(Intro) because the Intro coroutine runs
    /// at once up to its first yield and PostIntro reads it, and the state machine has to exist
    /// before that Fire. The collider's original size and centre are captured here; every shrink in
    /// Dodge, Strafe and OnFell is undone from them by ResetCollider.
    /// </summary>
    protected virtual void SetupSystem(GameManager gameManager) {
        var playerParam = parameterPresets[GameParameters.Instance.inParameters.selectedPlayer];
        if (playerParam == null) {
            playerParam = parameterPresets[0];
        }

        _gameManager = gameManager;
        var modelGO = Instantiate(playerParam.model) as GameObject;
        GameUtil.Attach(pivot, modelGO.transform);

        GetAllChildMeshRender();

        _playerAnim = modelGO.GetComponentInChildren<Animation>();

        _attackHand = GameUtil.GetFirstChild(cachedTransform, "ShurikenSpawnDummy");

        SetupStateMachine();
        _stateMachine.Fire(Trigger.Intro);
        playerParam.ApplyPreset(this);
        playerParam.SetStartLife(this);

        BoxCollider boxCollider = (collider as BoxCollider);
        _origSize = boxCollider.size;
        _origCentre = boxCollider.center;
        ResetCollider();

        superMoveFillRate = superMoveParameters.superMoveFillRate[GameParameters.Instance.inParameters.superMoveFillLevel];

        if (robot) {
            robotParticle.Init();
        }

        currentLife += GameParameters.Instance.inParameters.extraLife;
        maxLife += GameParameters.Instance.inParameters.extraLife;
        // Only here is extraJump added, so it is applied once per Player.
        maxJumpTime += GameParameters.Instance.inParameters.extraJump;

        _gameManager.InGameHUD.uiLifeBlock.SetLife(Mathf.FloorToInt(currentLife));

        shurikenType = GameParameters.Instance.inParameters.shurikenType;

        accuracy = Mathf.Clamp01(accuracy);

        _canAttack = true;
        // Clears input state whenever the pause state changes, in either direction.
        _gameManager.GameFlow.OnPause += paused => {
            _inputManager.Reset();
        };
    }

    /// <summary>
    /// Installs the per-frame input loop that Update runs; Enabled's exit action clears it, so
    /// input stops whenever the machine leaves Enabled and its substates, as on Disable at death.
    /// Live swipes and taps are handled first, then at most one queued tap and one queued swipe,
    /// all skipped while GameFlow is in Pause.
    /// </summary>
    protected virtual void OnEntryEnabled() {
        _inputManager.Reset();

        _onUpdate = () => {
            if (!_gameManager.GameFlow.StateMachine.IsInState(GameFlow.States.Pause)) {
                _inputManager.UpdateTouchControls(
                    (swipe) => {
                        ProcessSwipe(swipe);
                    },
                    (tap) =>
                    {
                        ProcessTap(tap.pos, tap.isDoubleTap);
                    },
                    (tap) =>
                    {
                    },
                    (tap) =>
                    {

                    },
                    (tap) =>
                    {

                    });

                if (queuedTap.Count > 0) {
                    var tap = queuedTap.Dequeue();
                    ProcessTap(tap.pos, tap.isDoubleTap, true);
                }

                if (queuedSwipe.Count > 0) {
                    ProcessSwipe(queuedSwipe.Dequeue(), true);
                }
            }
        };
    }

    /// <summary>
    /// Runs once on entering Hit. Hit permits only Idle, so further hits while in it are unhandled
    /// and ignored until OnHit fires Idle after the hit animation. Life is floored for the HUD, so
    /// 2.5 shows as 2. Any hit clears the combo. Above zero life the hit animation plays, the fell
    /// one for a snowball; at zero or below every Player coroutine is stopped and Destroy starts.
    /// </summary>
    protected virtual void OnEntryHit(WeaponInfo weaponInfo) {
        var hud = _gameManager.InGameHUD;

        if (onHit != null) {
            onHit();
        }

        if (!invincible && !unlimitedLife)
            currentLife -= weaponInfo.damage;

        hud.uiLifeBlock.SetLife(Mathf.FloorToInt(currentLife));

        if (weaponInfo.weaponType == WeaponType.Shruiken)
            GameplayEventRecorder.Instance.AddEvent(GameplayEventRecorder.EventType.HitByShuriken);
        else
            GameplayEventRecorder.Instance.AddEvent(GameplayEventRecorder.EventType.HitByEnviromentTrap);

        hud.uiComboScore.ResetScore();
        _gameManager.ScoreCombo.ResetCombo();
        hitCombo = 0;

        if (currentLife > 0f) {
            hud.DamageShake();
            StartCoroutine(OnHit(weaponInfo.weaponType == WeaponType.SnowBall ? true : false));
        } else {
            var deathInfo = new DeathInfo() {
                position = cachedTransform.position,
                enemy = {
                    type = _gameManager.GeneratedEnemyTypes[weaponInfo.ownerIndex],
                    index = weaponInfo.ownerIndex
                }
            };

            dangerZone.Reset();

            if (weaponInfo.weaponType == WeaponType.Shruiken)
                GameplayEventRecorder.Instance.AddEvent(GameplayEventRecorder.EventType.Killed); //mark that this is killed by a shuriken

            // Ends any running Jump, Strafe or Dodge movement before the death sequence;
            // coroutines on the Invincible component are not affected.
            StopAllCoroutines();
            StartCoroutine(Destroy());
        }
    }

    /// <summary>
    /// Starts in Disabled. Substates inherit their superstate's permits, so every action state can
    /// receive Disable and Intro through Enabled. Moving into a substate keeps the superstate
    /// active: Dodging to DodgingAttack or Strafe to StrafeAttack does not run Dodging's or
    /// Strafe's exit, so the movement coroutine goes on while the throw happens.
    /// </summary>
    void SetupStateMachine() {
        _stateMachine = new StateMachine<State, Trigger>(State.Disabled);

        _stateMachine.OnUnhandledTrigger((state, trigger) => {
            // do nothing, its ok sometime, because some action only available in some state
        });

        // Parameterised triggers must be fired through these handles so that the OnEntryFrom
        // actions receive their argument.
        _jumpTrigger = _stateMachine.SetTriggerParameters<Vector2>(Trigger.Jump);
        _dodgeTrigger = _stateMachine.SetTriggerParameters<float>(Trigger.Dodge);
        _shootTrigger = _stateMachine.SetTriggerParameters<InputManager.SwipeInfo>(Trigger.Attack);
        _strafeTrigger = _stateMachine.SetTriggerParameters<float>(Trigger.Strafe);
        _hitTrigger = _stateMachine.SetTriggerParameters<WeaponInfo>(Trigger.Hit);
        _fallTrigger = _stateMachine.SetTriggerParameters<float>(Trigger.Fell);

        _stateMachine.Configure(State.Intro)
            .Permit(Trigger.Ready, State.Enabled)
            .Permit(Trigger.Disable, State.Disabled)
            .OnEntry(() => {
                StartCoroutine(Intro());
            });

        _stateMachine.Configure(State.Disabled)
            .Permit(Trigger.Ready, State.Enabled)
            .Permit(Trigger.Intro, State.Intro)
            .OnEntry(() => {
                dangerZone.Reset();
            });

        _stateMachine.Configure(State.Enabled)
            .Permit(Trigger.Disable, State.Disabled)
            .Permit(Trigger.Intro, State.Intro)
            .Permit(Trigger.Idle, State.Idle)
            .OnEntry(OnEntryEnabled)
            .OnExit(() => _onUpdate = null);

        // Idle is the hub: it is the only state that accepts Special, and it has no Dodge permit,
        // so a dodge can only start from Strafe.
        _stateMachine.Configure(State.Idle)
            .SubstateOf(State.Enabled)
            .Permit(Trigger.Special, State.Special)
            .Permit(Trigger.Jump, State.Jumping)
            .Permit(Trigger.Attack, State.Attacking)
            .Permit(Trigger.Strafe, State.Strafe)
            .Permit(Trigger.Hit, State.Hit)
            .Permit(Trigger.Fell, State.Fell);

        // Exit restores the collider and stops the Dodge coroutine by name, which is why it is
        // started by name; Unity's StopCoroutine with a string only stops coroutines started with
        // that string.
        _stateMachine.Configure(State.Dodging)
            .SubstateOf(State.Enabled)
            .Permit(Trigger.Idle, State.Idle)
            .Permit(Trigger.Jump, State.Jumping)
            .Permit(Trigger.Attack, State.DodgingAttack)
            .Permit(Trigger.Hit, State.Hit)
            .Permit(Trigger.Fell, State.Fell)
            .OnEntryFrom(_dodgeTrigger, (direction) => {
                StartCoroutine("Dodge", direction);
            })
            .OnExit(() => {
                ResetCollider();
                StopCoroutine("Dodge");
            });

        // Exit restores the collider that OnFell halves; the only own permit is Idle, which OnFell
        // fires once the fall animation ends.
        _stateMachine.Configure(State.Fell)
            .SubstateOf(State.Enabled)
            .Permit(Trigger.Idle, State.Idle)
            .OnEntryFrom(_fallTrigger, (damage) => {
                StartCoroutine(OnFell(damage));
            })
            .OnExit(() => {
              ResetCollider();
            });

        _stateMachine.Configure(State.Strafe)
            .SubstateOf(State.Enabled)
            .Permit(Trigger.Idle, State.Idle)
            .Permit(Trigger.Jump, State.Jumping)
            .Permit(Trigger.Attack, State.StrafeAttack)
            .Permit(Trigger.Hit, State.Hit)
            .Permit(Trigger.Dodge, State.Dodging)
            .Permit(Trigger.Fell, State.Fell)
            .OnEntryFrom(_strafeTrigger, (direction) => {
                StartCoroutine("Strafe", direction);
            })
            .OnExit(() => {
                ResetCollider();
                StopCoroutine("Strafe");
            });

        // PermitReentryIf runs exit and entry again, so a mid-air jump stops the old Jump
        // coroutine and starts a new one from the current height with fresh velocity. Trace with
        // maxJumpTime 2: a jump from Idle sets level 1; after the apex sets _canContinueJump, a
        // tap passes 1 < 2 and sets level 2; after the next apex 2 < 2 fails and the tap is
        // ignored. Leaving Jumping for Attacking does not stop the Jump coroutine, which keeps
        // moving the player until it lands.
        _stateMachine.Configure(State.Jumping)
            .SubstateOf(State.Enabled)
            .Permit(Trigger.Idle, State.Idle)
            .Permit(Trigger.Attack, State.Attacking)
            .Permit(Trigger.Hit, State.Hit)
            .Permit(Trigger.Fell, State.Fell)
            .PermitReentryIf(Trigger.Jump, () => {
                return _currentJumpLevel < maxJumpTime && _canContinueJump && doubleJumpEnabled;
            })
            .OnEntryFrom(_jumpTrigger, (direction) => {
                _currentJumpLevel++;
                _canContinueJump = false;
                StopCoroutine("Jump");
                StartCoroutine("Jump", direction);
            })
            .OnExit(() => {
                if (robot) {
                    robotParticle.ActiveEffect(false);
                }
            });



        // Exit repeats the coroutine's cleanup of cameras, colliders and the effect instance, so
        // leaving early through Disable still restores them.
        _stateMachine.Configure(State.Special)
            .SubstateOf(State.Enabled)
            .Permit(Trigger.Disable, State.Disabled)
            .Permit(Trigger.Idle, State.Idle)
            .OnEntry(() => {
                StartCoroutine("Special");
            })
            .OnExit(() => {
                StopCoroutine("Special");
                dangerZone.collider.enabled = true;
                SwitchBackNormalCamera();
                collider.enabled = true;
                if (_specialMoveInstance != null) {
                    Destroy(_specialMoveInstance);
                }
            });

        // Attacking has no Idle permit of its own; when ShootShuriken fires Idle, Enabled's permit
        // carries the machine there.
        _stateMachine.Configure(State.Attacking)
            .SubstateOf(State.Enabled)
            .Permit(Trigger.Hit, State.Hit)
            .Permit(Trigger.Fell, State.Fell)
            .OnEntryFrom(_shootTrigger, (swipe) => {
                StartCoroutine(ShootShuriken(swipe));
            });

        // PermitReentry lets repeated swipes throw again while dodging; each entry starts another
        // ShootShuriken with inAnim true, so the throw does not fire Idle and the Dodge coroutine
        // ends the state instead.
        _stateMachine.Configure(State.DodgingAttack)
            .SubstateOf(State.Dodging)
            .PermitReentry(Trigger.Attack)
            .OnEntryFrom(_shootTrigger, (swipe) => {
                StartCoroutine(ShootShuriken(swipe, true));
            });

        _stateMachine.Configure(State.StrafeAttack)
            .SubstateOf(State.Strafe)
            .PermitReentry(Trigger.Attack)
            .OnEntryFrom(_shootTrigger, (swipe) => {
                StartCoroutine(ShootShuriken(swipe, true));
            });

        _stateMachine.Configure(State.Hit)
            .SubstateOf(State.Enabled)
            .Permit(Trigger.Idle, State.Idle)
            .OnEntryFrom(_hitTrigger, (weapon) => {
                OnEntryHit(weapon);
            });
    }

    // when destroyed
    protected virtual IEnumerator Destroy() {
        // Disable is inherited from Enabled by every action state, so firing it leaves them and
        // clears the input loop, and Disabled's entry resets the danger zone. The material
        // instances are destroyed and the cache nulled before the model goes, so SecondChance
        // rebuilds both. After one second the second-life offer is shown; Disabled accepts the
        // Intro trigger that SecondChance fires.
        collider.enabled = false;
        _stateMachine.Fire(Trigger.Disable);
        _gameManager.Hint.Active = false;

        _gameManager.ParticleManager.CreateEffect(ParticleManager.ParticleType.PlayerDeath, cachedTransform.position, Quaternion.identity);
        _playerAnim.gameObject.SetActive(false);
        superMoveFillRate = 0;
        _gameManager.InGameHUD.buttonPause.gameObject.SetActive(false);
        _gameManager.RemoveAllBonus();
        _gameManager.Hint.StopIndicator();

        if (_cachedMaterials != null) {
            foreach (var mat in _cachedMaterials) {
                Destroy(mat);
            }

            _cachedMaterials = null;
        }

        Destroy(_playerAnim.gameObject);
        yield return new WaitForSeconds(1f);

        DeathSecondLifePurchase.DeathSecondLifeOffer(_gameManager);
        yield return null;
    }

    // appear animation
    protected virtual IEnumerator Intro() {
        // StartCoroutine runs this body immediately up to the yield, so Ready and Idle are fired
        // during Intro's own entry action and the machine passes through Enabled into Idle at
        // once.
        _gameManager.ParticleManager.CreateEffect(ParticleManager.ParticleType.PlayerSpawn, cachedTransform.position, Quaternion.AngleAxis(90f, Vector3.right));
        _stateMachine.Fire(Trigger.Ready);
        _stateMachine.Fire(Trigger.Idle);

        PostIntro();
        yield return null;
    }

    protected virtual void PostIntro() {
        _gameManager.camera.GetComponent<SmoothCamera>().Set(_gameManager);
        dangerZone.Init(_gameManager);
    }

    // action when hit
    protected virtual IEnumerator OnHit(bool fellAnim) {
        // The machine stays in Hit, ignoring further hits and actions, until the hit animation
        // stops playing; idle is queued to play after it.
        DamageEffect();
        string hitAnimation = null;
        if (fellAnim) {
            hitAnimation = "fell";
        } else {
            hitAnimation = "hit";
        }

        if (UserSession.Instance.GameState.vibrateOn)
          Handheld.Vibrate();

        _playerAnim.CrossFade(hitAnimation, .15f * animSpeedScale);
        _playerAnim.CrossFadeQueued("idle", .15f * animSpeedScale, QueueMode.CompleteOthers);
        _invincible.StartCoroutine(_invincible.GoInvincible());

        while (_playerAnim.IsPlaying(hitAnimation)) {
            yield return null;
        }

        _stateMachine.Fire(Trigger.Idle);
    }

    /// <summary>
    /// Unlike hits, only the invincible flag spares life here. On survival the collider is halved
    /// in height with its centre lowered by a quarter of the original height, so the bottom stays
    /// put: size y 2 and centre y 1 become 1 and 0.5, spanning 0 to 1 instead of 0 to 2. Fell's
    /// exit restores it.
    /// </summary>
    protected virtual IEnumerator OnFell(float damage) {
        if (!invincible) {
            currentLife -= damage;
        }

        // Stops a jump in progress so it can neither keep moving the player nor fire Idle on
        // landing.
        StopCoroutine("Jump");

        _gameManager.InGameHUD.uiComboScore.ResetScore();
        _gameManager.ScoreCombo.ResetCombo();
        hitCombo = 0;
        GameplayEventRecorder.Instance.AddEvent(GameplayEventRecorder.EventType.HitByEnviromentTrap);
        _gameManager.InGameHUD.uiLifeBlock.SetLife(Mathf.FloorToInt(currentLife));

        if (currentLife <= 0f) {
            var deathInfo = new DeathInfo() {
                position = cachedTransform.position
            };

            StopAllCoroutines();
            StartCoroutine(Destroy());
        } else {
            var newSize = _origSize;
            newSize.y *= .5f;

            var newCentre = _origCentre;
            newCentre.y -= _origSize.y * .25f;

            var boxCollider = (collider as BoxCollider);
            boxCollider.size = newSize;
            boxCollider.center = newCentre;

            _playerAnim.CrossFade("fell", .15f * animSpeedScale);
            _playerAnim.CrossFadeQueued("idle", .15f * animSpeedScale, QueueMode.CompleteOthers);

            float startFellTime = Time.time;

            while (_playerAnim.IsPlaying("fell")) {
                // The effect spawns once, fellHitGroundDelay seconds in; setting startFellTime to
                // float.MaxValue makes the difference hugely negative so it never fires again.
                if (Time.time - startFellTime > fellHitGroundDelay) {
                    _gameManager.ParticleManager.CreateEffect(ParticleManager.ParticleType.PlayerFell, cachedTransform.position, Quaternion.identity);

                    startFellTime = float.MaxValue;
                }
                    
                yield return null;
            }

            _stateMachine.Fire(Trigger.Idle);
        }
    }

    /// <summary>
    /// The timer starts at 1 and drops by 4 per second, so the damage overlay's alpha fades from 1
    /// to 0 over about 0.25 s; the last callback returns true once the timer falls below 0. The
    /// lambdas capture their own timer, so each call has its own countdown.
    /// </summary>
    protected virtual void DamageEffect() {
        float timer = 1f;
        
        var damageTexture = _gameManager.InGameHUD.damageTexture;
        
        _gameManager.InGameHUD.AddHudAction(() => {
            damageTexture.gameObject.SetActive(true);
        }, () => {
            damageTexture.gameObject.SetActive(false);
        }, () => {
            damageTexture.alpha = timer;
            timer -= Time.deltaTime * 4f;
        }, () => {
            return timer < 0f;
        });
    }

    /// <summary>
    /// Deletes any Animation objects already under the player so that later
    /// GetComponentInChildren&lt;Animation&gt; calls find the instantiated model's. The Invincible
    /// component lives on its own GameObject, so Player's StopAllCoroutines and StopCoroutine calls
    /// do not end invincibility.
    /// </summary>
    private void Awake() {
        var anims = GetComponentsInChildren<Animation>();    // all animation in child that might be included must be deleted

        foreach (var anim in anims)
            Destroy(anim.gameObject);

        var invincibleGO = new GameObject("InvincibleGO");
        _invincible = invincibleGO.AddComponent<Invincible>();
        _invincible.playerGO = gameObject;

        cachedTransform = transform;
    }

    /// <summary>
    /// Collects every skinned and plain mesh renderer under the player, so it must run after the
    /// model is attached; CachedMaterials reads the resulting array.
    /// </summary>
    private void GetAllChildMeshRender()
    {
        var skinnedRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
        var renderers        = GetComponentsInChildren<MeshRenderer>();

        var childs = new List<Renderer>();
        childs.AddRange(skinnedRenderers);
        childs.AddRange(renderers);

        _renderers = childs.ToArray();
    }

    /// <summary>
    /// Fraction of the cooldown elapsed, or 1 when an attack is allowed: with fireRate 0.1, 0.05 s
    /// after a throw it reads 0.5. LateUpdate pushes it to the HUD and restores _canAttack once the
    /// cooldown has passed.
    /// </summary>
    public float AttackReady {
        get {
            if (_canAttack)
            return 1f;
            return Mathf.Clamp01((Time.time - _lastAttackTime) / _attackCoolDownTime);
        }
    }

    /// <summary>
    /// Input is only polled while _onUpdate is set, that is, while the machine is in Enabled or one
    /// of its substates.
    /// </summary>
    private void Update() {
        if (_onUpdate != null) {
            _onUpdate();
        }
    }

    /// <summary>
    /// Does nothing until SetupSystem has set _gameManager.
    /// </summary>
    private void LateUpdate() {
        if (_gameManager == null) {
            return;
        }

        var pos = cachedTransform.position;
        // Outside the stage bounds, x and z snap back to the last in-bounds values; y is left
        // untouched here, and Jump clamps height on its own.
        if (!_gameManager.LevelSettings.stageBounds.Contains(pos)) {
            pos.x = _lastPos.x;
            pos.z = _lastPos.z;

            cachedTransform.position = pos;
        } else {
            _lastPos.x = pos.x;
            _lastPos.z = pos.z;
        }

        // if not disabled it will lift up the shadow onto player
        if (!_stateMachine.IsInState(State.Disabled))
            _gameManager.ShadowRenderer.SetPosFloor(pos);

        // The gauge can pass 1 by one frame's increment before the next frame sets it to exactly
        // 1; ProcessSwipe tests >= 1, so either value counts as full.
        if (_superMoveGauge < 1f) {
            _superMoveGauge += Time.deltaTime * superMoveFillRate;
        } else {
            _superMoveGauge = 1f;
        }
        _gameManager.InGameHUD.SetSuperMoveGaugeValue(_superMoveGauge);

        _gameManager.InGameHUD.AttackReady.Value = this.AttackReady;

        if (!_canAttack && Time.time - _lastAttackTime > _attackCoolDownTime) {
            _canAttack = true;
        }
    }

    [SerializeField]
    private UnityEngine.LayerMask healthFilter;

    [SerializeField]
    private UnityEngine.LayerMask filter;

    [SerializeField]
    private UnityEngine.Texture2D hitAreaTexture;

    /// <summary>
    /// A layer is tested by shifting 1 by its index and masking: layer 8 gives 256, which matches a
    /// mask containing layer 8. Layers in filter are ignored, layers in healthFilter heal through a
    /// Ramen, and anything else counts as a shuriken hit.
    /// </summary>
    protected void OnTriggerEnter(Collider col) {
        if (((1 << col.gameObject.layer) & filter) != 0) {
            return;
        }

        if (((1 << col.gameObject.layer) & healthFilter) != 0)
        {
            var ramen = col.gameObject.GetComponent<Ramen>();
            if (ramen != null) {
                // Healing is capped at maxLife: life 4 of 5 with a 2-point ramen becomes 6, then
                // 5. The gain event still records the full healthPoint, even at full life.
                if (currentLife < maxLife) {
                    currentLife += ramen.healthPoint;
                    currentLife = Mathf.Min(currentLife, maxLife);
                }

                GameplayEventRecorder.Instance.AddEvent(GameplayEventRecorder.EventType.GainHealth, ramen.healthPoint);
                _gameManager.InGameHUD.uiLifeBlock.SetLife(Mathf.FloorToInt(currentLife));
                _gameManager.ParticleManager.CreateEffect(ParticleManager.ParticleType.PlayerIncreaseHealth, cachedTransform.position + new Vector3(0, collider.bounds.size.y * .5f, 0) - cachedTransform.forward * collider.bounds.size.z * .5f, Quaternion.identity);
            }
        } else {
            if (invincible) {
                return;
            }

            var weaponInfo = new WeaponInfo();
            weaponInfo.weaponType = WeaponType.Shruiken;
            // A collider without a Shuriken component still fires a hit with damage 0 and owner
            // index 0, so it resets the combo and plays the hit animation without costing life.
            var shuriken = col.gameObject.GetComponent<Shuriken>();
            if (shuriken != null) {
                weaponInfo.ownerIndex = shuriken.OwnerIndex;
                weaponInfo.damage = shuriken.hitPoint;
            }

            if (robot) {
                _gameManager.ParticleManager.CreateEffect(ParticleManager.ParticleType.PlayerGetHitRobot, col.transform.position, Quaternion.identity);
            } else {
                _gameManager.ParticleManager.CreateEffect(ParticleManager.ParticleType.PlayerGetHit, col.transform.position, Quaternion.identity);
            }

            _stateMachine.Fire(_hitTrigger, weaponInfo);
        }
    }

    // actions that done based on input
    protected void ProcessSwipe(InputManager.SwipeInfo swipe, bool force = false) {
        // Fire a projectile
        // if its a downward swipe and super move gauge is full switch to special move state
        var superMoveOk = superMoveEnabled || force;
        var attackOk = attackEnabled || force;

        // A swipe within about 37 degrees of straight down (dot with up below -0.8), with a full
        // gauge, in Idle, starts the special; for example delta (50, -100) normalises to about
        // (0.45, -0.89), a dot of -0.89. Any other swipe, including a steep downward one without a
        // full gauge, tries to throw, and ShootShuriken then drops swipes more than 145 degrees
        // from up.
        if (Vector2.Dot(Vector2.up, swipe.delta.normalized) < -.8f &&
            _superMoveGauge >= 1f &&
            _stateMachine.CanFire(Trigger.Special) &&
             superMoveOk) {
            _stateMachine.Fire(Trigger.Special);
        } else {
            // _canAttack is false during the cooldown; Attack is accepted only in Idle, Jumping,
            // Dodging and Strafe, the last two leading into their attack substates.
            if (_canAttack && attackOk) {
                _stateMachine.Fire(_shootTrigger, swipe);
            }
        }
    }

    /// <summary>
    /// Taps with y above the screen's middle jump, the rest strafe or dodge. Example on a 1080-wide
    /// screen: deadZoneWidth is about 144 and middleX 540, so an upper tap with x between 396 and
    /// 684 jumps straight up, one left of 396 jumps with +speedJump.x, and one right of 684 with
    /// -speedJump.x.
    /// </summary>
    protected void ProcessTap(Vector3 screenPos, bool isDouble, bool force = false) {
        var jumpOk = jumpEnabled || force;
        var strafeOk = strafeEnabled || force;
        var dodgeOk = dodgeEnabled || force;

        var deadZoneWidth = Screen.width * deadZonePercentage;
        var middleX = Screen.width * .5f;
        var middleY = Screen.height * .5f;

        // With a 1080 by 1920 screen this drops taps whose y is below 192 and whose x is above
        // about 1009.
        if (screenPos.y < Screen.height * safeBoundPercentage.y && screenPos.x > Screen.width * (1 - safeBoundPercentage.x)) {
            // Sometimes it still allow our tap happen in pause button in some cases.
            // so just blocking any tap inside pause button and nearbys.
            return;
        }

        if (screenPos.y > middleY) {
            if (jumpOk) {
                if (screenPos.x < middleX + deadZoneWidth && screenPos.x > middleX - deadZoneWidth) {
                    _stateMachine.Fire(_jumpTrigger, new Vector2(0, speedJump.y));
                } else if (screenPos.x < middleX - deadZoneWidth) {
                    _stateMachine.Fire(_jumpTrigger, new Vector2(speedJump.x, speedJump.y));
                } else if (screenPos.x > middleX + deadZoneWidth) {
                    _stateMachine.Fire(_jumpTrigger, new Vector2(-speedJump.x, speedJump.y));
                }
            }
        } else {
            // A single tap strafes, with negative speed on the right half and positive on the
            // left. A double tap dodges only if the last strafe went the same way, normally the
            // strafe its first tap started, since Dodge is permitted only from Strafe; otherwise
            // it strafes again.
            if (screenPos.x > middleX) {
                if (isDouble) {
                    if (dodgeOk && !_isLastStrafeDirectionLeft) {
                        _stateMachine.Fire(_dodgeTrigger, -speedDodge);
                    } else if (strafeOk) {
                        _stateMachine.Fire(_strafeTrigger, -speedStrafe);
                    }
                } else {
                    if (strafeOk) {
                        _stateMachine.Fire(_strafeTrigger, -speedStrafe);
                    }
                }
            } else if (screenPos.x < middleX) {
                if (isDouble) {
                    if (dodgeOk && _isLastStrafeDirectionLeft) {
                        _stateMachine.Fire(_dodgeTrigger, speedDodge);
                    } else if (strafeOk) {
                        _stateMachine.Fire(_strafeTrigger, speedStrafe);
                    }
                } else {
                    if (strafeOk) {
                        _stateMachine.Fire(_strafeTrigger, speedStrafe);
                    }
                }
            }
        }
    }

    [SerializeField]
    private AttackType attackType;
    /// <summary>
    /// Divided by the swipe duration in ShootShuriken; in NormalAttack, CreateShuriken instead sets
    /// the speed to a fifth of it, 100 for the default 500.
    /// </summary>
    public float baseShurikenSpeed = 500f;
    /// <summary>
    /// Upper limit on the speed of AccuracyBased throws.
    /// </summary>
    [SerializeField]
    private float shurikenMaxSpeed = 100f;

    /// <summary>
    /// Seconds into the fall animation at which the landing effect spawns.
    /// </summary>
    [SerializeField]
    private float fellHitGroundDelay = 0.25f;

    [SerializeField]
    private Camera specialCamera;

    [SerializeField]
    private SuperMoveParameters superMoveParameters;

    /// <summary>
    /// Indexed by the selected player; SetupSystem and SecondChance fall back to index 0 when that
    /// entry is null, while Special indexes the selected entry directly.
    /// </summary>
    [SerializeField]
    private PlayerParameterPreset[] parameterPresets;

    [SerializeField]
    private Transform pivot;

    [SerializeField]
    private Shuriken.ShurikenType shurikenType;

    [SerializeField]
    private RobotParticle robotParticle;

    private Transform _attackHand;

    private Animation _playerAnim;

    /// <summary>
    /// Only x and z are read and written, by LateUpdate's bounds check.
    /// </summary>
    private Vector3 _lastPos = Vector3.zero;
    private Vector3 _origSize;

    private GameManager _gameManager;
    private InputManager _inputManager;
    private System.Action _onUpdate;

    private StateMachine<State, Trigger> _stateMachine;

    private GameState _inventory;

    private Invincible _invincible;

    private Enemy _targetEnemy;

    /// <summary>
    /// Main camera mask saved by SwitchToSpecialCamera and restored by SwitchBackNormalCamera.
    /// </summary>
    private int _cameraCullingMask;

    private Vector3 _origCentre;

    /// <summary>
    /// Jump chain level: 0 on the ground, 1 after the first jump, one more for each mid-air
    /// re-entry; _canContinueJump turns true at each apex and false on every jump entry and on
    /// landing.
    /// </summary>
    private int _currentJumpLevel = 0;
    private bool _canContinueJump = false;
    private float _superMoveGauge = 0;

    private float _lastAttackTime;
    private float _attackCoolDownTime;

    private bool _canAttack = true;

    /// <summary>
    /// True after a strafe with positive speed, which plays "strafe left"; ProcessTap uses it to
    /// turn a double tap into a dodge.
    /// </summary>
    private bool _isLastStrafeDirectionLeft = false;

    private StateMachine<State, Trigger>.TriggerWithParameters<float> _fallTrigger;
    private StateMachine<State, Trigger>.TriggerWithParameters<Vector2> _jumpTrigger;
    private StateMachine<State, Trigger>.TriggerWithParameters<float> _dodgeTrigger;
    private StateMachine<State, Trigger>.TriggerWithParameters<float> _strafeTrigger;
    private StateMachine<State, Trigger>.TriggerWithParameters<InputManager.SwipeInfo> _shootTrigger;
    private StateMachine<State, Trigger>.TriggerWithParameters<WeaponInfo> _hitTrigger;

    private GameObject _specialMoveInstance;

    private Renderer[] _renderers;

    /// <summary>
    /// Restores the box collider captured in SetupSystem, undoing the shrinks made by Dodge, Strafe
    /// and OnFell.
    /// </summary>
    private void ResetCollider() {
        var boxCollider = (collider as BoxCollider);
        boxCollider.size = _origSize;
        boxCollider.center = _origCentre;
    }

    /// <summary>
    /// Counts any height at or below the game manager's floor as grounded.
    /// </summary>
    public bool IsOnGround {
        get {
            return cachedTransform.position.y <= _gameManager.floorPos;
        }
    }

    /// <summary>
    /// Distance along the player's left axis to where the ray meets the stage bounds, or 0 when
    /// Bounds.IntersectRay reports no hit; RightDistanceToBound mirrors it along the right axis.
    /// </summary>
    public float LeftDistanceToBound {
        get {
            var ray = new Ray(cachedTransform.position, -cachedTransform.right);
            var distance = 0f;

            if (_gameManager.LevelSettings.stageBounds.bounds.IntersectRay(ray, out distance)) {
                return distance;
            } else {
                return 0f;
            }
        }
    }

    public float RightDistanceToBound {
        get {
            var ray = new Ray(cachedTransform.position, cachedTransform.right);
            var distance = 0f;

            if (_gameManager.LevelSettings.stageBounds.bounds.IntersectRay(ray, out distance)) {
                return distance;
            } else {
                return 0f;
            }
        }
    }



    /// <summary>
    /// Spawns one unit behind the attack hand along the player's forward axis. NormalAttack keeps
    /// only the direction of direc and uses baseShurikenSpeed / 5, while AccuracyBased uses direc
    /// as given. Only the primary shuriken keeps its trail.
    /// </summary>
    protected virtual Shuriken CreateShuriken(Vector3 deltaPos, Vector3 direc, bool primary) {
        var shurikenPrefab = _gameManager.AoMgr.GetShurikenPrefab(shurikenType);

        var shurikenInstance = Instantiate(shurikenPrefab, _attackHand.position - cachedTransform.forward, Quaternion.identity) as Shuriken;
        GameplayEventRecorder.Instance.AddEvent(GameplayEventRecorder.EventType.FireShuriken);

        if (attackType == AttackType.NormalAttack) {
            shurikenInstance.rigidbody.useGravity = false;
            shurikenInstance.rigidbody.velocity = direc.normalized * baseShurikenSpeed / 5f;
        } else if(attackType == AttackType.AccuracyBased) {
            shurikenInstance.rigidbody.useGravity = false;
            shurikenInstance.rigidbody.velocity = direc;
        }

        shurikenInstance.Init(_gameManager);

        if (!primary)
            shurikenInstance.GetComponent<TrailRenderer>().enabled = false;

        return shurikenInstance;
    }

    /// <summary>
    /// Angle in degrees, 0 to 180, between the swipe direction and the on-screen direction from
    /// player to target; converting the screen-space difference to Vector2 drops its depth.
    /// </summary>
    float CalculateAngleError(Vector3 playerScreenPos, Vector3 swipeDirection, Transform trans) {
        var targetScreenPos = Camera.main.WorldToScreenPoint(trans.position);
        return Vector2.Angle(swipeDirection, (targetScreenPos - playerScreenPos).normalized);
    }

    /// <summary>
    /// Swipes more than 145 degrees from up are dropped without starting the cooldown. Candidates
    /// from managed objects and visible enemies (priority 1) are kept only within 30 degrees of the
    /// swipe, then sorted so the lowest priority number wins, ties going to the smallest angle.
    /// With no target, the swipe is mapped into the player's horizontal plane with both axes
    /// negated. inAnim is true from the dodge and strafe attack states, whose movement coroutines
    /// fire Idle instead.
    /// </summary>
    IEnumerator ShootShuriken(InputManager.SwipeInfo swipeInfo, bool inAnim = false) {
        if (onAttack != null) {
            onAttack();
        }

        Vector2 deltaPos = swipeInfo.delta;
        float swipeTime = swipeInfo.startTime;

        // very flat shot, can't do anything because shuriken collider in z axis is too big
        if (Vector2.Angle(deltaPos, Vector2.up) > 145f) {
            if (!inAnim) {
                _stateMachine.Fire(Player.Trigger.Idle);
            }
        } else {
            var playerTrans = cachedTransform;
            var playerSSPos = Camera.main.WorldToScreenPoint(playerTrans.position);
            Transform lockedTarget = null;

            var candidateTargets = new List<CandidateTarget>();

            // Get game managables, limited visibility
            foreach (var managable in _gameManager.ManagableObjects) {
                managable.AddTargets(candidateTargets);
            }

            // Enemies are special case, even when it not visible we still can lock on them
            // Because it defends us from dangers
            foreach (var enemy in _gameManager.Enemies) {
                if (enemy.IsVisible)
                    candidateTargets.Add(new CandidateTarget(enemy.cachedTransform, 1));       // should use check from every enemy is on screen
            }

            var swipeDirection = deltaPos.normalized;

            candidateTargets.RemoveAll(x => CalculateAngleError(playerSSPos, swipeDirection, x.target) > 30f);

            if (candidateTargets.Count > 0) {
                candidateTargets.Sort((x, y) => {
                    if (x.priority != y.priority) {
                        return x.priority.CompareTo(y.priority);
                    } else {
                        return CalculateAngleError(playerSSPos, swipeDirection, x.target).CompareTo(CalculateAngleError(playerSSPos, swipeDirection, y.target));
                    }
                });
                
                lockedTarget = candidateTargets[0].target;
            }
              
            int shurikenNum = 1;

            for (int i = 0; i < shurikenNum; ++i) {
                if (candidateTargets.Count > 0) {
                    lockedTarget = candidateTargets[i].target;
                }

                // A locked target is aimed at directly from the player's position rather than
                // along the swipe.
                Vector3 direc = lockedTarget == null ? playerTrans.TransformDirection(new Vector3(-deltaPos.x, 0, -deltaPos.y)) : lockedTarget.transform.position - playerTrans.position;

                // NormalAttack scales by one over swipe time, 500 / 0.2 = 2500, though
                // CreateShuriken keeps only the direction.
                if (attackType == AttackType.NormalAttack) {
                    float multiplier = GameUtil.Ratio;
                    direc = direc.normalized * baseShurikenSpeed / swipeTime;
                } else if (attackType == AttackType.AccuracyBased) {
                    if (lockedTarget != null) {
                        // Worked example: swipeTime 0.2 gives swipetimePercent 0.4, and accuracy
                        // 0.5 gives (1 - 0.5) * (1 - 0.4) = 0.3, so yOffset is 4.5 plus a random
                        // value from -1 to 1. Quicker swipes and lower accuracy enlarge the base
                        // offset; swipes of 0.5 s or longer remove it, leaving only the random
                        // part.
                        float swipetimePercent = Mathf.Clamp01(swipeTime / 0.5f);    // time has limit to pass response time
                        float shootAccuracy = (1f - Mathf.Clamp01(accuracy)) * (1f - swipetimePercent);
                        float yOffset = shootAccuracy * 15f + Random.Range(-1f, 1f);

                        if (alwaysHit) {
                            yOffset = 0f;
                        }

                        // Randomize upward direction
                        direc += Quaternion.AngleAxis(Random.Range(-10f, 10f), direc) * Vector3.up * yOffset;
                    }

                    // With the defaults, min(500 / 0.2, 100) = 100.
                    direc = direc.normalized * Mathf.Min(baseShurikenSpeed / swipeTime, shurikenMaxSpeed);
                }

                CreateShuriken(deltaPos, direc, i == 0);
            }

            // The throw animation plays only from idle, at double speed, with idle queued to
            // follow it.
            if (_playerAnim.IsPlaying("idle")) {
                _playerAnim.CrossFadeQueued("attack", .15f * animSpeedScale, QueueMode.PlayNow);
                _playerAnim["attack"].normalizedSpeed = 2f;
                _playerAnim.CrossFadeQueued("idle", .15f * animSpeedScale, QueueMode.CompleteOthers);
            }

            _canAttack = false;
            _lastAttackTime = Time.time;
            _attackCoolDownTime = fireRate;

            if (!inAnim) {
                _stateMachine.Fire(Trigger.Idle);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Moves the transform directly each frame until y reaches -5, then snaps to it and fires Idle.
    /// yVel drops by gravityForce per second while gravityForce itself grows by localGravityConst
    /// per second, so the slowdown ramps up. When yVel turns negative the apex is passed: both
    /// gravity values are scaled by floatFactor for a slower fall, a mid-air re-jump becomes
    /// allowed, and an auto re-jump may be scheduled. Positive x picks "jump left" (direction 0),
    /// zero "jump up" (2), negative "jump right" (1).
    /// </summary>
    IEnumerator Jump(Vector2 vel) {
        if (robot) {
            robotParticle.ActiveEffect(true);
        }
        float xVel = vel.x, yVel = vel.y;
        Transform playerTrans = transform;
        float originalY = -5f;

        // A level above 1 means this coroutine was started by a mid-air re-entry.
        bool isDoubleJump = _currentJumpLevel > 1;
        if (onJump != null) {
            onJump(isDoubleJump);
        }
        int direction = 0;
        AnimationState animState;
        if (xVel == 0) {
            animState = _playerAnim["jump up"];
            direction = 2;
        } else if (Mathf.Sign(xVel) > 0) {
            animState = _playerAnim["jump left"];
            direction = 0;
        } else {
            animState = _playerAnim["jump right"];
            direction = 1;
        }

        // make sure we choose the overlaping jump anim based on initial direction
        animState = _playerAnim.CrossFadeQueued(animState.name, 0.01f * animSpeedScale, QueueMode.PlayNow);

        JumpInfo jumpInfo = new JumpInfo();
        jumpInfo.direction = direction;
        jumpInfo.jumpLevel = _currentJumpLevel;
        GameplayEventRecorder.Instance.AddEvent(GameplayEventRecorder.EventType.PerformJump, jumpInfo);

        animState.normalizedSpeed = animSpeedJump;

        bool falling = false;

        float localGravityConst = gravity;           // makes the up and down motion symmetric 
        float gravityForce = 0;
        while (true) {
            if (yVel < 0 && !falling) {
                falling = true;
                localGravityConst *= floatFactor;
                gravityForce *= floatFactor;

                _canContinueJump = true;

                if (autoDoubleJumpCount-- > 0) {
                    // The tween re-fires the same velocity 0.1 s later; the Jumping guard passes
                    // because _canContinueJump was just set, provided the level is still below
                    // maxJumpTime.
                    Go.to(this, 0.1f, new GoTweenConfig().onComplete((tween) => {
                        _stateMachine.Fire(_jumpTrigger, vel);
                    }));
                }
            }

            playerTrans.Translate((yVel * Vector3.up + xVel * Vector3.right) * Time.deltaTime);
            if (playerTrans.position.y <= originalY) {
                playerTrans.position = new Vector3(playerTrans.position.x, originalY, playerTrans.position.z);
                break;
            }

            // The ceiling clamp only moves the player; yVel keeps its value, so the player stays
            // pinned at the ceiling until gravity turns it negative.
            float heightBound = _gameManager.LevelSettings.stageBounds.bounds.max.y - boundaryHeightAdjust;
            if (playerTrans.position.y > heightBound) {
                playerTrans.position = new Vector3(playerTrans.position.x, heightBound, playerTrans.position.z);
            }

            yVel -= gravityForce * Time.deltaTime;
            gravityForce += localGravityConst * Time.deltaTime;

            yield return null;
        }

        _playerAnim.CrossFadeQueued("idle", .15f * animSpeedScale, QueueMode.CompleteOthers);
        ResetCollider();

        // Landing ends the chain, so the next jump from Idle starts again at level 1.
        _currentJumpLevel = 0;
        _canContinueJump = false;

        _stateMachine.Fire(Player.Trigger.Idle);
    }

    /// <summary>
    /// Null entries are skipped, and the list is cleared afterwards in every case.
    /// </summary>
    protected virtual void DestroyAllEnemyShurikens() {
        foreach (var shuriken in _gameManager.Shurikens) {
            if (shuriken != null) {
                shuriken.Destroy(); 
            }
        }

        _gameManager.Shurikens.Clear();
    }

    /// <summary>
    /// A culling mask of 0 makes the main camera render no layers while the special camera draws;
    /// SwitchBackNormalCamera has to follow to restore the saved mask.
    /// </summary>
    protected virtual void SwitchToSpecialCamera() {
        _cameraCullingMask = _gameManager.camera.cullingMask;
        _gameManager.camera.cullingMask = 0;
        specialCamera.enabled = true;
        specialCamera.depth = -0.5f;
    }

    protected virtual void SwitchBackNormalCamera() {
        specialCamera.enabled = false;
        _gameManager.camera.cullingMask = _cameraCullingMask;
    }

    /// <summary>
    /// Entered only from Idle with a full gauge, which is emptied here. While the special animation
    /// plays, the camera shakes with growing intensity, narrows its field of view by 20 degrees per
    /// second and moves back 8 units per second; each frame's shake offset is undone after the
    /// yield so it never accumulates. Afterwards all enemy shurikens are destroyed and one shuriken
    /// with unlimited hit points is thrown at each enemy. The collider stays off throughout, and
    /// temporary invincibility follows.
    /// </summary>
    protected virtual IEnumerator Special() {
        dangerZone.Reset();
        dangerZone.collider.enabled = false;

        if (onSuperMove != null) {
            onSuperMove();
        }

        _superMoveGauge = 0;

        if (_specialMoveInstance != null) {
            Destroy(_specialMoveInstance);
        }

        _specialMoveInstance = Instantiate(parameterPresets[GameParameters.Instance.inParameters.selectedPlayer].effect) as GameObject;
        GameUtil.Attach(gameObject, _specialMoveInstance);
        
        collider.enabled = false;

        SwitchToSpecialCamera();

        _playerAnim.CrossFade("special", .1f * animSpeedScale);
        _playerAnim.CrossFadeQueued("idle", .1f * animSpeedScale, QueueMode.CompleteOthers);

        var camTrans = specialCamera.transform;
        camTrans.LookAt(cachedTransform.position + Vector3.up * 2);
        float intensity = 0;

        var camOrigFOV = specialCamera.fieldOfView;

        var camOrigPos = camTrans.position;
        var camStartPos = camTrans.position;

        while (_playerAnim.IsPlaying("special")) {
            camTrans.Translate(Random.insideUnitSphere * intensity * .125f);
            intensity += Time.deltaTime;
            
            yield return null;

            camTrans.position = camOrigPos;

            specialCamera.fieldOfView -= Time.deltaTime * 20f;

            camTrans.Translate(-Vector3.forward * Time.deltaTime * 8f, Space.Self);
            camOrigPos = camTrans.position;
        }

        Destroy(_specialMoveInstance);

        DestroyAllEnemyShurikens();

        foreach (var enemy in _gameManager.Enemies) {
            Vector3 direc = enemy.cachedTransform.position - cachedTransform.position;
            direc = direc.normalized * 3000f;

            // These bypass CreateShuriken: each is spawned facing its enemy and pushed by a force
            // rather than given a velocity.
            var shurikenInstance = Instantiate(_gameManager.AoMgr.GetShurikenPrefab(shurikenType), _attackHand.position, Quaternion.LookRotation(direc)) as Shuriken;
            shurikenInstance.rigidbody.AddForce(direc * GameUtil.PhysicsMultiplier, ForceMode.Force);
            shurikenInstance.rigidbody.useGravity = false;
            shurikenInstance.hitPoint = float.MaxValue;

            shurikenInstance.Init(_gameManager);
        }

        camTrans.position = camStartPos;
        
        specialCamera.fieldOfView = camOrigFOV;

        SwitchBackNormalCamera();
        
        collider.enabled = true;

        if (!invincible) {
            _invincible.StartCoroutine(_invincible.GoInvincible());
        }
        _stateMachine.Fire(Trigger.Idle);
    }

    /// <summary>
    /// Except for the robot, the collider drops to half height with its bottom kept in place. The
    /// player moves at xVel only during the first 80% of the animation, and the loop ends when it
    /// reaches full length; positive xVel plays "dodge left". If Dodging is left early, its exit
    /// stops this coroutine and restores the collider.
    /// </summary>
    IEnumerator Dodge(float xVel) {
        if (robot) {
            robotParticle.ActiveEffect(true);
        }
        if (onDodge != null) {
            onDodge();
        }

        Transform playerTrans = transform;

        // The first created particle is parented to the player so the smoke moves with it.
        var smoke = _gameManager.ParticleManager.CreateEffect(ParticleManager.ParticleType.PlayerDodge, playerTrans.position, Quaternion.identity)[0];
        smoke.transform.parent = playerTrans;

        var newSize = _origSize;
        var newCentre = _origCentre;

        if (!robot) {
            newSize.y *= .5f;
            newCentre.y -= _origSize.y * .25f;
        }

        var boxCollider = (collider as BoxCollider);
        boxCollider.size = newSize;
        boxCollider.center = newCentre;

        int direction = 0;
        string animName;
        if (Mathf.Sign(xVel) > 0) {
            animName = "dodge left";
            direction = 0;
        } else {
            animName = "dodge right";
            direction = 1;
        }
        _playerAnim.CrossFade(animName, .2f * animSpeedScale);
        _playerAnim[animName].normalizedSpeed = animSpeedDodge;
        GameplayEventRecorder.Instance.AddEvent(GameplayEventRecorder.EventType.Dodge, direction);

        while (_playerAnim[animName].normalizedTime < 1f) {
            if (_playerAnim[animName].normalizedTime < .8f) {
                playerTrans.Translate(xVel * Vector3.right * Time.deltaTime);
            }

            yield return new WaitForEndOfFrame();
        }

        _playerAnim[animName].normalizedSpeed = 1f;

        ResetCollider();

        if (robot) {
            robotParticle.ActiveEffect(false);
        }

        _playerAnim.CrossFade("idle", animSpeedScale);

        _inputManager.ResetDoubleTap();
        _stateMachine.Fire(Trigger.Idle);
    }

    /// <summary>
    /// Halves the collider's width around the same centre and records the direction in
    /// _isLastStrafeDirectionLeft for ProcessTap's dodge check. Unlike Dodge, the loop waits while
    /// any animation on the model is playing, not only the strafe one, and moves the player only
    /// during the first 80% of the strafe animation.
    /// </summary>
    IEnumerator Strafe(float xVel) {
        Transform playerTrans = transform;

        if (onStrafe != null) {
            onStrafe();
        }

        var newSize = _origSize;
        newSize.x *= .5f;

        var newCentre = _origCentre;

        var boxCollider = (collider as BoxCollider);
        boxCollider.size = newSize;
        boxCollider.center = newCentre;

        int direction = 0;
        AnimationState animState;
        if (Mathf.Sign(xVel) > 0) {
            animState = _playerAnim["strafe left"];
            direction = 0;
            _isLastStrafeDirectionLeft = true;
        } else {
            animState = _playerAnim["strafe right"];
            _isLastStrafeDirectionLeft = false;
            direction = 1;
        }
        _playerAnim.CrossFade(animState.name, .01f * animSpeedScale);
        animState.normalizedSpeed = animSpeedStrafe;
        GameplayEventRecorder.Instance.AddEvent(GameplayEventRecorder.EventType.Strafe, direction);

        while (_playerAnim.isPlaying) {
            if (animState.normalizedTime < .8f) {
                playerTrans.Translate(xVel * Vector3.right * Time.deltaTime);
            }

            yield return new WaitForEndOfFrame();
        }

        _playerAnim.CrossFade("idle", .01f * animSpeedScale);

        ResetCollider();

        _inputManager.ResetDoubleTap();
        _stateMachine.Fire(Trigger.Idle);
    }
}
