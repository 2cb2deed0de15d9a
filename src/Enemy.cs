/*
 * Drives one spawned enemy. Init reads level parameters and starts three coroutines: Align turns
 * the enemy toward the player each frame, GrowStronger switches to rage after strongTime, and
 * AttackLoop chooses attacks. AttackLoop waits on _lastActionTime and _waitTime, cuts that wait
 * short when ThrowRamen or OnTeamMateAttack sets a trigger, and runs one attack coroutine at a
 * time to the end. Shuriken hits arrive through OnTriggerEnter. They lower life, and a kill calls
 * DestroyEnemy, which scores, notifies the GameManager and the Init callback, and may spawn coins.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Enemy : MonoBehaviour {
    [SerializeField]
    float life = 1.0f;
    [SerializeField]
    float throwStrength = 15.0f;
    [SerializeField]
    float accuracyRadius = 3.0f;
    [SerializeField]
    float accuracy = 0.5f;
    [SerializeField]
    float attackCoolDownTime = 0.5f;
    [SerializeField]
    float syncronization = 0.5f;
    [SerializeField]
    Material rageMaterial;
    [SerializeField]
    AudioClip rageSound;
    [SerializeField]
    AudioClip hitSound;
    [SerializeField]
    int killComboGauge = 1;
    [SerializeField]
    int killScore = 0;
    [SerializeField]
    float ramenSpeed = 10.0f;
    [SerializeField]
    float strongTime = 60.0f;
    /// <summary>
    /// Chance threshold for AttackLoop. A roll from 0 to 1 at or above it gives a normal attack, so
    /// 0 keeps every attack normal. RageMode's 0.5 makes about half the attacks special when
    /// special types exist.
    /// </summary>
    [SerializeField] float specialAttackRate = 0;
    [SerializeField] EnemySpecialAttackDefinition enemySpecialAttackDefinition;
    [SerializeField] EnemySpecialAttackPower specialAttackPower = EnemySpecialAttackPower.Level0;
    [SerializeField] EnemySpecialAttackType[] availableSpecialAttackTypes;
    [SerializeField] bool spawnCoinsWhenKilled = true;
    
    [HideInInspector]
    public float powerUp = 0;

    public EnemyType enemyType;
    public Shuriken.ShurikenType normalWeaponType;
    public float weaponSpeed = 50.0f;
    public string attackAnimation = "attack";
    public string attackAnimationIdle = "idle";
    public string hitAnimation = "hit";
    public Transform cachedTransform;
    /// <summary>
    /// Passed as the owner of every projectile and gameplay event this enemy creates.
    /// </summary>
    public int enemyIndex = -1;
    /// <summary>
    /// Base seconds between actions; ResetLastAction adds jitter and a one-second floor.
    /// </summary>
    public float attackRate = 5;

    private List<Shuriken> _shootShurikens = new List<Shuriken>();
    private Transform _attackHand = null;
    private Player _player = null;
    private bool _fixedThrow = false;
    private Vector3 _throwDirection;
    private GameManager _gameManager = null;
    private Animation _anim;
    private System.Action<Enemy> _onDestroy;
    private bool _inAttackCoolDown = false;
    public bool InAttackCoolDown {
        get { return _inAttackCoolDown; }
    }
    /// <summary>
    /// AttackLoop holds off until Time.time minus _lastActionTime reaches _waitTime.
    /// </summary>
    float _lastActionTime;
    float _waitTime;
    /// <summary>
    /// Set by ThrowRamen and OnTeamMateAttack. Either one ends AttackLoop's wait early, and
    /// AttackLoop clears them.
    /// </summary>
    bool _throwRamenTrigger;
    bool _syncronizeAttackTrigger;
    Material _cachedMaterial;
    SpawnPoint.SpawnData _spawnPointData;
    /// <summary>
    /// True while an attack coroutine runs; AttackLoop waits on it as well.
    /// </summary>
    bool _inAttack;
    bool shouldAlign = true;
    VisibilityState _visibilityState;
    Vector3 _startPosition;
    
    public float SpecialAttackRate {
        set { specialAttackRate = value; }
    }
    
    public bool IsVisible {
        get { return _visibilityState.IsVisible; }
    }
    
    public void Init(GameManager gameManager, SpawnPoint.SpawnData spawnPoint) {
        Init(gameManager, spawnPoint, null);
    }
    
    /// <summary>
    /// Needs Awake to have run first, because Awake fills cachedTransform, _anim and _attackHand.
    /// Example: attackRate 5 with powerUp 2 becomes 2.5 before ResetLastAction uses it.
    /// </summary>
    public void Init(GameManager gameManager, SpawnPoint.SpawnData spawnPoint, System.Action<Enemy> onDestroy) {
        _spawnPointData = spawnPoint;
        _onDestroy = onDestroy;
        _fixedThrow = spawnPoint.fixedThrow;
        _throwDirection = spawnPoint.throwDirection;
        _gameManager = gameManager;
        _player = _gameManager.Player;
        
        // Clamped because OnTeamMateAttack compares it with a roll from 0 to 1.
        syncronization = Mathf.Clamp01(syncronization);
        
        _gameManager.ParticleManager.CreateEffect(ParticleManager.ParticleType.EnemySpawn, cachedTransform.position, Quaternion.identity);
        
        powerUp = _gameManager.Timeline.GetCurrentLevelParameter().enemyPowerUp;
        
        ReviseParameters();
        
        ResetLastAction();
        // Replaces the wait ResetLastAction just set, so the first attack comes within 0.2 s of
        // spawning once the enemy is visible.
        _waitTime = Random.Range(0f, 0.2f);
        StartCoroutine(AttackLoop());
        
        StartCoroutine(Align());
        
        StartCoroutine(GrowStronger());
        _lastActionTime = Time.time;
        _throwRamenTrigger = false;
        _syncronizeAttackTrigger = false;

        _anim.Play(attackAnimationIdle);

        // Stored once, slightly above the spawn point; Align passes it to ShadowRenderer.SetPos
        // every frame.
        _startPosition = cachedTransform.position + Vector3.up * 0.1f;
        
        if (_gameManager.Timeline.levelDefinition.isTutorial) {
            spawnCoinsWhenKilled = false;
        }
    }
    
    /// <summary>
    /// Pushes the spawn point's lastTime one second past now. Score, combo gauge and the death
    /// effect come only from player kills. The GameManager hears of every removal before the Init
    /// callback runs. The callback runs only when it has a Target, so a static method passed as the
    /// callback is skipped.
    /// </summary>
    public void DestroyEnemy(bool killedByPlayer) {
        _spawnPointData.lastTime = Time.time + 1;
        if (killedByPlayer) {
            _gameManager.ScoreTracker.AddHitScore(killScore, cachedTransform.position );
            _gameManager.ScoreCombo.AddComboGauge(killComboGauge);
            _gameManager.ParticleManager.CreateEffect(ParticleManager.ParticleType.EnemyDeath, cachedTransform.position);
        }
        
        _gameManager.OnEnemyKilled(this);
        if (_onDestroy != null && _onDestroy.Target != null) {
            _onDestroy.Invoke(this);
        }
        if (killedByPlayer && spawnCoinsWhenKilled) {
            // coinMultiply is static, so one value applies to all enemies.
            _gameManager.SpawnCoins(coinMultiply, cachedTransform.position, Coin.CoinSpawnMethod.SeekPlayer);
        }
    }
    
    /// <summary>
    /// Tests the main camera's ray through the screen point against the collider's world-space
    /// bounding box. A tap inside the box but off the mesh still counts.
    /// </summary>
    public bool IsEnemyTapped(Vector3 tapPos) {
        var ray = Camera.main.ScreenPointToRay(tapPos);
        
        return collider.bounds.IntersectRay(ray);
    }
    
    /// <summary>
    /// Only sets a flag. AttackLoop throws the ramen at its next check, after any attack already in
    /// progress.
    /// </summary>
    public void ThrowRamen() {
        _throwRamenTrigger = true;
    }
    
    /// <summary>
    /// Example: with strongTime 60, the enemy enters rage one minute after Init.
    /// </summary>
    IEnumerator GrowStronger() {
        yield return new WaitForSeconds(strongTime);
        RageMode();
    }

    /// <summary>
    /// Makes special attacks happen about half the time, and swaps the material of the first
    /// SkinnedMeshRenderer among the children.
    /// </summary>
    public void RageMode() {
        var skinned = GetComponentInChildren<SkinnedMeshRenderer>();
        specialAttackRate = 0.5f;
        _gameManager.ParticleManager.CreateEffect(ParticleManager.ParticleType.EnemyFireShuriken, cachedTransform.position, Quaternion.identity);
        skinned.material = rageMaterial;
    }
    
    /// <summary>
    /// A powerUp above 1 shortens the interval: 5 / 1.25 gives 4 seconds.
    /// </summary>
    void ReviseParameters() {
        attackRate /= powerUp;
    }
    
    /// <summary>
    /// Picks one allowed special attack uniformly; AttackLoop calls it only when there is one.
    /// </summary>
    EnemySpecialAttackType ChooseRandomSpecialAttack() {
        return availableSpecialAttackTypes[Random.Range(0, availableSpecialAttackTypes.Length)];
    }
    
    #region Unity methods
    
    /// <summary>
    /// Caches what Init and the coroutines use later. The child named ShurikenSpawnDummy is the
    /// origin of every throw. A VisibilityState is added on the first child renderer's object, so
    /// IsVisible can gate attacking and aiming.
    /// </summary>
    void Awake() {
        cachedTransform = transform;
        _anim = GetComponentInChildren<Animation>();

        _attackHand = GameUtil.GetFirstChild(cachedTransform, "ShurikenSpawnDummy");
        
        var renderer = GetComponentInChildren<Renderer>();
        
        _visibilityState = renderer.gameObject.AddComponent<VisibilityState>();
    }
    
    /// <summary>
    /// Ramen throw. It waits 0.5 s for the attack animation, then aims two units above the player's
    /// current position unless the spawn point fixes the direction. One AddForce call scales the
    /// direction by ramenSpeed × throwStrength × PhysicsMultiplier; with the defaults that is 10 ×
    /// 15 = 150 times the multiplier.
    /// </summary>
    IEnumerator ThrowHealth() {
        _inAttack = true;
        float speed = ramenSpeed;
        Ramen prefab = _gameManager.AoMgr.RamenPrefab;

        Transform attackTrans = this._attackHand.transform;
        Transform playerTrans = this._player.transform;
        // play anim
        _anim.Play(attackAnimation);
        _anim.CrossFadeQueued(attackAnimationIdle, 0.1f);
        yield return new WaitForSeconds(0.5f);
        Vector3 direction = _throwDirection;
        if (!_fixedThrow) {
            Vector3 target = playerTrans.position + Vector3.up * 2;
            direction = target - this._attackHand.transform.position;
        }
        Ramen ramenInstance = Instantiate(prefab, attackTrans.position, Quaternion.LookRotation(direction)) as Ramen;
        ramenInstance.ownerIndex = enemyIndex;
        ramenInstance.rigidbody.AddForce( direction.normalized * speed * throwStrength * GameUtil.PhysicsMultiplier, ForceMode.Force );
        ramenInstance.Init(_gameManager);
        GameplayEventRecorder.Instance.AddEvent(GameplayEventRecorder.EventType.EnemyThrowRamen, enemyIndex);

        // The next wait is measured from the throw, so the cooldown below overlaps it rather than
        // adding to it.
        _inAttackCoolDown = true;
        ResetLastAction();
        yield return new WaitForSeconds(attackCoolDownTime);
        _inAttackCoolDown = false;
        _inAttack = false;
    }

    /// <summary>
    /// Ignores colliders without a Shuriken. Each shuriken hit subtracts its hitPoint and destroys
    /// that shuriken. A life of 0 or below is a kill; otherwise only the hit effect and hit
    /// animation play.
    /// </summary>
    void OnTriggerEnter(Collider col) {
        Shuriken s = col.gameObject.GetComponent<Shuriken>();
        if (s == null) {
            return;
        }
        life -= s.hitPoint;
        s.Destroy();
        GameplayEventRecorder.Instance.AddEvent(GameplayEventRecorder.EventType.EnemyGetHit, null);
        if (life <= 0.0f) {
            EnemyInfo enemy;
            enemy.type = enemyType;
            enemy.index = enemyIndex;
            GameplayEventRecorder.Instance.AddEvent(GameplayEventRecorder.EventType.KillEnemy, enemy);
            // Tutorial kills give no achievement progress, but the hit combo still grows. KL is
            // set to the combo before this kill is counted.
            if (!_gameManager.Timeline.levelDefinition.isTutorial) {
                _gameManager.Achievements.AddProgressGroup("KN", 1f);
                _gameManager.Achievements.SetProgressGroup("KL", _gameManager.Player.hitCombo);
            }
            _gameManager.Player.hitCombo++;
            _gameManager.InGameHUD.uiComboScore.AddComboScore(_gameManager.Player.hitCombo);
            
            DestroyEnemy(true);
        } else {
            _gameManager.ParticleManager.CreateEffect(ParticleManager.ParticleType.EnemyGetHit, col.transform.position, Quaternion.identity);
            // play anim
            _anim.Play(hitAnimation);
            _anim.CrossFadeQueued(attackAnimationIdle, 0.1f);
        }
    }
    
    /// <summary>
    /// Zeroing y turns the enemy only around the vertical axis, so the target's height offset does
    /// not affect the facing. Aiming pauses while the enemy is off screen, but the shadow position
    /// is still set every frame.
    /// </summary>
    IEnumerator Align() {
        var attackTrans = _attackHand.transform;
        var playerTrans = _player.transform;
        var cachedTransform = transform;
        while (true) {
            if (_visibilityState.IsVisible && shouldAlign) {
                Vector3 target = playerTrans.position + Vector3.up * 3;
                Vector3 direction2D = target - attackTrans.position;
                direction2D.y = 0;
                cachedTransform.forward = direction2D;
            }
            
            _gameManager.ShadowRenderer.SetPos(_startPosition);
            yield return null;
        }
    }
    
    /// <summary>
    /// The inner loop polls once per frame. It ends when the delay has passed, no attack runs and
    /// the enemy is visible. It also ends at once when either trigger is set, even off screen. A
    /// ramen throw takes priority and clears both triggers.
    /// </summary>
    IEnumerator AttackLoop() {
        while (true) {
            while (Time.time - _lastActionTime < _waitTime || _inAttack || !(IsVisible)) {
                if (_throwRamenTrigger || _syncronizeAttackTrigger) {
                    break;
                }
                yield return new WaitForEndOfFrame();
            }
            if (_throwRamenTrigger) {
                _throwRamenTrigger = false;
                _syncronizeAttackTrigger = false;
                yield return StartCoroutine(ThrowHealth());
            }
            else {
                bool normalAttack = false;
                // An attack triggered by a teammate is always a normal throw.
                if (_syncronizeAttackTrigger) {  
                    normalAttack = true;
                }
                else {
                    // Example: with specialAttackRate 0.5, a roll of 0.3 gives a special attack.
                    // An empty type list forces a normal attack, so ChooseRandomSpecialAttack
                    // never indexes an empty array.
                    normalAttack = Random.Range(0f, 1f) >= specialAttackRate || availableSpecialAttackTypes.Length == 0;
                }
                // The trigger is cleared before the throws below; a synchronized throw does not
                // notify others in turn.
                bool synchronized = _syncronizeAttackTrigger;
                _syncronizeAttackTrigger = false;
                if (normalAttack) {
                    float burgerShurikenProbability = _gameManager.Timeline.GetCurrentLevelParameter().burgerShurikenProbability;
                    // Burger throws use ramenSpeed and never notify teammates.
                    if (Random.value < burgerShurikenProbability) {
                        yield return StartCoroutine(ThrowWeapon(ramenSpeed, Shuriken.ShurikenType.Burger, false));
                    }
                    else {
                        yield return StartCoroutine(ThrowWeapon(weaponSpeed, normalWeaponType, !synchronized));    
                    }
                    
                }
                else {
                    // special attack
                    var specialAttackType = ChooseRandomSpecialAttack();
                    
                    _gameManager.ParticleManager.CreateEffect(ParticleManager.ParticleType.EnemySuperMove, cachedTransform.position + Vector3.up * 2, Quaternion.identity);
                    
                    switch (specialAttackType) {
                        case EnemySpecialAttackType.Cannon:
                            yield return StartCoroutine(SpecialAttackCannon());
                            break;
                        case EnemySpecialAttackType.MachineGun:
                            yield return StartCoroutine(SpecialAttackMachineGun());
                            break;
                        case EnemySpecialAttackType.ShotGun:
                            yield return StartCoroutine(SpecialAttackShotGun());
                            break;
                        case EnemySpecialAttackType.Missile:
                            yield return StartCoroutine(ThrowWeapon(weaponSpeed, Shuriken.ShurikenType.Scythe, !synchronized));
                            break;
                        case EnemySpecialAttackType.Boomerang:
                            yield return StartCoroutine(ThrowWeapon(weaponSpeed, Shuriken.ShurikenType.Dragon, !synchronized));
                            break;
                        case EnemySpecialAttackType.Zigzag:
                            yield return StartCoroutine(ThrowWeapon(weaponSpeed, Shuriken.ShurikenType.Lotus, !synchronized));
                            break;
                        default:
                            break;
                    }
                }
            }
            
        }
    }
    
    #endregion
    
    /// <summary>
    /// Example: with syncronization 0.5, a roll of 0.3 sets the trigger and a roll of 0.7 does not.
    /// The trigger is acted on at AttackLoop's next check.
    /// </summary>
    public void OnTeamMateAttack() {
        var randomValue = Random.Range(0f, 1f);
        if (randomValue < syncronization) {
            _syncronizeAttackTrigger = true;
        }
    }
    
    #region Special Attacks
    
     /// <summary>
     /// Fires a fan toward the player's position taken before the 0.5 s wind-up. Each angle is
     /// iBullet × interval − offset. Level0 gives 3 bullets at −i, 0 and +i; Level1 gives 5 bullets
     /// from −2i to +2i. The fan turns about an axis perpendicular to both the aim and the player's
     /// right vector, and the bullets fly at shotGunSpeed without gravity.
     /// </summary>
     IEnumerator SpecialAttackShotGun() {
        _inAttack = true;
        Shuriken prefab = _gameManager.AoMgr.GetEnemyShurikenPrefab(normalWeaponType);
        var def = enemySpecialAttackDefinition;
        
        var numOfBullet = specialAttackPower == EnemySpecialAttackPower.Level0 ? 3 : 5;
        var angleOffset = specialAttackPower == EnemySpecialAttackPower.Level0 ? def.shotGunAngleInterval : 2 * def.shotGunAngleInterval;

        Transform attackTrans = this._attackHand.transform;
        Transform playerTrans = this._player.transform;
        // calculate direction 
        Vector3 target = playerTrans.position;
        Vector3 direction = target - this._attackHand.transform.position;
        // play anim
        _anim.Play(attackAnimation);
        _anim.CrossFadeQueued(attackAnimationIdle, 0.1f);
        yield return new WaitForSeconds(0.5f);
        var upVector = Vector3.Cross(direction, -_player.cachedTransform.right);
        
        var iBullet = 0;
        while (iBullet < numOfBullet) {
            var newRotation = Quaternion.AngleAxis(iBullet * def.shotGunAngleInterval - angleOffset, upVector);
            var newDirection = newRotation * direction;

            var shurikenInstance = Instantiate(prefab, attackTrans.position, Quaternion.LookRotation(direction)) as Shuriken;
            shurikenInstance.rigidbody.velocity = newDirection.normalized * def.shotGunSpeed;
            shurikenInstance.rigidbody.useGravity = false;
            shurikenInstance.Init(_gameManager, enemyIndex, null);
            _shootShurikens.Add(shurikenInstance);
            
            iBullet++;
        }

        _inAttackCoolDown = true;
        ResetLastAction();
        // Overrides the wait from ResetLastAction with a random time from shotGunWaitTime to
        // shotGunWaitTime + 2 seconds.
        _waitTime = Random.Range(def.shotGunWaitTime, def.shotGunWaitTime + 2);
        yield return new WaitForSeconds(attackCoolDownTime);
        _inAttackCoolDown = false;
        _inAttack = false;
    }
    
    /// <summary>
    /// Fires 3 or 5 bullets one after another, each aimed at the player's position taken before its
    /// own wind-up. The animation speed is scaled and the wait divided by the same factor. Example:
    /// scale 2 gives 0.25 s per wind-up, plus machineGunInterval between bullets. The speed is set
    /// back to 1 afterward.
    /// </summary>
    IEnumerator SpecialAttackMachineGun() {
        _inAttack = true;
        Shuriken prefab = _gameManager.AoMgr.GetEnemyShurikenPrefab(normalWeaponType);
        var def = enemySpecialAttackDefinition;
        
        var numOfBullet = specialAttackPower == EnemySpecialAttackPower.Level0 ? 3 : 5;

        Transform attackTrans = this._attackHand.transform;
        Transform playerTrans = this._player.transform;
        
        var iBullet = 0;
        while (iBullet < numOfBullet) {
            // calculate direction 
            Vector3 target = playerTrans.position;
            Vector3 direction = target - this._attackHand.transform.position;
            // play anim
            _anim.Play(attackAnimation);
            _anim[attackAnimation].speed = def.machineMachineGunAnimationSpeedScale;
            _anim.CrossFadeQueued(attackAnimationIdle, 0.1f);
            yield return new WaitForSeconds(0.5f / def.machineMachineGunAnimationSpeedScale);
            
            var shurikenInstance = Instantiate(prefab, attackTrans.position, Quaternion.LookRotation(direction)) as Shuriken;
            
            shurikenInstance.rigidbody.velocity = direction.normalized * def.machineGunSpeed;
            shurikenInstance.rigidbody.useGravity = false;
            shurikenInstance.Init(_gameManager, enemyIndex, null);
            _shootShurikens.Add(shurikenInstance);
            
            yield return new WaitForSeconds(def.machineGunInterval);
            iBullet++;
        }
        _anim[attackAnimation].speed = 1f;

        _inAttackCoolDown = true;
        ResetLastAction();
        // Same override as the shotgun, based on machineGunWaitTime.
        _waitTime = Random.Range(def.machineGunWaitTime, def.machineGunWaitTime + 2);
        yield return new WaitForSeconds(attackCoolDownTime);
        _inAttackCoolDown = false;
        _inAttack = false;
    }
    
    /// <summary>
    /// One enlarged bullet: localScale is multiplied by cannonScale, so 2 doubles its size. It
    /// flies at cannonSpeed without gravity, and its wait override uses cannonWaitTime.
    /// </summary>
    IEnumerator SpecialAttackCannon() {
        _inAttack = true;
        Shuriken prefab = _gameManager.AoMgr.GetEnemyShurikenPrefab(normalWeaponType);
        var def = enemySpecialAttackDefinition;
        
        float scale = def.cannonScale;

        Transform attackTrans = this._attackHand.transform;
        Transform playerTrans = this._player.transform;
        // calculate direction 
        Vector3 target = playerTrans.position;
        Vector3 direction = target - this._attackHand.transform.position;
        // play anim
        _anim.Play(attackAnimation);
        _anim.CrossFadeQueued(attackAnimationIdle, 0.1f);
        yield return new WaitForSeconds(0.5f);

        var shurikenInstance = Instantiate(prefab, attackTrans.position, Quaternion.LookRotation(direction)) as Shuriken;
        shurikenInstance.rigidbody.velocity = direction.normalized * def.cannonSpeed;
        shurikenInstance.rigidbody.useGravity = false;

        shurikenInstance.Init(_gameManager, enemyIndex, null);
        shurikenInstance.transform.localScale *= scale;
        _shootShurikens.Add(shurikenInstance);
        GameplayEventRecorder.Instance.AddEvent(GameplayEventRecorder.EventType.EnemyThrowShuriken, enemyIndex);

        _inAttackCoolDown = true;
        ResetLastAction();
        _waitTime = Random.Range(def.cannonWaitTime, def.cannonWaitTime + 2);
        yield return new WaitForSeconds(attackCoolDownTime);
        _inAttackCoolDown = false;
        _inAttack = false;
    }
    
    #endregion
    
    /// <summary>
    /// Shared by normal throws and three of the special attacks. The aim is chosen after the
    /// wind-up, so it follows the player's position at release.
    /// </summary>
    public IEnumerator ThrowWeapon(float speed, Shuriken.ShurikenType type, bool needNotifyOther) {
        _inAttack = true;
        Shuriken prefab = _gameManager.AoMgr.GetEnemyShurikenPrefab(type);

        Transform attackTrans = this._attackHand.transform;
        Transform playerTrans = this._player.transform;
        // play anim
        _anim.Play(attackAnimation);
        _anim.CrossFadeQueued(attackAnimationIdle, 0.1f);
        // Weapons other than burger get a one-second spin wind-up; the rotation is then
        // restored so Align and aiming start from the previous facing.
        if (type != Shuriken.ShurikenType.Burger) {
            // spin before the throw
            Quaternion oldRotation = cachedTransform.rotation;
            float timer = 0f;
            // Each frame turns by 360 × timer degrees, so the spin speeds up as timer grows toward
            // 1.
            while (timer < 1f) {
                timer += Time.deltaTime;
                cachedTransform.Rotate (0, 360 * timer, 0);
                yield return null;
            }
            cachedTransform.rotation = oldRotation;
        }
        else {
            yield return new WaitForSeconds(0.5f);
        }
        
        // calculate direction
        Vector3 direction = _throwDirection;
        if (!_fixedThrow) {
            // random offset around the player based on accuracy
            float radius = (1.0f - Mathf.Clamp01(accuracy)) * accuracyRadius;
            float effectRadius = Random.Range(0, radius);
            // Up is tilted at most 60° around the player's forward, so the offset lands at or
            // above the player's height, to either side.
            var randomDirection = Quaternion.AngleAxis(Random.Range(-60f, 60f), playerTrans.forward) * Vector3.up;
            Vector3 target = playerTrans.position + randomDirection * effectRadius;
            direction = target - this._attackHand.transform.position;
        }
        Shuriken shurikenInstance = Instantiate(prefab, attackTrans.position, Quaternion.LookRotation(direction)) as Shuriken;
        
        switch (type) {
            case Shuriken.ShurikenType.Scythe:
                // Writes the serialized throwStrength, so later throws by this enemy, ramen
                // included, also use 15.
                throwStrength = 15f;
                // The lambda given to Init starts the shuriken's own coroutine, with the player
                // transform as its target.
                shurikenInstance.Init(_gameManager, enemyIndex, shuriken =>  {
                    shuriken.StartCoroutine(shuriken.SeekAction(playerTrans));
                });
                break;
            case Shuriken.ShurikenType.Dragon:
                throwStrength = 15f;
                // Dragon flies with twice the given speed.
                speed *= 2;
                shurikenInstance.Init(_gameManager, enemyIndex, shuriken =>  {
                    shuriken.StartCoroutine(shuriken.Boomerang(playerTrans));
                });
                break;
            case Shuriken.ShurikenType.Lotus:   
                shurikenInstance.Init(_gameManager, enemyIndex, shuriken => {
                    shuriken.StartCoroutine(shuriken.PauseAction(playerTrans));
                });
                break;
            default:
                shurikenInstance.Init(_gameManager, enemyIndex, null);
                break;
        }
        
        // Force is applied after Init, along the possibly offset aim, and scaled the same way as
        // the ramen throw.
        shurikenInstance.rigidbody.AddForce(direction.normalized * speed * throwStrength * GameUtil.PhysicsMultiplier, ForceMode.Force);
        // Synchronized throws pass false here, so they are not reported to the GameManager as
        // attacks.
        if (needNotifyOther) {
            _gameManager.OnEnemyAttack(this);
        }
        GameplayEventRecorder.Instance.AddEvent(GameplayEventRecorder.EventType.EnemyThrowShuriken, enemyIndex);

        _inAttackCoolDown = true;
        ResetLastAction();
        yield return new WaitForSeconds(attackCoolDownTime);
        _inAttackCoolDown = false;
        _inAttack = false;
    }

    /// <summary>
    /// Example: attackRate 4 gives a wait of 3.8 to 4.2 s. attackRate 0.5 gives 0.3 to 0.7 s, which
    /// is raised to the 1 s floor.
    /// </summary>
    public void ResetLastAction() {
        _lastActionTime = Time.time;
        _waitTime = attackRate + Random.Range(-0.2f, 0.2f);
        _waitTime = Mathf.Max(_waitTime, 1.0f);
    }

    #region Enums and structs

    public enum EnemyType {
        RedNinja,
        FemaleNinja,
        DarkNinja,
        RedNinjaHang,
        RedNinjaHat,
        FemaleNinjaHat,
        DarkNinjaHat,
        FemaleNinjaHang,
        DarkNinjaHang
    }
    
    public enum EnemySpecialAttackType {
        Cannon,
        ShotGun,
        MachineGun,
        Missile,
        Boomerang,
        Zigzag,
    }
    
    public enum EnemySpecialAttackPower {
        Level0,
        Level1
    }


    /// <summary>
    /// Filled field by field in OnTriggerEnter and sent with the KillEnemy event.
    /// </summary>
    public struct EnemyInfo
{
    public EnemyType type;
    public int index;
}
    #endregion
    
    #region Coins 
    public static int coinMultiply = 1;
    #endregion
}
