/*
 * Keeps a pool of snakes, one slot per level maximum, and sends them along the line between
 * startPosition and endPosition on randomized timers. The timeline sets the base delay and the
 * active slot count. Run restarts an active snake once its delay has passed since the snake last
 * stamped its info.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SnakeSpawner : GameManagable
{
    [SerializeField]
    private Snake snakePrefab;
    [SerializeField]
    private int count;

    [SerializeField]
    private Vector3 startPosition = Vector3.zero;
    [SerializeField]
    private Vector3 endPosition = Vector3.zero;

    private List<SnakeInfo> _snakeInfos = new List<SnakeInfo>();

    public class SnakeInfo
    {
        public Snake snakeInstance;
        public float timeLastActiveTime;
        public float delay;
        public bool active;
    }

    public override void Preload(Vector3 preloadPos, List<Object> objs, List<AudioSource> sounds)
    {
        objs.Add(Instantiate(snakePrefab, preloadPos, Quaternion.identity) as Snake);
    }

	public override void ProcessEventTimeline(LevelDefinition.LevelParameters parameters, float timeMultiplier)
    {
		delay = parameters.snakeRate * timeMultiplier;
        count = parameters.snakeCount;
    }

	public override void Begin()
	{
		StartCoroutine(Run());
	}

	public IEnumerator Run()
	{
        while (true)
        {
            int currentSnakeCount = count;
            for (int iSnakeIndex = 0; iSnakeIndex < _snakeInfos.Count; iSnakeIndex++)
            {
                SnakeInfo snakeInfo = _snakeInfos[iSnakeIndex];
                // Zero delay deactivates all slots; otherwise slots below count are active, and
                // newly activated ones draw a delay between the base delay and twice it.
                if (delay == 0)
                {
                    snakeInfo.active = false;
                }
                else if (iSnakeIndex < currentSnakeCount)
                {
                    if (!snakeInfo.active)
                    {
                        snakeInfo.active = true;
                        snakeInfo.timeLastActiveTime = Time.time;
                        snakeInfo.delay = Random.Range(delay, delay * 2);
                    }
                }
                else
                {
                    snakeInfo.active = false;
                }
            }

			for (int iSnakeIndex = 0; iSnakeIndex < _snakeInfos.Count; iSnakeIndex++)
			{
                SnakeInfo snakeInfo = _snakeInfos[iSnakeIndex];
				if (snakeInfo.active)
				{
					// SnakeMove stamps timeLastActiveTime every frame, so this check cannot pass
					// while the snake is still moving.
					if (Time.time - snakeInfo.timeLastActiveTime > snakeInfo.delay)
					{
						bool switchPos = Random.Range(0.0f, 1.0f) > 0.5f ? true : false;
						snakeInfo.snakeInstance.startPosition = switchPos ? endPosition : startPosition;
						snakeInfo.snakeInstance.endPosition = switchPos ? startPosition : endPosition;

						// The coroutine is started on the snake, so it belongs to that snake's
						// MonoBehaviour and keeps running if this spawner's coroutines stop.
						snakeInfo.snakeInstance.StartCoroutine(snakeInfo.snakeInstance.SnakeMove());

                        snakeInfo.timeLastActiveTime = Time.time;
                        snakeInfo.delay = Random.Range(delay, delay * 2);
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
		// This local count sizes the pool from the level maximum; the field count only limits how
		// many slots are active.
		int count = _gameManager.Timeline.levelDefinition.GetMaxSnakes();
        for (int i = 0; i < count; i++)
		{
            SnakeInfo info = new SnakeInfo();
            info.snakeInstance = Instantiate(snakePrefab) as Snake;
            info.snakeInstance.gameManager = _gameManager;
            info.snakeInstance.info = info;
            info.active = false;
			_snakeInfos.Add(info);
		}
    }
}
