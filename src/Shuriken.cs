/*
 * Thrown projectile that borrows its model copy from the batch renderer, keyed by its
 * ShurikenType, and spins it relative to the player's facing. Init registers it with the manager
 * and starts the spin and lifetime coroutines. Callers may then run Boomerang, SeekAction or
 * PauseAction to steer its rigidbody. Trigger contacts and the lifetime end in destruction, and
 * OnDestroy then deregisters it and returns the copy, whichever path destroyed it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Shuriken : MonoBehaviour 
{
    public enum ShurikenType
    {
        Normal = 0,
        Scythe,
        Lotus,
        Dragon,
        Burger,
        NormalFire,
        Naz,
        SixSpike,
    }

    [SerializeField] private Transform model;
	
    [SerializeField] private LayerMask filter;
    [SerializeField] private LayerMask bg;
    [SerializeField] private LayerMask water;

    [SerializeField] private ShurikenType shurikenType;
    [SerializeField] private float spinSpeed = 720f;
    [SerializeField] private float rollSpeed = 40f;
    [SerializeField] private bool enableRoll;
    [SerializeField] private float maxLifeTime = 20f;
    
    private Vector3 _spawnPoint;
    private int _ownerIndex = -1;
    
    private GameManager _gameManager;
    private BatchRenderer _renderer;
    private Transform _modelShuriken;
    private string _modelKey;
    
    public float hitPoint = 1f;

    public Vector3 SpawnPoint
    {
        get { return _spawnPoint; }
    }

    public int OwnerIndex
    {
        get { return _ownerIndex; }
    }

    private float rotateY;
    private float rotateZ;
    private float rollConstraints;

    private Transform _cachedTransform;
    private Rigidbody _cachedRigidbody;

    public void Init(GameManager manager, int ownerIndex = -1, Action<Shuriken> act = null)
    {
        _cachedTransform = transform;
        _cachedRigidbody = rigidbody;
        _ownerIndex = ownerIndex;
        gameObject.hideFlags = HideFlags.HideInHierarchy;

        // Each shuriken randomises these once, to between one and two times the serialized speeds.
        spinSpeed = UnityEngine.Random.Range(spinSpeed, spinSpeed * 2f);
        rollSpeed = UnityEngine.Random.Range(rollSpeed, rollSpeed * 2f);

        _gameManager = manager;
        _gameManager.Shurikens.Add(this);
        _modelKey = _gameManager.AoMgr.GetShurikenModelKey(shurikenType);
        _renderer = _gameManager.BatchRenderer;
        _modelShuriken = _renderer.Fetch(_modelKey);
        // Reading material gives this renderer its own material instance, so the level's outline
        // colour leaves the shared material unchanged.
        _modelShuriken.renderer.material.SetColor("_OutlineColor", _gameManager.Timeline.levelDefinition.shurikenOutlineColor);

        GameUtil.Attach(model, _modelShuriken, false);

        _spawnPoint = transform.position;

        StartCoroutine(Spin());
        StartCoroutine(SelfDestroy());

        // act runs once with the new shuriken, after it is set up.
        if (act != null)
        {
            act(this);
            act = null;
        }
    }

	public IEnumerator Boomerang(Transform target)
	{
		// Waits one physics step so the launch velocity set by the caller can be read.
		yield return new WaitForFixedUpdate();

		Vector3 initialVelocity = _cachedRigidbody.velocity;
		Vector3 direction = _cachedRigidbody.velocity.normalized;
		Vector3 targetPos = target.position;

	    bool flip = false;

		while (true)
		{
		    // On the way out, speed is the distance to the snapshot target plus 5, along the fixed
		    // launch direction, so it slows as it closes; within 2 units it flips. After that,
		    // each physics step subtracts the whole launch velocity, so the return speed grows by
		    // that much every step until the coroutine is stopped.
		    if (flip)
		    {
                _cachedRigidbody.velocity -= initialVelocity;
		    }
		    else
		    {
		        Vector3 diff = targetPos - _cachedTransform.position;
		        _cachedRigidbody.velocity = direction*(diff.magnitude + 5f);
                if (!flip && diff.magnitude < 2f)
                {
                    flip = true;
                }
		    }

			yield return new WaitForFixedUpdate();
		}
	}

    public IEnumerator SeekAction(Transform target)
    {
        // The target's facing is captured once; steering stops when the line from shuriken to
        // target points against it.
        Vector3 targetForward = target.forward;

        while (true)
        {
            Vector3 direction = target.position - _cachedTransform.position;
            direction.Normalize();

            float dot = Vector3.Dot(direction, targetForward);
            
            if (dot < 0f)
            {
                break;
            }

            Vector3 velocity = _cachedRigidbody.velocity;
            // Turns the heading part of the way toward the target while keeping speed: with a 0.02
            // s step, 4 percent of the angle per step.
            _cachedRigidbody.velocity = Vector3.Slerp(velocity.normalized, direction, Time.fixedDeltaTime * 2f) * velocity.magnitude;

            yield return new WaitForFixedUpdate();
        }
    }

    public IEnumerator PauseAction(Transform target)
    {
        yield return new WaitForFixedUpdate();

        Vector3 direction = Vector3.zero;
        float origSpeed = rigidbody.velocity.magnitude;

        // Goto target location and then pause for a while!
        do
        {
            // Checked each frame until within 20 units; the distance used is the one from before
            // the yield.
            direction = target.position - _cachedTransform.position;
            yield return null;
        } while (direction.magnitude > 20f);

        _cachedRigidbody.velocity = Vector3.zero;
        yield return new WaitForSeconds(0.5f);
        
        _gameManager.ParticleManager.CreateEffect(ParticleManager.ParticleType.PlayerGetHit, _cachedTransform.position, Quaternion.identity);

        direction = (target.position - _cachedTransform.position).normalized;
        // Relaunches at 1.5 times the speed it had before the pause.
        _cachedRigidbody.velocity = direction * origSpeed * 1.5f;

        yield return new WaitForSeconds(0.5f);
    }

    public void Destroy()
    {
        StopAllCoroutines();
        Destroy(gameObject);
    }

    public IEnumerator Destroy(float delay)
    {
        // Kinematic mode stops physics from moving it during the delay. The null checks use
        // Unity's equality, which reports a destroyed object as null.
        rigidbody.isKinematic = true;
        yield return new WaitForSeconds(delay);
        if (this != null && gameObject != null)
        {
            Destroy(gameObject);
        }
    }

    IEnumerator SelfDestroy()
    {
        var time = maxLifeTime;
        yield return new WaitForSeconds(time);
        Destroy();
    }

    /// <summary>
    /// Runs on every destroy path, including the delayed one, so deregistering and returning the
    /// copy happen here.
    /// </summary>
    void OnDestroy()
    {
        if (_gameManager != null)
        {
            _gameManager.Shurikens.Remove(this);
        }
        if (_renderer != null)
        {
            _renderer.Release(_modelKey, _modelShuriken);
        }
    }

	IEnumerator Spin()
	{
		var trans = model.transform;
	    
	    rotateY = 0;
	    rotateZ = 0;
	    
	    rollConstraints = UnityEngine.Random.Range(90f, 120f);

	    var playerTransform = _gameManager.Player.cachedTransform;

        while(true)
        {   
            rotateY = rotateY + spinSpeed * Time.deltaTime;
	        rotateZ = rotateZ + rollSpeed * Time.deltaTime;

            // Yaw grows without limit, while roll stops at a random tilt of 90 to 120 degrees.
            rotateZ = Mathf.Clamp(rotateZ, 0f, rollConstraints); 

            Quaternion rotationRoll = Quaternion.AngleAxis(rotateZ, Vector3.forward);
            Quaternion rotationPitch = Quaternion.AngleAxis(rotateY, Vector3.up);

            Quaternion playerFace = playerTransform.rotation;

            if (enableRoll)
            {
                // Built from the player's rotation, then the roll about forward, then the spin
                // about up.
                trans.localRotation = playerFace * rotationRoll * rotationPitch;
            }
            else
            {
                trans.localRotation = playerFace * rotationPitch;
            }
	        
            _gameManager.ShadowRenderer.SetPosFloor(trans.position);

			yield return null;
        }
    }

    void OnTriggerEnter(Collider collision)
    {
	    // Layers in filter are ignored outright.
	    if (((1 << collision.gameObject.layer) & filter) != 0 )
	    {
		    return;
	    }

        // A background hit queues a one second delayed destroy; water and any other hit destroy at
        // once.
        if (((1 << collision.gameObject.layer) & bg) != 0)
        {
            StopAllCoroutines();
            StartCoroutine(Destroy(1f));
        }

        // A layer in both bg and water takes this branch, and its StopAllCoroutines cancels the
        // delayed destroy just queued.
        if (((1 << collision.gameObject.layer) & water) != 0)
        {
            // Water Particle Effect here
            _gameManager.ParticleManager.CreateEffect(ParticleManager.ParticleType.ShurikenHitWater, transform.position, Quaternion.identity);
            StopAllCoroutines();
            StartCoroutine(Destroy(0f));
        }
        else if (((1 << collision.gameObject.layer) & bg) == 0)
        {
            StopAllCoroutines();
            StartCoroutine(Destroy(0f));
        }
    }
}
