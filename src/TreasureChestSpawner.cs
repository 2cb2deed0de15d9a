/*
 * Spawns treasure chests at free spawn points on a repeating timer and turns an opened chest into
 * a bonus item. Begin sets the interval and starts Run only when spawn points exist. Run waits,
 * picks a random unoccupied point, and SpawnTreasureChest drops a chest there and tracks it. The
 * chest's callback untracks it and frees its point three seconds later, and CleanUp destroys every
 * chest still tracked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class TreasureChestSpawner : GameManagable   {

    [SerializeField]
	TreasureChest treasurePrefab;

    /// <summary>
    /// Seconds between spawn attempts, overwritten in Begin.
    /// </summary>
    [SerializeField]
    float chestSpawnElaps = 0;
    [SerializeField]
    float defaultChestSpawnElaps;

    [SerializeField]
    ItemChance[] itemChances;

    [System.Serializable]
    class ItemChance
    {
        public BonusItem.BonusType itemType;
        public float chance;
    }

    List<TreasureChest> _chestInstances = new List<TreasureChest>();
    public List<TreasureChest> Chests { get { return _chestInstances; } }

    public override void Preload(Vector3 preloadPos, List<UnityEngine.Object> objs, List<AudioSource> sounds)
    {
        // Instantiates one chest at preloadPos and hands it to the caller's list.
        objs.Add(Instantiate(treasurePrefab, preloadPos, Quaternion.identity));
    }

    public override void Begin ()
	{
		TreasureChestSpawnPoint[] treasureChestSpawnPoints = _gameManager.TreasureChestSpawnPoints;

        chestSpawnElaps = GameParameters.Instance.inParameters.treasureChestElaps;
        // A zero from the game parameters falls back to the serialized default, so a parameter of
        // 0 with a default of 15 gives 15-second waits.
        if (chestSpawnElaps == 0)
            chestSpawnElaps = defaultChestSpawnElaps;

		if (treasureChestSpawnPoints != null && treasureChestSpawnPoints.Length > 0)
			StartCoroutine (Run ());
	}

    public override void CleanUp()
    {
        base.CleanUp();
        ClearInstances();
    }

    public override void ProcessEventTimeline(LevelDefinition.LevelParameters parameters, float timeMultiplier)
    {

    }

    public override void AddTargets(List<Player.CandidateTarget> candidateTargets)
    {
        // Only chests that are both visible and landed are offered as targets.
        foreach (var chest in _chestInstances)
        if (chest.IsVisible && chest.HasLanded)
        {
            candidateTargets.Add(new Player.CandidateTarget(chest.transform, 0));
        }
    }

    void ClearInstances()
    {
        if (_chestInstances != null)
        {
            foreach (var chest in _chestInstances)
                Destroy(chest.gameObject);

            _chestInstances.Clear();
        }
    }

    IEnumerator Run ()
	{
        ClearInstances();

		// Loops until the coroutine is stopped; a pass with no free point spawns nothing and waits
		// again.
		while (true) {
			yield return new WaitForSeconds(chestSpawnElaps);
            var spawnPoint = ChooseTreasureChestSpawnPosition();
			if (spawnPoint != null) 
				SpawnTreasureChest(spawnPoint);
        }
	}

	float AverageDistanceToEnemy (TreasureChestSpawnPoint spawnPoint)
	{
		float sum = 0;

		for (int i = 0; i < _gameManager.Enemies.Count; ++i)
		{
			// Sums the distance to each enemy and divides by the enemy count to give the mean.
			sum += Vector3.Distance(spawnPoint.transform.position, _gameManager.Enemies[i].cachedTransform.position);
		}

		return sum = sum / _gameManager.Enemies.Count;
	}

	TreasureChestSpawnPoint ChooseTreasureChestSpawnPosition ()
	{
        var spawnPoints = _gameManager.TreasureChestSpawnPoints;

        if (spawnPoints == null)
            return null;

        // Shuffling first makes the first unoccupied point a random pick; null comes back when all
        // are occupied.
        spawnPoints = GameUtil.RandomizeArray(spawnPoints);

		for (int i = 0 ; i < spawnPoints.Length; ++i)
		{
			if (spawnPoints[i].Occupied == false)
				return spawnPoints[i];
		}

		return null;
	}
		
	void SpawnTreasureChest (TreasureChestSpawnPoint spawnPoint)
	{
        // Marked occupied before the chest exists so the next Run pass skips this point.
        spawnPoint.Occupied = true;
        Vector3 putativePosition = spawnPoint.transform.position;
        var groundHeight = putativePosition.y;
        // The chest starts 20 units above the point, and the point's height goes to Init as
        // groundHeight.
        TreasureChest chest = Instantiate(treasurePrefab, putativePosition + Vector3.up * 20, spawnPoint.transform.rotation) as TreasureChest;
        chest.Init(_gameManager, (destroyedChest, self) =>
        {
            // A bonus item is drawn and spawned at the chest's position only when self is false.
            if (!self)
            {
                List<BonusItem.BonusType> types = new List<BonusItem.BonusType>();
                List<float> chances = new List<float>();

                itemChances = GameUtil.RandomizeArray(itemChances);

                // Builds parallel type and chance lists so each index pairs a type with its own
                // weight.
                for (var i = 0; i < itemChances.Length; i ++ )
                {
                    if (itemChances[i].itemType == BonusItem.BonusType.SecondChance)
                    {
                        // The second-chance item joins the draw only while the restart count is under
                        // 5.
                        if (GameParameters.Instance.inParameters.numOfRestart < 5)
                        {
                            types.Add(itemChances[i].itemType);
                            chances.Add(itemChances[i].chance);
                        }
                    }
                    else
                    {
                        types.Add(itemChances[i].itemType);
                        chances.Add(itemChances[i].chance);
                    }
                }
                GameplayEventRecorder.Instance.AddEvent(GameplayEventRecorder.EventType.OpenChest, null);
                var type = GameUtil.GetRandomWithProb(types.ToArray(), chances.ToArray());
                BonusItem item = Instantiate(_gameManager.AoMgr.GetBonusItemPrefab(type), destroyedChest.transform.position, Quaternion.identity) as BonusItem;
                item.Init(this._gameManager);
            }


            // In both cases the chest is untracked and its point is freed after a delay.
            StartCoroutine(UnOccupySpawnPoint(spawnPoint));
            _chestInstances.Remove(destroyedChest);
        }, groundHeight);
        _chestInstances.Add(chest);
    }

    IEnumerator UnOccupySpawnPoint(TreasureChestSpawnPoint spawnPoint)
    {
        // Keeps the point blocked for 3 seconds after its chest goes.
        yield return new WaitForSeconds(3);
        spawnPoint.Occupied = false;
    }
}
