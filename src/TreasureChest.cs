/*
 * Drops a breakable chest onto a floor height, or raises it out of water, and then removes it
 * after a timed flash. Init picks the path with a downward raycast against waterLayer and starts
 * Fall or Float. Each path keeps the collider off while the chest moves, then sets HasLanded,
 * starts LifeTime and turns the collider back on. Destroy tells the onDestroy callback whether the
 * chest expired (true) or was broken (false).
 */
using UnityEngine;
using System.Collections;

public class TreasureChest : MonoBehaviour
{
	[SerializeField]
	private float gravity = -9.8f;
	[SerializeField]
	private float bounceStrength = 0.5f;
	[SerializeField]
	private float spin = 1;
	[SerializeField]
	private GameObject explosion;
	[SerializeField]
	private Renderer[] renders;

	[SerializeField]
	private int life = 1;
	[SerializeField]
	private float lifeTime = 5;
	[SerializeField]
	private float flashTime = 0.1f;

	[SerializeField]
	private LayerMask waterLayer;
	[SerializeField]
	private float waterOffset;
	[SerializeField]
	private float underWaterDistance = 10;
	[SerializeField]
	private float floatSpeed = 10;

	[SerializeField]
	private VisibilityState _visibilityState;
	private float _floorHeight;

	private bool _onWater;

	private Transform _modelShadow;
	private GameManager _gameManager;
	private System.Action<TreasureChest, bool> _onDestroy;

	private bool _hasLanded;
	public bool IsVisible { get { return _visibilityState.IsVisible; } }
	public bool HasLanded { get { return _hasLanded; } }

	public void Init(GameManager manager, System.Action<TreasureChest, bool> onDestroy, float floorHeight)
	{
		_onDestroy = onDestroy;
		_gameManager = manager;
		
		_floorHeight = floorHeight;
		_onWater = false;
		
		Ray ray = new Ray();
		ray.origin = transform.position + new Vector3(0f, 50f, 0f);
		ray.direction = -Vector3.up;

		// The ray starts 50 units above the chest and runs 100 down, so water from 50 above to 50
		// below counts.
		if (Physics.Raycast(ray, 100, (int)waterLayer))
		{
			_onWater = true;
		}

		if (!_onWater)
		{
			StartCoroutine(Fall());
		}
		else
		{
			StartCoroutine(Float());
		}
	}

	public void Destroy(bool self)
	{
		if (!self)
		{
			Instantiate(explosion, transform.position, Quaternion.identity);
		}

		// The callback runs only when the delegate is bound to an object instance, that is, when
		// its Target is non-null.
		if (_onDestroy != null && _onDestroy.Target != null)
		{
			_onDestroy(this, self);
		}

		Object.Destroy(gameObject);
	}

	private void OnTriggerEnter(Collider collider)
	{
		// Any trigger entry costs one life; with the default life of 1 the first hit breaks the
		// chest.
		life--;
		Shuriken shuriken = collider.gameObject.GetComponent<Shuriken>();
		if (shuriken != null)
		{
			// The shuriken's removal runs as a coroutine on the shuriken itself, so it keeps going
			// after this chest's object is destroyed.
			shuriken.StartCoroutine(shuriken.Destroy(0));
		}
	
		if (life == 0)
			Destroy(false);
	}
	
	private IEnumerator LifeTime()
	{
		// With lifeTime 5 the chest sits still for 3 seconds, flashes for the last 2, then removes
		// itself without an explosion.
		yield return new WaitForSeconds(lifeTime - 2);
		StartCoroutine(Flash());
		yield return new WaitForSeconds(2);
		Destroy(true);
		yield return null;
	}

	public IEnumerator Flash()
	{
		while (true)
		{
			foreach (Renderer render in renders)
			{
				if (render != null)
				{
					render.enabled = !render.enabled;
				}
			}
			yield return new WaitForSeconds(flashTime);
		}
	}

	private IEnumerator Float()
	{
		Transform trans = transform;
		
		collider.enabled = false;
		// The resting y is the floor height lowered by half the collider's vertical extent plus
		// waterOffset; the start point is a further underWaterDistance below that.
		Vector3 floatTargetPosition = new Vector3 (
			trans.position.x, 
			_floorHeight, 
			trans.position.z) - new Vector3(0f, collider.bounds.extents.y * 0.5f + waterOffset, 0f);
		
		Vector3 floatStartPosition = floatTargetPosition - new Vector3(0f, underWaterDistance, 0f);
		
		trans.position = floatStartPosition;

		// The chest rises floatSpeed units per second, so the defaults of 10 and 10 bring it up in
		// about one second; the last step is not clamped to the target.
		while (trans.position.y - floatTargetPosition.y < 0)
		{
			trans.position += new Vector3(0f, floatSpeed * Time.deltaTime, 0f);
			yield return new WaitForEndOfFrame();
		}
		_hasLanded = true;
		StartCoroutine(LifeTime());
		collider.enabled = true;
		gameObject.animation.Play();
	}

	private IEnumerator Fall()
	{
		Transform trans = transform;
		
		Quaternion rotation = trans.rotation;
		Vector3 torque = Vector3.zero;

		float currentGravity = 0f;
		
		collider.enabled = false;

		while (true)
		{
			float deltaTime = Time.deltaTime;

			// currentGravity acts as downward speed, and a gravity of -9.8 adds 98 to it per
			// second.
			currentGravity -= 10 * gravity * deltaTime;
			
			if (Time.timeScale != 0)
			{
				trans.Rotate(torque);
			}
			trans.Translate(currentGravity * Vector3.down * deltaTime, Space.World);

			if (trans.position.y < _floorHeight)
			{
				// On passing the floor the speed flips and shrinks by bounceStrength, so 20 down
				// becomes -10 (upward). The rotation is reset, a new random spin scaled by the
				// rebound is set, and a hit effect is spawned.
				currentGravity = -currentGravity * bounceStrength;
				torque = Random.insideUnitSphere * (spin * currentGravity);
				
				trans.rotation = rotation;
				GameUtil.MoveYAxis(trans, _floorHeight);
				_gameManager.ParticleManager.CreateEffect(ParticleManager.ParticleType.HittingTreasureChest, transform.position, Quaternion.identity);
			
				// Settles once the rebound is slower than 5 upward: hitting at 8 gives -4, which
				// ends the fall.
				if (currentGravity > -5)
				{
					break;
				}
			}

			yield return null;
		}
		_hasLanded = true;
		StartCoroutine(LifeTime());
		collider.enabled = true;
	}
}
