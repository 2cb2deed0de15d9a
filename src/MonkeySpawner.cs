/*
 * Runs one shared monkey that appears mid-screen on a timer and throws bananas at the player. Run
 * starts the banana watcher and then starts the throw animation after each delay plus clip length.
 * Throw, called from Monkey.ThrowBanana, creates a banana, records it and flies it along an arc.
 * Meanwhile UpdateBananaInstances expires old bananas and applies hits. The last throw's start and
 * landing points sit in fields that every flying banana reads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MonkeySpawner : GameManagable
{
    [SerializeField]
    private GameObject bananaPrefab;
    [SerializeField]
    private Monkey monkeyPrefab;

    [SerializeField]
    private float bananaDamage = 1.0f;
    [SerializeField]
    private float throwTime = 1.5f;
    [SerializeField]
    private float throwHeight = 50.0f;
    [SerializeField]
    private float bananaOffset = 0.0f;
    [SerializeField]
    private float bananaLastTime = 0.0f;
    [SerializeField]
    private float viewPortYOffset = 0.0f;
    [SerializeField]
    private float viewPortZOffset = 0.0f;

    private Monkey _monkey;

    public class BananaInstanceInfo
    {
        public float spawnTime = 0;
        public GameObject bananaInstance;
        public Bounds spawnBounds = new Bounds();
    }
    private List<BananaInstanceInfo> _bananaInstanceInfos = new List<BananaInstanceInfo>();

    /// <summary>
    /// BananaFly reads these every frame, so a later Throw also changes the path of a banana still
    /// in flight.
    /// </summary>
    private Vector3 _startThrowPosition = Vector3.zero;
    private Vector3 _stopThrowPosition = Vector3.zero;

    public float BananaDamage
    {
        get
        {
            return bananaDamage;
        }
    }

    public override void Preload(Vector3 preloadPos, List<Object> objs, List<AudioSource> sounds)
    {
        objs.Add(Instantiate(bananaPrefab, preloadPos, Quaternion.identity));
        objs.Add(Instantiate(monkeyPrefab, preloadPos, Quaternion.identity));
    }

    public override void ProcessEventTimeline(LevelDefinition.LevelParameters parameters, float timeMultiplier)
    {
        delay = parameters.monkeyRate * timeMultiplier;
    }

    public override void Begin()
    {
        StartCoroutine(Run());
    }

    public override void CleanUp()
    {
        base.CleanUp();
        // Also stops the watcher, throw and flight coroutines started on this spawner.
        StopAllCoroutines();
        if (_monkey != null)
        {
            Destroy(_monkey.gameObject);
        }
        ClearAllBananaInstances();
    }

    public IEnumerator Run()
    {
        ClearAllBananaInstances();
        StartCoroutine(UpdateBananaInstances());

        while (true)
        {
            // A zero delay only idles frame by frame, so a later ProcessEventTimeline can switch
            // throwing back on.
            if (delay == 0)
            {
                yield return new WaitForEndOfFrame();
            }
            else
            {
                // Adding the clip length means the next throw animation starts no sooner than the
                // current one could have finished.
                yield return new WaitForSeconds(delay + _monkey.animation.clip.length);
                StartCoroutine(ThrowBanana());
            }
        }
    }

    public void Throw()
    {
        _startThrowPosition = _monkey.throwHand.position;

        GameObject banana = Instantiate(bananaPrefab) as GameObject;
        Transform playerTransform = _gameManager.Player.cachedTransform;
        // Keeps the hand's sideways position and the player's forward position. With the player at
        // x 10 facing along z, right is +x, and with the hand at x 4 the distance is 6, so the
        // landing point gets x 4 at the player's z.
        float distance = Vector3.Dot(playerTransform.position - _startThrowPosition, playerTransform.right);
        _stopThrowPosition = playerTransform.position - (playerTransform.right * distance) + new Vector3(0, bananaOffset, 0);
        // The landing height is pinned just above the floor.
        _stopThrowPosition.y = _gameManager.floorPos + 0.1f;

        _bananaInstanceInfos.Add(new BananaInstanceInfo
        {
            bananaInstance = banana,
            spawnTime = Time.time
        });

        _monkey.renderBanana.enabled = false;

        StartCoroutine(BananaFly(banana));
    }

    void ClearAllBananaInstances()
    {
        foreach (BananaInstanceInfo info in _bananaInstanceInfos)
        {
            if (info.bananaInstance != null)
            {
                Destroy(info.bananaInstance);
            }
        }
        _bananaInstanceInfos.Clear();
    }

    private IEnumerator UpdateBananaInstances()
    {
        Player player = _gameManager.Player;
        while (true)
        {
            // Remove expired bananas
            foreach (BananaInstanceInfo info in _bananaInstanceInfos)
            {
                // Lifetime counts from the throw, so flight time is part of bananaLastTime.
                if (Time.time - info.spawnTime > bananaLastTime)
                {
                    _gameManager.ParticleManager.CreateEffect(ParticleManager.ParticleType.BananaDisappear,
						info.bananaInstance.transform.position, Quaternion.identity);
                    Destroy(info.bananaInstance);
                    info.bananaInstance = null;
                }
                else
                {
                    _gameManager.ShadowRenderer.SetPosFloor(info.bananaInstance.transform.position);
                }
            }
            // Entries are nulled inside the loops and removed afterward, since a List cannot
            // change while foreach walks it.
            _bananaInstanceInfos.RemoveAll((info) => {
                return info.bananaInstance == null;
            });

            // Detect hit
            Bounds playersBounds = player.collider.bounds;
            foreach (BananaInstanceInfo info in _bananaInstanceInfos)
            {
                if (playersBounds.Intersects(info.bananaInstance.collider.bounds) && !player.invincible)
                {
                    player.Fell(BananaDamage);
                    Destroy(info.bananaInstance);
                    info.bananaInstance = null;
                    // At most one banana hits per frame.
                    break;
                }
            }
            _bananaInstanceInfos.RemoveAll((info) => {
                return info.bananaInstance == null;
            });

            yield return new WaitForEndOfFrame();
        }
    }

    private Vector3 ChooseRandomMonkeyPosition()
    {
        // Viewport x 0.4 to 0.6 is the middle fifth of the screen; viewPortZOffset is the distance
        // in front of the camera in world units.
        float viewPortX = Random.Range(0.4f, 0.6f);
        Vector3 viewPortPosition = new Vector3(viewPortX, viewPortYOffset, viewPortZOffset);
        Vector3 worldPosition = Camera.main.ViewportToWorldPoint(viewPortPosition);

        return worldPosition;
    }

    IEnumerator ThrowBanana()
    {
        _monkey.render.enabled = true;

        _monkey.transform.position = ChooseRandomMonkeyPosition();

        _monkey.animation.Play();
        _monkey.renderBanana.enabled = true;

        while (_monkey.animation.isPlaying)
        {
            yield return new WaitForEndOfFrame();
        }

        _monkey.render.enabled = false;
    }

    IEnumerator BananaFly(GameObject bananaInstance)
    {
        Transform cachedTransform = bananaInstance.transform;
        float currentTime = 0;
        while (currentTime < throwTime)
        {
            currentTime += Time.deltaTime;
            Vector3 newPos = Vector3.Lerp(_startThrowPosition, _stopThrowPosition, currentTime / throwTime);
            // The sine arc is zero at both ends and throwHeight at half time. With throwTime 1.5
            // and height 50, the banana is 50 above the line at 0.75 seconds.
            newPos.y += Mathf.Sin((currentTime / throwTime) * Mathf.PI) * throwHeight;
            // A banana destroyed by a hit or expiry ends the flight early.
            if (bananaInstance != null)
            {
                cachedTransform.position = newPos;
                _gameManager.ShadowRenderer.SetPosFloor(newPos);
            }
            else
            {
                break;
            }
            yield return new WaitForEndOfFrame();
        }
        if (bananaInstance != null)
        {
            bananaInstance.transform.position = _stopThrowPosition;
        }
    }

    void Start()
    {
        _monkey = Instantiate(monkeyPrefab) as Monkey;
        _monkey.render.enabled = false;
        _monkey.monkeySpawner = this;
    }
}
