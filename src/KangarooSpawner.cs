/*
 * Keeps a pool of kangaroos, one slot per level maximum, and restarts them on randomized timers.
 * The level timeline sets the base delay and how many slots are used. Each frame Run updates which
 * slots are active. It then calls KangarooMove on any active slot whose delay has passed since
 * timeLastActiveTime, which the kangaroo keeps fresh while on stage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class KangarooSpawner : GameManagable
{
    [SerializeField]
    private Kangaroo kangarooPrefab;
    [SerializeField]
    private int count;

    [SerializeField]
    private Vector3 startPosition = Vector3.zero;
    [SerializeField]
    private Vector3 endPosition = Vector3.zero;

    private List<KangarooInfo> _kangarooInfos = new List<KangarooInfo>();

    public class KangarooInfo
    {
        public Kangaroo kangarooInstance;
        public float timeLastActiveTime;
        public float delay;
        public bool active;
    }

    public override void Preload(Vector3 preloadPos, List<Object> objs, List<AudioSource> sounds)
    {
        objs.Add(Instantiate(kangarooPrefab, preloadPos, Quaternion.identity) as Kangaroo);
    }

    public override void ProcessEventTimeline(LevelDefinition.LevelParameters parameters, float timeMultiplier)
    {
        // A rate of 2 with a multiplier of 1.5 gives a base delay of 3, so each slot waits 3 to 6
        // seconds between runs.
        delay = parameters.kangarooRate * timeMultiplier;
        count = parameters.kangarooCount;
    }

    public override void Begin()
    {
        StartCoroutine(Run());
    }

    public IEnumerator Run()
    {
        while (true)
        {
            int currentKangarooCount = count;
            for (int iKangarooIndex = 0; iKangarooIndex < _kangarooInfos.Count; iKangarooIndex++)
            {
                KangarooInfo kangarooInfo = _kangarooInfos[iKangarooIndex];
                // Zero delay turns every slot off; otherwise the first count slots are active and
                // the rest are not, and a count above the pool size activates all.
                if (delay == 0)
                {
                    kangarooInfo.active = false;
                }
                else if (iKangarooIndex < currentKangarooCount)
                {
                    if (!kangarooInfo.active)
                    {
                        kangarooInfo.active = true;
                        kangarooInfo.timeLastActiveTime = Time.time;
                        // Only a slot that just became active draws a fresh timer, so slots
                        // already on keep their countdown.
                        kangarooInfo.delay = Random.Range(delay, delay * 2);
                    }
                }
                else
                {
                    kangarooInfo.active = false;
                }
            }

            for (int iKangarooIndex = 0; iKangarooIndex < _kangarooInfos.Count; iKangarooIndex++)
            {
                KangarooInfo kangarooInfo = _kangarooInfos[iKangarooIndex];
                if (kangarooInfo.active)
                {
                    if (Time.time - kangarooInfo.timeLastActiveTime > kangarooInfo.delay)
                    {
                        // Equal chance of running the line in either direction.
                        bool switchPos = Random.Range(0.0f, 1.0f) > 0.5f ? true : false;
                        kangarooInfo.kangarooInstance.startPosition = switchPos ? endPosition : startPosition;
                        kangarooInfo.kangarooInstance.endPosition = switchPos ? startPosition : endPosition;

                        kangarooInfo.kangarooInstance.KangarooMove();

                        kangarooInfo.timeLastActiveTime = Time.time;
                        kangarooInfo.delay = Random.Range(delay, delay * 2);
                    }
                }
            }

            yield return new WaitForEndOfFrame();
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(startPosition, new Vector3(5, 5, 5));

        Gizmos.color = Color.blue;
        Gizmos.DrawWireCube(endPosition, new Vector3(5, 5, 5));
    }

    void Start()
    {
        // The pool is sized by the level maximum; the field count only chooses how many slots are
        // active.
        int count = _gameManager.Timeline.levelDefinition.GetMaxKangaroos();
        for (int i = 0; i < count; i++)
        {
            KangarooInfo info = new KangarooInfo();
            info.kangarooInstance = Instantiate(kangarooPrefab) as Kangaroo;
            info.kangarooInstance.gameManager = _gameManager;
            info.kangarooInstance.info = info;
            info.active = false;
            _kangarooInfos.Add(info);
        }
    }
}
