/*
 * Pickup that borrows a ramen copy from the batch renderer, spins it and updates the shadow
 * renderer's floor position each frame. It removes itself after maxLifeTime, on leaving a 200 unit
 * radius, or on any trigger contact. Destroy returns the copy at once and drops the physics parts,
 * while the object itself lingers for one second.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Ramen : MonoBehaviour 
{
    public Transform model;
	public Vector3 startPos;

    public int ownerIndex = -1;
    public int score; 

    public float healthPoint = 1f;

    public string modelName = "ramen";
    public float maxLifeTime = 20f;
    
    private Transform _modelRamen;
    private BatchRenderer _renderer;
	private bool _destroyed;
	private GameManager _gameManager;

    public bool Destroyed
    {
        get { return _destroyed; }
    }

    public void Init(GameManager manager)
    {
        _gameManager = manager;
        _gameManager.Ramens.Add(this);

        gameObject.hideFlags = HideFlags.HideInHierarchy;

        _renderer = _gameManager.BatchRenderer;
        // The borrowed copy is parented under model, so it follows this object until it is
        // released.
        _modelRamen = _renderer.Fetch(modelName);
        _modelRamen.parent = model.transform;
        _modelRamen.localPosition = Vector3.zero;

		_destroyed = false;
		startPos = this.transform.position;

        StartCoroutine(CheckBounds());
		StartCoroutine(Spin());
        StartCoroutine(SelfDestroy()); 
    }

    protected IEnumerator SelfDestroy()
    {
        var wait = maxLifeTime;
        yield return new WaitForSeconds(wait);
        Destroy();
    }

	public void Destroy()
	{
        _gameManager.Ramens.Remove(this);
		_destroyed = true;
        // _renderer is set only by Init, so a ramen that was never initialised skips the release.
        if (_renderer != null)
        {
            _renderer.Release(modelName, _modelRamen);
        }
        // Stopping the coroutines keeps the timeout and bounds checks from calling Destroy a
        // second time.
        StopAllCoroutines();
        Destroy(collider);
        Destroy(rigidbody);
		Destroy(this.gameObject, 1f);
	}

	IEnumerator Spin()
	{
		var trans = this.model.transform;
		while(true)
		{   
			trans.Rotate (Vector3.up * Time.deltaTime * 360f);
            _gameManager.ShadowRenderer.SetPosFloor(trans.position);
            
			yield return new WaitForEndOfFrame();
		}
	}

    IEnumerator CheckBounds()
    {
        // A squared magnitude of 40000 is 200 units from the world origin, and it is checked once
        // a second.
        var trans = this.model.transform;
        while(true)
        {   
            //check for float range performance
            if (trans.position.sqrMagnitude > 40000f)
            {
                Destroy();
            }
            yield return new WaitForSeconds(1f);
        }
    }

    void OnTriggerEnter(Collider collision)
    {
        Destroy();
    }
}
