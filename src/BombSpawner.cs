/*
 * Spawns parasailing bombers that fly past the player and drop bombs. BombSpawner keeps a fixed
 * set of bomb slots sized from the level definition. Each frame its Run coroutine enables as many
 * slots as the timeline's current airBombCount and, when a slot's random timer expires, picks a
 * drop point beside the player and creates a ParasailingNinja. The ninja tweens from its spawn
 * point to the drop point, creates the spawner's bomb prefab there, then tweens on to an exit
 * point and destroys itself. The shared delay, set from the timeline's airBombRate, sets the spawn
 * timing, and a delay of zero disables every slot.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One bomber's flight; StartDropBomb must be called after instantiation, since it stores the
/// spawner and starts the flight coroutine.
/// </summary>
public class ParasailingNinja : MonoBehaviour
{
    [SerializeField]
    private float frontDistance = 15.0f;

    [SerializeField]
    private float behindDistance = 19.0f;

    [SerializeField]
    private float frontHeight = 27.0f;

    [SerializeField]
    private float backHeight = 3.0f;

    [SerializeField]
    private float dropAnimdistance = 0.5f;

    [SerializeField]
    private float speed = 15.0f;

    [SerializeField]
    private Animation dropAnim;

    [SerializeField]
    private string dropAnimName = String.Empty;

    private Vector3 _dropPosition = new Vector3();

    private Vector3 _spawnPosition = new Vector3();

    private Vector3 _destroyPosition = new Vector3();

    private List<Bomb> _spawnedBombs = new List<Bomb>();

    private bool _inFlying = false;

    private Vector3 _startPosition;

    private Vector3 _stopPosition;

    private BombSpawner _spawner;

    /// <summary>
    /// The spawn point lies frontDistance back along playerForward at height frontHeight, and the
    /// exit point lies behindDistance past the drop point at height backHeight. The animation
    /// starts at speed 0, so it holds its first frame until the ninja nears the drop point.
    /// </summary>
    public void StartDropBomb(BombSpawner spawner, Vector3 dropPosition, Vector3 playerForward)
    {
        _spawner = spawner;
        _dropPosition = dropPosition;
        _spawnPosition = dropPosition - playerForward * frontDistance;
        _spawnPosition.y = frontHeight;

        _destroyPosition = dropPosition + playerForward * behindDistance;
        _destroyPosition.y = backHeight;

        dropAnim.Play(dropAnimName);
        dropAnim[dropAnimName].normalizedSpeed = 0.0f;

        StartCoroutine(ParasailingDrop());
    }

    /// <summary>
    /// Stops the flight and destroys the bombs this ninja created.
    /// </summary>
    public void CleanUp()
    {
        StopAllCoroutines();

        foreach (Bomb bomb in _spawnedBombs)
        {
            Destroy(bomb.gameObject);
        }
    }
    
    /// <summary>
    /// Each leg's duration is its horizontal distance setting divided by speed, e.g. 15 / 15 = 1 s
    /// in and 19 / 15 ≈ 1.27 s out. Only the tween's completion callback clears _inFlying, so each
    /// wait loop ends when its leg finishes.
    /// </summary>
    protected IEnumerator ParasailingDrop()
    {
        _inFlying = true;
        _startPosition = _spawnPosition;
        _stopPosition = _dropPosition;
        float time = frontDistance / speed;
        transform.position = _startPosition;
        Go.to(transform, time, new GoTweenConfig().position(_stopPosition, false).onComplete(CompleteCallback));

        bool animPlayed = false;
        while (_inFlying)
        {
            // Height is ignored here, so the animation starts once the ninja is within
            // dropAnimdistance of the drop point in plan view, and it starts only once.
            Vector3 distance = _dropPosition - transform.position;
            distance.y = 0.0f;
            if (distance.magnitude < dropAnimdistance && !animPlayed)
            {
                dropAnim.Play(dropAnimName);
                dropAnim[dropAnimName].normalizedSpeed = 1.0f;
                animPlayed = true;
            }
            yield return new WaitForEndOfFrame();
        }

        // Drop
        Bomb bombInstance = Instantiate(_spawner.BombPrefab, transform.position, Quaternion.identity) as Bomb;
        // Hidden from the hierarchy view; Init gives it the spawner's game manager.
        bombInstance.gameObject.hideFlags = HideFlags.HideInHierarchy;
        bombInstance.Init(_spawner.GameManager);
        _spawnedBombs.Add(bombInstance);

        _inFlying = true;
        _startPosition = _dropPosition;
        _stopPosition = _destroyPosition;
        time = behindDistance / speed;
        
        transform.position = _startPosition;
        Go.to(transform, time, new GoTweenConfig().position(_stopPosition, false).onComplete(CompleteCallback));

        while (_inFlying)
        {
            yield return new WaitForEndOfFrame();
        }

        // The ninja destroys itself once the second leg completes.
        Destroy(gameObject);
        yield return null;
    }

    private void CompleteCallback(AbstractGoTween tween)
        {
        _inFlying = false;
    }
}

public class BombSpawner : GameManagable
{
    /// <summary>
    /// Timer for one slot: it fires when active and more than delay seconds have passed since
    /// timeLastActiveTime.
    /// </summary>
    public class BombInfo
    {
        public float timeLastActiveTime;
        public float delay;
        public bool active;
    }

    [SerializeField]
    private ParasailingNinja parasailingNinjaPrefab;

    [SerializeField]
    private Bomb bombPrefab;

    [SerializeField]
    private float dropHeightMin = 20.0f;

    [SerializeField]
    private float dropHeightMax = 30.0f;

    [SerializeField]
    private float dropPlayerRadius = 40.0f;

    private Area _bombArea = new Area();

    private List<BombInfo> _bombInfos = new List<BombInfo>();

    private List<ParasailingNinja> _spawnedNinjas = new List<ParasailingNinja>();

    public Bomb BombPrefab
    {
        get
        {
            return bombPrefab;
        }
    }

    #region GameManagable implementation

	public override void Preload(Vector3 preloadPos, List<UnityEngine.Object> objs, List<AudioSource> sounds)
    {
        objs.Add(Instantiate(bombPrefab, preloadPos, Quaternion.identity));
        objs.Add(Instantiate(parasailingNinjaPrefab, preloadPos, Quaternion.identity));
    }

    /// <summary>
    /// Creates one inactive slot per GetMaxBomb, so an airBombCount above that value has no further
    /// effect.
    /// </summary>
    public override void Init(GameManager gameManager)
    {
	    base.Init(gameManager);

        int maxBomb = _gameManager.Timeline.levelDefinition.GetMaxBomb();
        for (int ibomb = 0; ibomb < maxBomb; ibomb++)
        {
            BombInfo bombInfo = new BombInfo();
            bombInfo.active = false;

            _bombInfos.Add(bombInfo);
        }

	    Transform playerTrans = _gameManager.Player.transform;
	    float stageWidth = _gameManager.LevelSettings.stageBounds.bounds.size.x;

	    _bombArea = new Area();
	    _bombArea.bounds = new Bounds(playerTrans.position, playerTrans.TransformDirection(new Vector3(stageWidth, 100, 2)));
    }

    /// <summary>
    /// Example: airBombRate 4 with a multiplier of 1.5 gives delay 6, so each slot waits 6 to 12
    /// seconds between bombers.
    /// </summary>
    public override void ProcessEventTimeline(LevelDefinition.LevelParameters parameters, float timeMultiplier)
    {
        delay = parameters.airBombRate * timeMultiplier;
    }
    
    public override void Begin()
    {
        StartCoroutine(Run());
    }

    /// <summary>
    /// The null check skips ninjas that already destroyed themselves after their flight.
    /// </summary>
    public override void CleanUp()
    {
        base.CleanUp();
        StopAllCoroutines();

        foreach (ParasailingNinja ninja in _spawnedNinjas)
        {
            if (ninja != null)
            {
                ninja.CleanUp();
            Destroy(ninja.gameObject);
        }
        }
        _spawnedNinjas.Clear();
    }

    #endregion

    private IEnumerator Run()
    {
        while (true)
        {
            // Update active state
            int currentBombCount = _gameManager.Timeline.GetCurrentLevelParameter().airBombCount;
            // Slots below the current count become active and get a fresh timer only when they
            // switch on; the rest switch off, and a zero delay switches off all of them.
            for (int iBombIndex = 0; iBombIndex < _bombInfos.Count; iBombIndex++)
            {
                BombInfo bombInfo = _bombInfos[iBombIndex];
                if (delay == 0.0f)
                {
                    bombInfo.active = false;
                }
                else if (iBombIndex < currentBombCount)
                {
                    if (!bombInfo.active)
                    {
                        bombInfo.active = true;
                        bombInfo.timeLastActiveTime = Time.time;
                        bombInfo.delay = UnityEngine.Random.Range(delay, delay * 2);
                    }
                }
                else
                {
                    bombInfo.active = false;
                }
            }

            // Update
            Player controlledPlayer = _gameManager.Player;
            Transform playerTrans = controlledPlayer.transform;
            for (int iBombIndex = 0; iBombIndex < _bombInfos.Count; iBombIndex++)
            {
                BombInfo bombInfo = _bombInfos[iBombIndex];
                if (bombInfo.active && Time.time - bombInfo.timeLastActiveTime > bombInfo.delay)
                {
                    // The lateral position is a random point between offsets to the player's left
                    // and right, each capped by dropPlayerRadius and by the player's distance to
                    // that stage bound: with a radius of 40 and 10 left to the bound, the left
                    // offset is 10.
                    Vector3 leftPosition = playerTrans.position - playerTrans.right * Mathf.Min(dropPlayerRadius, controlledPlayer.LeftDistanceToBound);
                    Vector3 rightPosition = playerTrans.position + playerTrans.right * Mathf.Min(dropPlayerRadius, controlledPlayer.RightDistanceToBound);
                    Vector3 alignPosition = Vector3.Lerp(leftPosition, rightPosition, UnityEngine.Random.Range(0.0f, 1.0f));
                    // The height above that point is drawn at random from the two drop height
                    // settings.
                    Vector3 dropPos = (alignPosition + UnityEngine.Random.Range(dropHeightMax, dropHeightMin) * Vector3.up);
                    
                    ParasailingNinja parasailingNinja = Instantiate(parasailingNinjaPrefab) as ParasailingNinja;
                    parasailingNinja.transform.forward = controlledPlayer.transform.forward;
                    parasailingNinja.StartDropBomb(this, dropPos, controlledPlayer.transform.forward);
                    _spawnedNinjas.Add(parasailingNinja);

                    // Restarts this slot's timer with a new random wait between delay and twice
                    // delay.
                    bombInfo.timeLastActiveTime = Time.time;
                    bombInfo.delay = UnityEngine.Random.Range(delay, delay * 2);
                }

                
            }

            yield return new WaitForEndOfFrame();
        }
    }
}
