/*
 * Drops a bomb that falls under its own gravity and bounces off the floor until its rebound is
 * weak. It then pulses and shows a radius marker before dealing area damage and removing itself.
 * Init must run first: it swaps in a pooled model from the batch renderer and starts Fall. Fall
 * chains into Explode, which calls Destroy to return the model and spawn the explosion effect.
 */
using UnityEngine;
using System.Collections;

public class Bomb : MonoBehaviour {
	public Transform model;
	public GameObject explosion;
	public ParticleSystem sparks;
	public Transform bombRadius;
	public Renderer sourceModel;

	protected Player _playerSteppedIn;
	
	public float gravity = -9.8f;
	public float bounceStrength = 0.5f;
	public float spin = 1f;
	public float damageRadius = 5f;		
	public float damage = 1f;
	
	Transform _modelBomb;
	BatchRenderer _renderer;
	
	GameManager _gameManager;
	
	// initialiser requires #ref of all vital game objects
	public void Init (GameManager manager)
	{
		// The placeholder renderer is removed because the visible model comes from the batch
		// renderer pool instead.
		Destroy (sourceModel.gameObject);
		_gameManager = manager;
		_renderer = manager.BatchRenderer;
		
		_modelBomb = _renderer.Fetch("bomb");
		_modelBomb.parent = model.transform;
		_modelBomb.localPosition = Vector3.zero;
		_modelBomb.localRotation = Quaternion.identity;
		
		bombRadius.gameObject.SetActive(false);
		
		_playerSteppedIn = null;
		
		StartCoroutine(Fall());
	}
	
	// kill game object
	public void Destroy ()
	{
		Destroy(sparks);
		_gameManager.Damage(transform.position, damageRadius, Player.WeaponType.Bomb, _playerSteppedIn, damage);
		_renderer.Release("bomb", _modelBomb);
		_gameManager.ParticleManager.CreateEffect(ParticleManager.ParticleType.BombExplosion, transform.position, Quaternion.identity);
		Destroy(gameObject);
	}
	
	// initialise if used in debug mode, without anything to instantiating it
	void Start ()
	{
		// A null manager means nothing called Init before Start, so Init runs here instead.
		if(_gameManager == null)
		{
			_gameManager = FindObjectOfType(typeof(GameManager)) as GameManager;
			Init(_gameManager);
		}
	}	
	
	IEnumerator Fall ()
	{
		Transform trans = transform;
		Vector3 torque = Vector3.zero;
		float currentGravity = 0f;
		
		while (true)
		{
			float deltaTime = Time.deltaTime;
			// currentGravity is a downward speed: with gravity at -9.8 it grows by 98 per second.
			currentGravity -= 10f * gravity * deltaTime;
			
			_modelBomb.Rotate(torque);
			trans.Translate(currentGravity * Vector3.down * deltaTime, Space.World);
			
			if (_gameManager.HitFloor(trans.position))
			{
				// Negating makes the speed upward; landing at 8 with bounceStrength 0.5 gives -4,
				// which passes the -5 test and ends bouncing.
				currentGravity = -currentGravity * bounceStrength;
								
                torque = Random.insideUnitSphere * (spin * currentGravity);

				// Snapping to the floor height keeps the bomb from sinking below it after a large
				// step.
				GameUtil.MoveYAxis(trans, _gameManager.FloorY(trans.position));
				
				if(currentGravity > -5f)
				{
					break;
				}
			}
			
			_gameManager.ShadowRenderer.SetPosFloor(trans.position);
				
			yield return null;
		}
		
		yield return StartCoroutine(Explode());
	}
	
	IEnumerator Explode ()
	{
		bombRadius.gameObject.SetActive(true);
		bombRadius.forward = _gameManager.Player.cachedTransform.forward;

		// Counting 5π down at 10 per second gives about 1.57 seconds of pulsing.
		float length = Mathf.PI * 5f;
		float time = length;
		float amplitude = 0f;
		while (time > 0f)
		{
			float scale = (Mathf.Cos(time) + 1f) * 0.5f * amplitude;
			
			time -= Time.deltaTime * 10f;
			amplitude += Time.deltaTime;
			
			_modelBomb.localScale = Vector3.one * (1f + scale);
			bombRadius.localScale = Vector3.one * (1f - Mathf.Repeat(time * 0.25f, 1f)) * (2f * damageRadius);
			
			yield return null;
		}
		
		Destroy();
	}
}
