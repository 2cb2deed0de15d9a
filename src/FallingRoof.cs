/*
 * Runs one falling-roof hazard through Idle, Dust, Falling and CoolDown each time TrigFalling
 * starts DoFalling. During Dust and Falling, LateUpdate records whether the player stood inside
 * fallingArea. Meanwhile DoFalling plays the fall animation, enables the child collider and
 * renderers and grows the floor shadow. The FallingRoofCollider deals damage through OnPlayerHit;
 * Init must run first so both parts have the game manager.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Animation))]
public class FallingRoof : MonoBehaviour {
	public static string fallingAnimationName = "Take 001";

	public enum Status {
		Idle,
		Dust,
		Falling,
		CoolDown
	}

	public FallingRoof.Status FallingRoofStatus { get; set; }

	[SerializeField] private float dustTime = 1f;
	[SerializeField] private float coolDownTime = 1f;
	[SerializeField] private float damage = 1f;

	[SerializeField] private Area fallingArea = new Area();
		
	[SerializeField] private FallingRoofCollider fallingRoofCollider;
	
	[SerializeField] private float initShadowSize = 2f;
	[SerializeField] private float finalShadowSize = 4f;

	[SerializeField] private ParticleSystem[] dustParticles;

	[HideInInspector] public bool playerSteped = false;

	/// <summary>
	/// The full length of one DoFalling run; e.g. dustTime 1, coolDownTime 1 and a 2-second clip
	/// give 4 seconds, which the spawner adds to its wait.
	/// </summary>
	public float LifeTime {
		get { return dustTime + coolDownTime + animation[fallingAnimationName].length; }
	}
	
	public void Init (GameManager gameManager)
	{
		_gameManager = gameManager;
		fallingRoofCollider.Init (_gameManager);
	}
	
	private Renderer[] renderers;

	private GameManager _gameManager;

	protected void Start ()
	{
		FallingRoofStatus = Status.Idle;

		// To make sure any animation component created in anywhere
		// will not cause this start working
		animation.Stop ();
		// Rewinds every state so the first Play starts from the beginning.
		foreach (AnimationState animState in animation)
		{
			animState.normalizedTime = 0;	
		}
		
		// Collected once; DoFalling shows them for the fall and hides them again at the end.
		renderers = gameObject.GetComponentsInChildren<Renderer>();
	}
	
	public void TrigFalling ()
	{
		// Just to make sure this GameObject won't destroy before
		// its falling process finished
		StartCoroutine (DoFalling ());
	}

	public void OnPlayerHit(Player player)
	{
		// Deals damage at the player's own position with the FallingRoof weapon type.
		player.Damage (player.transform.position, 0, Player.WeaponType.FallingRoof, damage);
	}

	protected void LateUpdate ()
	{
		// Player steped this roof
		if (FallingRoofStatus == Status.Dust || FallingRoofStatus == Status.Falling) {
			
			var playerPos = _gameManager.Player.cachedTransform.position;
			// Puts the player in the roof's local frame, the frame fallingArea is tested in.
			var posInRoof = this.transform.InverseTransformPoint(playerPos);
			
			// Give a little offset to make sure the player is under this roof
			posInRoof.y = fallingArea.bounds.center.y;
			if (fallingArea.Contains (posInRoof))
			{
				playerSteped = true;
			}
		}
		
		if(FallingRoofStatus == FallingRoof.Status.Dust)
		{
			_gameManager.ShadowRenderer.SetPosFloor (this.transform.position, initShadowSize);
		}
	}
	
	public IEnumerator DoFalling ()
	{
		FallingRoofStatus = Status.Dust;
		if(this.dustParticles != null)
		{
			foreach(var particle in dustParticles)
			{
				particle.renderer.enabled = true;
				particle.enableEmission = true;
				particle.Play();
			}
		}
		
		yield return new WaitForSeconds(this.dustTime);

		if(this.dustParticles != null)
		{
			foreach(var particle in dustParticles)
			{
				particle.enableEmission = false;
				particle.Stop();
			}
		}
		
		FallingRoofStatus = Status.Falling;
		fallingRoofCollider.collider.enabled = true;

		foreach (Renderer subRenderer in renderers)
		{
			subRenderer.enabled = true;
		}
		
		animation.Play ();
		
		float startTime = Time.time;
		bool particleTriggered = false;
		while (animation.isPlaying)
		{
			float timePlayed = Time.time - startTime;
			// Elapsed share of the clip; e.g. 1 second into a 2-second clip gives 0.5 and a shadow
			// of 3 with the default sizes, and Lerp clamps past 1.
			float percentage =  timePlayed / animation[fallingAnimationName].length;	
						
			// The ground-hit particle fires once, on the first frame past 60 percent.
			if(percentage > 0.6f && !particleTriggered)
			{
				particleTriggered = true;
				_gameManager.ParticleManager.CreateEffect(ParticleManager.ParticleType.FallingRoofHitGround, 
				                                          this.fallingRoofCollider.transform.position,
				                                          Quaternion.identity);
			}
			
			_gameManager.ShadowRenderer.SetPosFloor (this.transform.position, 
			                                         Mathf.Lerp(initShadowSize, finalShadowSize, percentage));
			
			yield return new WaitForEndOfFrame ();
		}
		
		// Cleared so the next fall starts with no record of the player.
		playerSteped = false;
		FallingRoofStatus = Status.CoolDown;
		
		yield return new WaitForSeconds (coolDownTime);
		
		FallingRoofStatus = Status.Idle;
		foreach (Renderer subRenderer in renderers)
		{
			subRenderer.enabled = false;
		}
	}
}
