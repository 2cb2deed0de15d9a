/*
 * Runs one game scene: in Awake it finds the player, spawn points and every GameManagable in the
 * scene, initialises the sub-systems, seeds the random generator and starts a preload coroutine
 * that renders each PreloadObject's assets once off-screen before starting either the tutorial or
 * the game flow. OnGameStart then launches looping coroutines that spawn enemies at points behind
 * the player, add time score, refresh the enemy generation rate and tidy the world each frame. The
 * Enemies list and _enemyCount are shared bookkeeping kept by SpawnAEnemy, OnEnemyKilled and
 * RemoveEnemy. EndGame stops those coroutines and tears down weapons, enemies and managables, and
 * interstitial ads are cached at start and shown on quit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[RequireComponent(typeof(Camera))]
public class GameManager : PreloadObject
{
    /// <summary>
    /// Invoked once, after preloading finishes and the tutorial or game flow has been started; it
    /// may be left null.
    /// </summary>
    public Action onPreloaded;

    [SerializeField]
    private ShadowRenderer shadowRenderer;
    [SerializeField]
    private ActiveObjectManager aoManager;
    [SerializeField]
    private ParticleManager particleManager;
    [SerializeField]
    private BatchRenderer batchRenderer;
    [SerializeField]
    private EventTimeline timeline;
    [SerializeField]
    private LevelSettings levelSettings;
    [SerializeField]
    private SoundManager soundManager;
    [SerializeField]
    private GameFlow gameFlow;
    [SerializeField]
    private InGameHud inGameHud;
    [SerializeField]
    private Hint _hint;
    [SerializeField]
    private CoinProbability coinProbability;
    [SerializeField]
    private ScoreCombo scoreCombo;

    private Player player;
    public List<Enemy> Enemies { get; set; }
    public SpawnPoint[] SpawnPoints { get { return spawnPoints; } }
    public Player Player { get { return player; } }
    public List<Shuriken> Shurikens { get; set; }
    public List<Ramen> Ramens { get; set; }
    public ShadowRenderer ShadowRenderer { get { return shadowRenderer; } }
    public LevelSettings LevelSettings { get { return levelSettings; } }
    public EventTimeline Timeline { get { return timeline; } }
    public ActiveObjectManager AoMgr { get { return aoManager; } }
    public ParticleManager ParticleManager { get { return particleManager; } }
    public CoinProbability CoinProbability { get { return coinProbability; } }
    public BatchRenderer BatchRenderer { get { return batchRenderer; } }
    public SoundManager SoundManager { get { return soundManager; } }
    public InGameHud InGameHUD { get { return inGameHud; } }
    /// <summary>
    /// Flat floor height; FloorY returns it for any position and HitFloor compares against it.
    /// </summary>
    public float floorPos = -5.1f;
    [SerializeField]
    private float minGapBetweenEnemies = 7;
    [SerializeField]
    private int maxSyncAttackEnemy = 2;

    /// <summary>
    /// Set to 0 in Awake, and SpawnEnemies only spawns while _enemyCount is below it, so nothing
    /// spawns until it is raised elsewhere.
    /// </summary>
    public float MaxEnemyNum { get; set; }

    /// <summary>
    /// Seconds a spawn point must wait between its spawns; UpdateGameplay overwrites it every frame
    /// from the timeline.
    /// </summary>
    private float enemyGenerateRate = 5;

    SpawnPoint[] spawnPoints;
    TreasureChestSpawnPoint[] treasureChestSpawnPoints;
    /// <summary>
    /// Set on every spawn and from each enemy's destroy callback; a new spawn needs 0.3 s to have
    /// passed since it.
    /// </summary>
    float _lastDeathTime;
    /// <summary>
    /// Sequential number handed to each spawned enemy; reset to 0 in OnGameStart.
    /// </summary>
    int _enemyGenerateIndex;

    public Achievements Achievements { get { return achievements; } }

    private Achievements achievements;
    /// <summary>
    /// Kept separately from Enemies.Count: incremented in SpawnAEnemy and decremented in
    /// OnEnemyKilled and RemoveEnemy.
    /// </summary>
    private int _enemyCount;

    /// <summary>
    /// Appended with each spawned enemy's type and not cleared in this class.
    /// </summary>
    private List<Enemy.EnemyType> _generatedEnemyTypes = new List<Enemy.EnemyType>();
    public int EnemyCount { get { return _enemyCount; } }
    public List<Enemy.EnemyType> GeneratedEnemyTypes { get { return _generatedEnemyTypes; } }

    private GameManagable[] managableObjects;
    public GameManagable[] ManagableObjects { get { return managableObjects; } }

    public ScoreCombo ScoreCombo { get { return scoreCombo; } }
    public ScoreTracker ScoreTracker { get { return _scoreTracker; } }
    public GameFlow GameFlow { get { return gameFlow; } }

    private ScoreTracker _scoreTracker;
    private List<BonusItem> _bonusItems = new List<BonusItem>();

    /// <summary>
    /// Index is a position in Enemies, not an enemyIndex; out-of-range values, negative ones
    /// included, give null.
    /// </summary>
    protected Enemy GetGeneratedEnemyByIndex(int index)
    {
        if (index >= Enemies.Count || index < 0)
        {
            return null;
        }
        return Enemies[index];
    }

    [SerializeField]
    private string quitScene = string.Empty;

    public TreasureChestSpawnPoint[] TreasureChestSpawnPoints { get { return treasureChestSpawnPoints; } }

    private CoroutineRunner _coroutineRunner;
    /// <summary>
    /// Created lazily: the first access builds a new GameObject with a CoroutineRunner, and later
    /// accesses reuse it.
    /// </summary>
    public CoroutineRunner CoroutineRunner {
        get
        {
            if (_coroutineRunner == null)
            {
                GameObject go = new GameObject("coroutineRunner");
                _coroutineRunner = go.AddComponent<CoroutineRunner>();
            }

            return _coroutineRunner;
        }
    }

    public Hint Hint { get { return _hint; } }

    /// <summary>
    /// GameManager is itself a PreloadObject, so the Preload coroutine reaches this and lets the
    /// object and particle managers add their instances to objs.
    /// </summary>
    public override void Preload(Vector3 preloadPos, List<UnityEngine.Object> objs, List<AudioSource> sounds)
    {
        aoManager.Preload(preloadPos, objs, sounds);
        particleManager.Preload(preloadPos, objs, sounds);
    }

    /// <summary>
    /// Coroutines are stopped first so spawning, scoring and world updates cannot run against the
    /// objects OnGameFinish tears down.
    /// </summary>
    public void EndGame(bool won)
    {
        StopAllCoroutines();
        OnGameFinish();
    }

    protected void OnGameFinish()
    {
        inGameHud.GameFinish();
        player.StateMachine.Fire(Player.Trigger.Disable);
        soundManager.Stop();
        timeline.StopAllCoroutines();

        _hint.Active = false;

        ClearShurikens();

        // Loops over a copy so any change to Ramens made while a ramen is destroyed cannot disturb
        // the iteration.
        List<Ramen> tempRamens = new List<Ramen>(Ramens);
        for (int weaponIndex = 0; weaponIndex < tempRamens.Count; weaponIndex++)
        {
            tempRamens[weaponIndex].Destroy();
        }

        foreach (Enemy e in Enemies)
            Destroy(e.gameObject);


        foreach (GameManagable manageObject in managableObjects)
        {
            manageObject.CleanUp();
        }
    }

    public void OnEnemyKilled(Enemy enemy)
    {
        _enemyCount--;
        Enemies.Remove(enemy);

        Destroy(enemy.gameObject);
    }

    /// <summary>
    /// Damage applies only inside the radius and while the player is not invincible; with radius 2,
    /// a player 1.5 units away is hit and one 2 units away is not.
    /// </summary>
    public void Damage(Vector3 pos, float radius, Player.WeaponType type, Player threatenedPlayer, float damage)
    {
        if (Vector3.Distance(pos, Player.transform.position) < radius && !player.invincible)
        {
            Player.Damage(pos, radius, type, damage);
        }
    }

    public float FloorY(Vector3 pos)
    {
        return floorPos;
    }

    /// <summary>
    /// Strictly below the floor counts; y equal to -5.1 does not.
    /// </summary>
    public bool HitFloor(Vector3 pos)
    {
        return pos.y < floorPos;
    }

    /// <summary>
    /// Lists and counters are created before anything that may use them; managables and sub-systems
    /// are initialised before the preload coroutine starts.
    /// </summary>
    void Awake()
    {
        Shurikens = new List<Shuriken>();
        Ramens = new List<Ramen>();
		Enemies = new List<Enemy> ();
        MaxEnemyNum = 0;
        useGUILayout = false;
        _enemyCount = 0;
        _scoreTracker = new ScoreTracker(this);
        
        player = FindObjectOfType(typeof(Player)) as Player;
        spawnPoints = FindObjectsOfType(typeof(SpawnPoint)) as SpawnPoint[];
        treasureChestSpawnPoints = FindObjectsOfType(typeof(TreasureChestSpawnPoint)) as TreasureChestSpawnPoint[];

        // Guarantees a non-null array, so later loops over spawnPoints need no check.
        if (spawnPoints == null)
            spawnPoints = new SpawnPoint[0];

        managableObjects = FindObjectsOfType(typeof(GameManagable)) as GameManagable[];
        foreach (GameManagable mObject in managableObjects)
        {
            mObject.Init(this);
        }
        achievements = Achievements.Instance;

        shadowRenderer.Init(this);
        scoreCombo.Init(this);

        gameFlow.Init(this, timeline);
        inGameHud.Init(this);
        
        // Seeds from the last 8 digits of the current tick count, e.g. ticks ending in 56789012
        // give seed 56789012; 8 digits never exceed int.MaxValue.
        string tickStr = DateTime.Now.Ticks.ToString();
        UnityEngine.Random.seed = int.Parse(tickStr.Substring(tickStr.Length - 8, 8));

        // Once preloading is done the session is loaded; tutorials set up the timeline and player
        // directly, and other levels hand control to GameFlow through its Restart trigger.
        StartCoroutine(Preload(() =>
        {
            UserSession.Instance.Load();
            if (timeline.levelDefinition.isTutorial)
            {
                timeline.Init(this, true);
                InitPlayer();
            }
            else
            {
                gameFlow.StateMachine.Fire(global::GameFlow.Trigger.Restart);
            }
            if (onPreloaded != null)
            {
                onPreloaded();
            }
                
        }));
    }

    private IEnumerator Preload(Action onDone)
    {
        ClickBlocker.Instance.ShowBlocker(transform, "Get Ready...");
        Achievements.Instance.ToString();
        ConfirmPanel.Instance.Hide();
        UIAchievements.Instance.Preload();

        UnityEngine.Object[] preloaders = FindObjectsOfType(typeof(PreloadObject));
        // A second camera at depth -1 renders before the default-depth main camera and clears only
        // depth, so preloaded objects get drawn without taking over the screen.
        GameObject camGO = new GameObject("Preloader Camera");
        Camera preloadCamera = camGO.AddComponent<Camera>();
        preloadCamera.depth = -1;
        preloadCamera.clearFlags = CameraClearFlags.Depth;
        preloadCamera.transform.position = new Vector3(10000, 0, 0);
        // Preloaded objects are placed 999 units in front of the preload camera, far from the play
        // area.
        Vector3 offsetPos = camGO.transform.position + new Vector3(0, 0, 999);
        float oldVolume = AudioListener.volume;
        // Muted so sounds from preloaded objects are not heard; the old volume is restored after
        // every preloader is done.
        AudioListener.volume = 0;

        foreach (PreloadObject preload in preloaders)
        {
            List<UnityEngine.Object> allObjs = new List<UnityEngine.Object>();
            preload.Preload(offsetPos, allObjs, null);
            
            foreach (UnityEngine.Object item in allObjs)
            {
                GameObject go = item as GameObject;
                if (go != null)
                {
                    // Zero scale, disabled audio and disabled colliders keep each instance from
                    // being seen, heard or hit while it exists.
                    go.transform.position = offsetPos;
                    go.transform.localScale = Vector3.zero;
                    if (go.audio != null)
                        go.audio.enabled = false;
                    if (go.collider != null)
                        go.collider.enabled = false;
                }
            }

            // Waiting one frame lets the instances be rendered once; then they are destroyed,
            // whether the list held a Component or a GameObject.
            yield return new WaitForEndOfFrame();
            foreach (UnityEngine.Object item in allObjs)
            {
                Component comp = item as Component;
                if (comp != null)
                {
                    Destroy(comp.gameObject);
                }

                GameObject go = item as GameObject;
                if (go != null)
                {
                    Destroy(go);
                }
            }
        }
        AudioListener.volume = oldVolume;

        // preload invincibility shader so that when first time invincibility is activated there won't be a spike
        // in performance on iOS
        GameObject shaderPreloaderGO = GameObject.CreatePrimitive(PrimitiveType.Cube);
        shaderPreloaderGO.transform.position = offsetPos;
        shaderPreloaderGO.renderer.material.shader = Shader.Find("Custom/Invincible");
        yield return new WaitForEndOfFrame();
        shaderPreloaderGO.renderer.material.shader = Shader.Find("Custom/Vertex Hemispherical Shaded Rage");
        yield return new WaitForEndOfFrame();
        // Reading renderer.material makes a per-renderer material instance, which is destroyed
        // explicitly alongside the cube.
        Destroy(shaderPreloaderGO.renderer.material);
        Destroy(shaderPreloaderGO);

        Destroy(preloadCamera.gameObject);
        // onDone runs only after the blocker has finished hiding.
        ClickBlocker.Instance.HideBlocker(() =>
        {
            onDone();
        });
    }

    /// <summary>
    /// Every 0.1 s adds bonusMultiplier times scoreMultiply, e.g. 2 × 1 gives 20 points per second.
    /// </summary>
    IEnumerator UpdateTimeScore()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.1F);
            _scoreTracker.Score += 1 * scoreCombo.Multiplier.bonusMultiplier * global::ScoreTracker.scoreMultiply;
        }
    }

    /// <summary>
    /// Polls the timeline every frame so enemy spawning follows the current level parameter.
    /// </summary>
    IEnumerator UpdateGameplay()
    {
        while (true)
        {
            enemyGenerateRate = timeline.GetCurrentLevelParameter().enemyGenerateRate;
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Each frame updates the HUD, destroys shurikens outside the bounds and culls at most one
    /// enemy.
    /// </summary>
    IEnumerator UpdateWorld()
    {
        while (true)
        {
            inGameHud.UpdateScore(_scoreTracker.Score);
            inGameHud.UpdateCoins();

            foreach (Shuriken shuriken in Shurikens)
            {
                if (shuriken == null)
                    continue;

                if (!levelSettings.shurikenBounds.Contains(shuriken.transform.position))
                {
                    shuriken.Destroy();
                }
            }

            // Drops entries that compare equal to null, as destroyed Unity objects do.
            Shurikens.RemoveAll(delegate(Shuriken shuriken) { return shuriken == null; });

            // destroy hiding far enemy
            bool allEnemiesInvisible = true;
            foreach(Enemy enemy in Enemies)
            {
                if (enemy.IsVisible)
                {
                    allEnemiesInvisible = false;
                    break;
                }
            }

            // Only when no enemy is visible, the player is not in the Special state and at least
            // one enemy exists is the enemy farthest from the player destroyed.
            if (allEnemiesInvisible && !player.StateMachine.IsInState(Player.State.Special) && Enemies.Count > 0)
            {
                // Starting at float.MinValue makes the first enemy the initial candidate.
                float maxDistance = float.MinValue;
                int farthestIndex = 0;
                for (int i = 0; i < Enemies.Count; i++)
                {
                    float distance = Vector3.Distance(Enemies[i].cachedTransform.position, player.cachedTransform.position);
                    if (distance > maxDistance)
                    {
                        maxDistance = distance;
                        farthestIndex = i;
                    }
                }

                Enemies[farthestIndex].DestroyEnemy(false);
            }

            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Picks the prefab from spawnData's own types when speificType is set, otherwise from the
    /// timeline, then registers the new enemy in Enemies and the counters.
    /// </summary>
    public GameObject SpawnAEnemy(Vector3 position, SpawnPoint.SpawnData spawnData, Action<Enemy> destroyAction)
    {
        GameObject enemyPrefab = null;
        if (spawnData.speificType)
        {
            // The integer Random.Range excludes its maximum, so the index lies in [0, Length); an
            // empty enemyTypes array gives index 0 and the lookup fails.
            enemyPrefab = aoManager.GetEnemyPrefab(spawnData.enemyTypes[UnityEngine.Random.Range(0, spawnData.enemyTypes.Length)]);
        }
        else
        {
            enemyPrefab = ChooseEnemyPrefab();
        }
        GameObject newEnemy = UnityEngine.Object.Instantiate(enemyPrefab, position, Quaternion.identity) as GameObject;

        newEnemy.hideFlags = HideFlags.HideInHierarchy;

        Enemy enemyScript = newEnemy.GetComponent<Enemy>();

        // Hanging spawns get the rope animations, which are set before Init runs.
        if (spawnData.isHang)
        {
            enemyScript.attackAnimation = "rope attack";
            enemyScript.attackAnimationIdle = "rope idle";
            enemyScript.hitAnimation = "rope hit";
        }

        enemyScript.Init(this, spawnData, destroyAction);
		_generatedEnemyTypes.Add (enemyScript.enemyType);
        enemyScript.enemyIndex = _enemyGenerateIndex++;

        // Scaled after Init, e.g. a weaponSpeed of 10 with modifier 1.5 becomes 15.
        enemyScript.weaponSpeed = enemyScript.weaponSpeed * spawnData.weaponSpeedModify;

		Enemies.Add (enemyScript);
        _enemyCount++;
        GameplayEventRecorder.Instance.AddEvent(GameplayEventRecorder.EventType.EnemySpawned, enemyScript.enemyType);

        return newEnemy;
    }

    /// <summary>
    /// Spawns the coins.
    /// </summary>
    /// <param name="amount">Amount.</param>
    /// <param name="position">Position.</param>
    /// <param name="spawnMethod">How the coins are spawned.</param>
    public void SpawnCoins(int amount, Vector3 position, Coin.CoinSpawnMethod spawnMethod)
    {
        // Splits 180° into amount equal sectors and gives coin i a random yaw inside its own
        // sector, shifted by -90° so the fan spans -90° to 90° around +z. With 3 coins, each
        // sector is 60° and the second coin gets -30° to 30°.
        Vector3 initForceDir = new Vector3(0, 0, 30);
        float eachAngle = 180.0f / amount;

        for (int i = 0; i < amount; i++)
        {
            Coin newCoin;
            newCoin = UnityEngine.Object.Instantiate(aoManager.CoinPrefab, position, Quaternion.identity) as Coin;

            Vector3 randomVector3 = Quaternion.AngleAxis(UnityEngine.Random.Range(i * eachAngle, (i + 1) * eachAngle) - 90, Vector3.up) * initForceDir;
            // Integer overload, so the upward component is a whole number from 50 to 99.
            randomVector3.y = UnityEngine.Random.Range(50, 100);
            newCoin.Init(this, null, randomVector3, spawnMethod);
        }
        // The event is recorded even when amount is 0 or less and the loop makes no coins.
        GameplayEventRecorder.Instance.AddEvent(GameplayEventRecorder.EventType.GetCoin, amount);
    }

    /// <summary>
    /// Each frame walks the spawn points and spawns at most one enemy per pass, then shuffles the
    /// points so the next pass checks them in a different order.
    /// </summary>
    IEnumerator SpawnEnemies()
    {
        _lastDeathTime = Time.time;
        while (true)
        {
            foreach (SpawnPoint spawnPoint in spawnPoints)
            {
                if (_enemyCount < this.MaxEnemyNum)
                {
                    // A lastTime of 0 marks a point that has never spawned, so it skips the rate
                    // wait.
                    if (spawnPoint.data.lastTime == 0 || Time.time - spawnPoint.data.lastTime > this.enemyGenerateRate)
                    {
                        if (Time.time - _lastDeathTime > 0.3f)
                        {
                            Vector3 directionPlayer = spawnPoint.transform.position - this.Player.transform.position;

                            // An angle over 120° between the point's direction and the player's
                            // forward means the point is behind the player.
                            if (!HasEnemyInSpawnPoint(spawnPoint) && Vector3.Angle(directionPlayer, (this.Player.transform.forward)) > 120.0f)
                            {
                                // The callback is passed to the enemy as its destroyAction; it
                                // resets _lastDeathTime, delaying the next spawn by 0.3 s.
                                SpawnAEnemy(spawnPoint.transform.position, spawnPoint.data, (enemy) =>
                                {
                                    _lastDeathTime = Time.time;
                                });
                                spawnPoint.data.lastTime = Time.time;
                                _lastDeathTime = Time.time;

                                // After a spawn, waits 1 to 2 s and leaves the foreach, ending
                                // this pass.
                                yield return new WaitForSeconds(UnityEngine.Random.Range(1.0f, 2.0f));
                                break;
                            }
                        }
                    }
                }
            }

            spawnPoints = GameUtil.RandomizeArray<SpawnPoint>(spawnPoints);

            yield return null;
        }
    }

    /// <summary>
    /// Removes the first enemy found within 1 unit of the position; if none is that close, nothing
    /// changes.
    /// </summary>
    public void RemoveEnemy(Vector3 enemyPosition)
    {
        Enemy removeEnemy = null;
        foreach (Enemy enemy in Enemies)
        {
            if (enemy != null && Vector3.Distance(enemy.transform.position, enemyPosition) < 1.0f)
            {
                removeEnemy = enemy;
                break;
            }
        }

        if (removeEnemy != null)
        {
            _enemyCount--;
            Enemies.Remove(removeEnemy);
            Destroy(removeEnemy.gameObject);
        }
    }

    protected bool HasEnemyInSpawnPoint(SpawnPoint spawnPoint)
    {
        foreach (Enemy enemy in Enemies)
        {
            if (Vector3.Distance(enemy.transform.position, spawnPoint.transform.position) < minGapBetweenEnemies)
                return true;
        }

        foreach(TreasureChestSpawnPoint treasureChestSpawnPoint in treasureChestSpawnPoints)
        {
            if (treasureChestSpawnPoint.Occupied && (Vector3.Distance(treasureChestSpawnPoint.transform.position, spawnPoint.transform.position) < minGapBetweenEnemies))
                return true;
        }

        return false;
    }

    public GameObject ChooseEnemyPrefab()
    {
        Enemy.EnemyType enemyType = timeline.GetCurrentLevelParameter().GetRandomEnemyType();
        return aoManager.GetEnemyPrefab(enemyType);
    }

    /// <summary>
    /// Keeps points within 60° of the player's backward direction, measured on the horizontal
    /// plane, sorted nearest first by full 3D distance.
    /// </summary>
    public List<SpawnPoint> GetNearestSpawnPointsList()
    {
        List<SpawnPoint> returnList = new List<SpawnPoint>();
        foreach (SpawnPoint spawnPoint in spawnPoints)
        {
            Vector3 directionPlayer = spawnPoint.transform.position - this.Player.transform.position;
            directionPlayer.y = 0.0f;

            float angle = Vector3.Angle(-this.Player.transform.forward, directionPlayer);

            if (angle < 60.0f)
                returnList.Add(spawnPoint);
        }

        returnList.Sort(delegate(SpawnPoint lhs, SpawnPoint rhs)
        {
            return Vector3.Distance(lhs.transform.position, this.Player.transform.position).CompareTo(Vector3.Distance(rhs.transform.position, this.Player.transform.position));
        });

        return returnList;
    }

    public void InitPlayer()
    {
        Player.Init(this);
    }

    /// <summary>
    /// Sorts a copy of Enemies by distance to the attacker, which, being in the list at distance 0,
    /// comes first and is dropped. With five enemies and maxSyncAttackEnemy 2, the two nearest
    /// others are notified.
    /// </summary>
    public void OnEnemyAttack(Enemy attackEnemy)
    {
        List<Enemy> nearestEnemy = new List<Enemy>(Enemies);

        nearestEnemy.Sort(delegate(Enemy x, Enemy y)
        {
            return Vector3.Distance(attackEnemy.transform.position, x.transform.position).CompareTo(Vector3.Distance(attackEnemy.transform.position, y.transform.position));
        });

        // the first one is itself. remove it
        if (nearestEnemy.Count > 0)
            nearestEnemy.RemoveAt(0);

        int maxIndex = Mathf.Min(maxSyncAttackEnemy, nearestEnemy.Count);
        for (int i = 0; i < maxIndex; i++)
            nearestEnemy[i].OnTeamMateAttack();
    }


    /// <summary>
    /// Each sub-system is skipped if unassigned; then the update coroutines start, managables
    /// begin, combo, HUD actions and the event recorder are reset, and an ad is cached for the
    /// level's end.
    /// </summary>
    public void OnGameStart()
    {
        if (timeline != null)
        {
            timeline.Init(this);
        }

        if (spawnPoints != null)
        {
            StartCoroutine(SpawnEnemies());
        }

        if (soundManager != null)
        {
            soundManager.enabled = true;
        }

        if (_hint != null)
        {
            _hint.Init();
        }
        

        StartCoroutine(UpdateWorld());
        StartCoroutine(UpdateTimeScore());
        StartCoroutine(UpdateGameplay());

        _enemyGenerateIndex = 0;
        foreach (GameManagable manageObject in managableObjects)
        {
            manageObject.Begin();
        }

        this.scoreCombo.ResetCombo();
        this.inGameHud.ResetHudActions();
        GameplayEventRecorder.Instance.Reset();

        CacheAd();
    }

    /// <summary>
    /// Restores normal time scale before reloading the currently loaded scene.
    /// </summary>
    public void RestartCurrentLevel()
    {
        Time.timeScale = 1.0F;
        inGameHud.SceneLoader.LoadLevel(Application.loadedLevelName);
    }

    /// <summary>
    /// Records the quit scene for the preloader, starts loading it, then shows a cached
    /// interstitial.
    /// </summary>
    public void QuitCurrentLevel()
    {
        Time.timeScale = 1.0F;
        PreloaderController.sceneToLoad = quitScene;
        inGameHud.SceneLoader.LoadLevel(quitScene);
        ShowAd();
    }

	/// <summary>
	/// Each shuriken's destroy routine runs as a coroutine on this manager; from OnGameFinish they
	/// start after EndGame's StopAllCoroutines, so they are not stopped by it.
	/// </summary>
	public void ClearShurikens()
	{
        foreach (Shuriken s in Shurikens)
        {
            if (s != null)
            {
                StartCoroutine(s.Destroy(0));
            }
        }
	}

    /// <summary>
    /// Only acts when the app is pausing during PreGame or InGame, with no confirm panel open and
    /// the player not disabled; it then toggles the pause and shows the pause menu.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            if (gameFlow.StateMachine.IsInState(global::GameFlow.States.PreGame) || gameFlow.StateMachine.IsInState(global::GameFlow.States.InGame))
            {
                if (!ConfirmPanel.Instance.IsActive && !player.StateMachine.IsInState(global::Player.State.Disabled))
                {
                    GameFlow.SwitchPause();

                    InGameHUD.pauseMenu.Show();
                }
            }
        }
    }

    /// <summary>
    /// Unloads unused assets and saves the user session when the manager is destroyed.
    /// </summary>
    void OnDestroy()
    {
        Resources.UnloadUnusedAssets();
        UserSession.Instance.Save();
    }

    public void AddBonusItem(BonusItem bonusItem)
    {
        _bonusItems.Add(bonusItem);
    }

    public void RemoveBonusItem(BonusItem bonusItem)
    {
        _bonusItems.Remove(bonusItem);
    }

    /// <summary>
    /// Destroys each tracked bonus item's game object, logs a warning for missing ones, then
    /// empties the list.
    /// </summary>
    public void RemoveAllBonus()
    {
        if (_bonusItems == null)
        {
            Debug.LogWarning("Bonus items are null");
        }

        foreach (BonusItem bonusItem in _bonusItems)
        {
            if (bonusItem != null && bonusItem.gameObject != null)
            {
                Destroy(bonusItem.gameObject);
            }
            else
            {
                Debug.LogWarning("Trying to remove NULL bonus item");
            }
        }
        _bonusItems.Clear();
    }

    /// <summary>
    /// Skipped once ads are purchased; survival levels cache the chaos-level interstitial, and
    /// other levels cache the story one only when showAd is set, each only if not already cached.
    /// </summary>
    public void CacheAd()
    {
        if (!UserSession.Instance.GameState.adPurchased)
        {
            if (timeline.levelDefinition.gameType == LevelDefinition.GameType.Survival)
            {
                if (!ChartBoostService.HasInterstitialCached(ChartBoostService.InterstitialLocation.FinishChaosLevel))
                {
                    ChartBoostService.CacheInterstitial(ChartBoostService.InterstitialLocation.FinishChaosLevel);
                }
            }
            else if (timeline.levelDefinition.showAd)
            {
                if (!ChartBoostService.HasInterstitialCached(ChartBoostService.InterstitialLocation.FinishStoryLevel)){
                    ChartBoostService.CacheInterstitial(ChartBoostService.InterstitialLocation.FinishStoryLevel);
                }
            }
        }
    }

    /// <summary>
    /// Mirrors CacheAd's branches but shows the interstitial only if it is already cached, so
    /// nothing is shown without a prior cache.
    /// </summary>
    public void ShowAd()
    {
        if (!UserSession.Instance.GameState.adPurchased)
        {
            if (timeline.levelDefinition.gameType == LevelDefinition.GameType.Survival)
            {
                if (ChartBoostService.HasInterstitialCached(ChartBoostService.InterstitialLocation.FinishChaosLevel))
                {
                    ChartBoostService.ShowInterstitial(ChartBoostService.InterstitialLocation.FinishChaosLevel);
                }
            }
            else if (timeline.levelDefinition.showAd)
            {
                if (ChartBoostService.HasInterstitialCached(ChartBoostService.InterstitialLocation.FinishStoryLevel))
                {
                    ChartBoostService.ShowInterstitial(ChartBoostService.InterstitialLocation.FinishStoryLevel);
                }
            }
        }
    }
}
