/*
 * Spawns one bird at a time that crosses the screen, drops spreads of projectiles on the player
 * and then flies off. Begin starts Run, which loops forever, waits for each Fly to finish and then
 * pauses 2 to 10 seconds. Fly steers the bird and starts SpreadAttack, which fans out Attack
 * coroutines. An Attack that hits the player sets the shared _contact flag, which ends Fly early
 * and sends the bird into Escape. Projectiles and hit effects are listed in _goInstances so
 * CleanUp can destroy any still alive.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BirdSpawner : GameManagable {

    [SerializeField] private Bird		birdPrefab;
    [SerializeField] private GameObject	birdPooPrefab;
    [SerializeField] private PooEffect	birdPooEffectPrefab;
    [SerializeField] private float		relativeHeight		= 0.75f;
    [SerializeField] private int		count;
    [SerializeField] private float		flySpeed			= 10f;
    [SerializeField] private float		zPos				= 23f;
    [SerializeField] private float		pooAccleration		= -1f;	

	private List<GameObject> _goInstances = new List<GameObject>();
	public List<GameObject> GoInstances { get { return _goInstances; }}
	
	/// <summary>
	/// Set by the first Attack that hits the player during a pass; Fly's loop stops on it, and Fly
	/// clears it before escaping.
	/// </summary>
	private bool _contact;
	private Bird birdInst;

	/// <summary>
	/// Re-randomized on every read, so LeftPos and RightPos get different heights; e.g.
	/// relativeHeight 0.75 on a 1000-pixel screen gives 650 to 850 pixels.
	/// </summary>
	private float RelativeHeight { get { return Screen.height * Random.Range (relativeHeight - 0.1f, relativeHeight + 0.1f); }}
	private float FlySpeed { get { return Random.Range (flySpeed - 2f, relativeHeight + 2f); }}
	private Vector3 LeftPos { get { return _gameManager.camera.ScreenToWorldPoint (new Vector3 (-Screen.width * 0.5f, RelativeHeight, zPos)); }}
	private Vector3 RightPos { get { return _gameManager.camera.ScreenToWorldPoint (new Vector3 (Screen.width * 1.5f, RelativeHeight, zPos)); }}
	
	
	public override void ProcessEventTimeline (LevelDefinition.LevelParameters parameters, float timeMultiplier)
	{
		delay = parameters.birdRate * timeMultiplier;
		count = parameters.pooCount;
	}

	public override void Preload(Vector3 preloadPos, List<Object> objs, List<AudioSource> sounds)
	{
		objs.Add(Instantiate(birdPrefab, preloadPos, Quaternion.identity));
		objs.Add(Instantiate(birdPooPrefab, preloadPos, Quaternion.identity));
		objs.Add(Instantiate(birdPooEffectPrefab, preloadPos, Quaternion.identity));
	}

	public override void Begin ()
	{
		base.StartCoroutine (Run ());	
	}

	public override void CleanUp ()
	{
		// Stop all coroutines first and then destroy the object
		base.StopAllCoroutines();
		base.StopAllCoroutines();

		if(birdInst != null) Destroy(birdInst.gameObject);

		for(int i = 0; i < _goInstances.Count; i++)
		{
			Destroy(_goInstances[i]);
		}
		_goInstances.Clear();
	}

    public IEnumerator Run()
	{		
		while(true) {
			// count is re-read on every pass, so a timeline change applies from the next bird;
			// waiting on Fly lets each bird finish before the next spawns.
			if(count > 0)
				yield return base.StartCoroutine(Fly());

            yield return new WaitForSeconds(Random.Range(2f, 10f));
		}
	}
    
    private IEnumerator Fly()
    {
		bool goingRight = Random.value > 0.5f ? true : false;

		birdInst = Instantiate(birdPrefab) as Bird;
		birdInst.transform.position = goingRight ? RightPos : LeftPos;
		birdInst.transform.LookAt (goingRight ? LeftPos : RightPos, birdInst.transform.up);
		
		var animComp = birdInst.GetComponentInChildren<Animation>();
		var animState = animComp[animComp.clip.name];

		var transBird = birdInst.transform;
		var transPlayer = _gameManager.Player.cachedTransform;

		float attackTimer = 0f;
		// A pass lasts 5 to 10 seconds of active time, and the integer Range gives a turn distance
		// of 10 to 19 units.
		float activeTimer = Random.Range (5f, 10f);
		float turnDistance = Random.Range (10, 20);
		
		while (activeTimer > 0 && !_contact)
		{
			attackTimer += Time.deltaTime;
			activeTimer += -Time.deltaTime;
		
			Vector3 playerPos = transPlayer.position;
			Vector3 birdPos = transBird.position;
			float xDistance = playerPos.x - birdPos.x;
		
			transBird.Translate(transBird.forward * Time.deltaTime * flySpeed, Space.World);
			transBird.Translate(0, Mathf.Cos(animState.normalizedTime * 5) * Time.timeScale * 0.1f, 0);
		
			if(goingRight)
			{
				if(xDistance < 0 && attackTimer > 2f)
				{
					attackTimer = 0f;
                    StartCoroutine(SpreadAttack(birdInst, 0.2f));
				}	
				
				if(xDistance < -turnDistance) 
				{
					goingRight = false;
                    // Waiting here suspends the loop, so the bird neither moves nor counts down
                    // activeTimer while turning.
                    yield return StartCoroutine(TurnAround(transBird));	
				}
			}
			else
			{
				if(xDistance > 0 && attackTimer > 2f)
				{
					attackTimer = 0f;
                    StartCoroutine(SpreadAttack(birdInst, 0.2f));
				}
				
				if(xDistance > turnDistance) 
				{
					goingRight = true;
					yield return StartCoroutine (TurnAround(transBird));	
				}
			}
			
			yield return null;
		}
		
		_contact = false;
		
		yield return StartCoroutine (Escape(transBird));
    }	
	
	/// <summary>
	/// timer grows three times faster than real time, so the turn takes about a third of a second,
	/// and the final assignment lands exactly on end.
	/// </summary>
	private IEnumerator TurnAround(Transform transBird)
	{
		float timer = 0;
		Quaternion start = Quaternion.LookRotation(transBird.forward);
		Quaternion end = Quaternion.LookRotation(-transBird.forward);
		while (timer < 1) 
		{
			transBird.rotation = Quaternion.Slerp (start, end, timer);
			timer += Time.deltaTime * 3f;
			yield return null;
		}	
		
		transBird.rotation = end;
	}

	private IEnumerator Escape(Transform transBird)
	{
		float timer = 2;
		while(timer > 0)
		{
			transBird.Translate(transBird.up * Time.deltaTime * flySpeed, Space.World);
			timer += -Time.deltaTime;
			yield return null;
		}		

		Destroy(transBird.gameObject);
	}

	private IEnumerator SpreadAttack(Bird bird, float offset)
	{
		// A single projectile drops at once, straight down.
		if(count == 1) 
		{
			StartCoroutine (Attack (bird, 0));
		}
		else
		{
			// Integer division sets the range; e.g. count 4 gives i from -2 to 1 and xSpeeds -0.4,
			// -0.2, 0, 0.2, while count 3 gives -0.2, 0, 0.2, with drops 0.1 seconds apart.
			for (int i = -count / 2; i < count - count / 2; i++) 
			{
				base.StartCoroutine (Attack (bird, offset * i));
                yield return new WaitForSeconds(0.1f);
			}
		}
	}
	
	private IEnumerator Attack(Bird bird, float xSpeed)
	{
		GameObject projInst = Instantiate(birdPooPrefab) as GameObject;
		_goInstances.Add(projInst);
		// Hidden from the hierarchy and not saved with the scene, so it is listed in _goInstances
		// for CleanUp.
		projInst.hideFlags = HideFlags.HideAndDontSave;
		projInst.transform.position = bird.pooPosition.position;

		Transform trans = projInst.transform;

		ParticleManager partMgr = _gameManager.ParticleManager;

		float ySpeed = 0;

		while(true)
		{
			// xSpeed is added once per frame, scaled by timeScale, while ySpeed grows by
			// pooAccleration per second; with -1, after one second the projectile falls 1 unit per
			// frame.
			trans.position += new Vector3(xSpeed, ySpeed, 0) * Time.timeScale;
			ySpeed += pooAccleration * Time.deltaTime;
			
			var playerBounds = _gameManager.Player.collider.bounds;

			if (!_gameManager.Player.StateMachine.IsInState(Player.State.Special) && playerBounds.Intersects(projInst.collider.bounds) && !_gameManager.Player.invincible)
			{
                // Only the first hit of a pass spawns the effect, which is attached to the player
                // and told its spawner so it can unlist itself.
                if (!_contact)
                {
				    _contact = true;
				    PooEffect birdPooEffect = Instantiate(birdPooEffectPrefab) as PooEffect;
				    birdPooEffect.hideFlags = HideFlags.HideAndDontSave;
				    birdPooEffect.spawner = this;
				    _goInstances.Add(birdPooEffect.gameObject);
				    GameUtil.Attach(_gameManager.Player.transform, birdPooEffect.transform, false);
				    birdPooEffect.DoEffect();
                }

				break;
			}
			else if(_gameManager.HitFloor(trans.position))
			{
				break;
			}

			yield return null;
		}
		
		// Reached after either a player hit or a floor hit, so both end with the ground effect at
		// the projectile.
		partMgr.CreateEffect (ParticleManager.ParticleType.PooHitGround, trans.position);

		_goInstances.Remove (projInst);
		Destroy(projInst);
	} 
}
