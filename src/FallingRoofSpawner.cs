/*
 * Keeps a pool of FallingRoof instances and drops them near the player on randomized timers. Start
 * builds as many roofs as the level can need. Run then loops every frame: it activates the first
 * fallingRoofCount roofs for the current level and deactivates the rest. It then triggers each
 * active, idle roof whose wait has passed. Each wait is a random span from delay to twice delay
 * plus the roof's LifeTime, which covers that roof's whole fall.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FallingRoofSpawner : GameManagable {
	
	[SerializeField] private FallingRoof	fallingRoofPrefab;	
	[SerializeField] private float 				fallingHeight;
	[SerializeField] private float				dropPlayerRadius 	= 20f;

	private List<FallingRoofInfo> _fallingRoofInfos = new List<FallingRoofInfo>();
	

	public override void Preload(Vector3 preloadPos, List<Object> objs, List<AudioSource> sounds)
	{
		objs.Add(Instantiate(fallingRoofPrefab, preloadPos, Quaternion.identity));
	}

	public override void ProcessEventTimeline (LevelDefinition.LevelParameters parameters, float timeMultiplier)
	{
		this.delay = parameters.fallingRoofRate * timeMultiplier;
	}
	
	public override void Begin ()
	{
		StartCoroutine (Run ());
	}
	
	public override void CleanUp ()
	{
		// Stops Run, then destroys every pooled roof.
		base.CleanUp ();

		// Stop all coroutines first and then destroy the object
		base.StopAllCoroutines();
		foreach (FallingRoofInfo fallingRoofInfo in _fallingRoofInfos)
		{
			Destroy(fallingRoofInfo.fallingRoofInstance.gameObject);
		}
	}
	
	private IEnumerator Run ()
	{		
		while (true)
		{
			var currentFallingRoofCount = _gameManager.Timeline.GetCurrentLevelParameter().fallingRoofCount;
			for (int iFallingRoofIndex = 0; iFallingRoofIndex < _fallingRoofInfos.Count; ++iFallingRoofIndex) 
			{
				var fallingRoofInfo = _fallingRoofInfos[iFallingRoofIndex];
				
				// A delay of zero switches every roof off.
				if(this.delay == 0f)
				{
					fallingRoofInfo.active = false;
					continue;
				}
				
				if(iFallingRoofIndex < currentFallingRoofCount)
				{
					if(!fallingRoofInfo.active)
					{
						// A newly activated roof starts its wait now; e.g. delay 3 and LifeTime 4
						// put its first drop 7 to 10 seconds later.
						fallingRoofInfo.active = true;
						fallingRoofInfo.timeLastActiveTime = Time.time;
						fallingRoofInfo.delay = Random.Range (this.delay, this.delay * 2.0f) + fallingRoofInfo.fallingRoofInstance.LifeTime;
					}
				}
				else
				{
					fallingRoofInfo.active = false;
				}
			}
		
			var playerTrans = _gameManager.Player.cachedTransform;
			var playerPos = playerTrans.position;
			// Drop positions are measured at floor height.
			playerPos.y = _gameManager.floorPos;
			
			for (int iFallingRoofIndex = 0; iFallingRoofIndex < this._fallingRoofInfos.Count; ++iFallingRoofIndex) 
			{
				var fallingRoofInfo = this._fallingRoofInfos[iFallingRoofIndex];
				
				if (fallingRoofInfo.active
					&& (Time.time - fallingRoofInfo.timeLastActiveTime > fallingRoofInfo.delay)
					&& !fallingRoofInfo.fallingRoofInstance.animation.isPlaying)
				{ 
					// put the falling roof near by the player position
					var leftPosition = playerPos 
										- playerTrans.right * Mathf.Min (this.dropPlayerRadius, _gameManager.Player.LeftDistanceToBound);
					var rightPosition = playerPos 
										+ playerTrans.right * Mathf.Min (this.dropPlayerRadius, _gameManager.Player.RightDistanceToBound);
					// Each side reaches the smaller of dropPlayerRadius and the player's distance
					// to that bound, e.g. 20 and 8 span 20 units left to 8 right.
					Vector3 fallingPosition = Vector3.Lerp (leftPosition, rightPosition, Random.Range(0f, 1f));  
					// The first roof lands straight on the player instead.
					if(iFallingRoofIndex == 0)
					{
						fallingPosition = new Vector3(playerTrans.position.x, _gameManager.floorPos, playerTrans.position.z);
					}
					
					fallingRoofInfo.fallingRoofInstance.transform.position  
						= fallingPosition + new Vector3 (0, this.fallingHeight, 0);
					fallingRoofInfo.fallingRoofInstance.TrigFalling();
										
					fallingRoofInfo.timeLastActiveTime = Time.time;
					fallingRoofInfo.delay = Random.Range (this.delay, this.delay * 2.0f) 
											+ fallingRoofInfo.fallingRoofInstance.LifeTime;
				}
			}
			
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Per-roof schedule: when it was last activated or triggered, how long to wait from then, and
	/// whether the current level uses it.
	/// </summary>
	private class FallingRoofInfo {
		public FallingRoof fallingRoofInstance;
		public float timeLastActiveTime;
		public float delay;
		public bool active;		
	}		

	private void Start()
	{
		// The pool size is the level's maximum roof count, so Run can activate up to that many.
		int maxFallingRoofs = _gameManager.Timeline.levelDefinition.GetMaxFallingRoofs();
		for(int i = 0; i < maxFallingRoofs; i++)
		{
			var info = new FallingRoofInfo();
			info.fallingRoofInstance = Instantiate(fallingRoofPrefab) as FallingRoof;
			info.fallingRoofInstance.Init(_gameManager);
			info.active = false;
			
			_fallingRoofInfos.Add (info);
		}
	}
}
