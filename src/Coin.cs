/*
 * Coin pickup animated by one of two coroutines chosen at Init. Fall credits a coin at once,
 * bounces the coin on the floor until the rebound is weak, then spins it for a second. SeekPlayer
 * flies it to a point above the player and credits it on arrival. Both end in Destroy, which
 * reports to the owner's callback and removes the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Coin : MonoBehaviour
{
    public enum CoinSpawnMethod
    {
        Fall = 0,
        SeekPlayer = 1,
    }

    [SerializeField] private float gravity = -9.8f;
    [SerializeField] private float bounceStrength = 0.5f;
    [SerializeField] private float maxSeekPlayerTime = 0.5f;

    [SerializeField] private AudioClip getCoinAudio;

    private Vector3 _velocity;

    private GameManager _gameManager;
    private Action<Coin> _onDestroy;

    public void Init(GameManager manager, Action<Coin> onDestroy, Vector3 initVelocity, CoinSpawnMethod spawnMethod)
    {
        _gameManager = manager;
        _velocity = initVelocity;
        _onDestroy = onDestroy;
        
        // The first object of the pickup effect is parented to the coin, so it travels with it.
        GameObject fx =_gameManager.ParticleManager.CreateEffect(ParticleManager.ParticleType.GetCoin, transform.position, Quaternion.identity)[0];

        fx.transform.parent = transform;

        // Jitters the seek time by up to 0.1 s, so with 0.5 each coin takes 0.4 to 0.6 s.
        maxSeekPlayerTime += UnityEngine.Random.Range(-0.1f, 0.1f);

        if (spawnMethod == CoinSpawnMethod.Fall)
        {
            StartCoroutine(Fall());
        }
        else
        {
            StartCoroutine(SeekPlayer());
        }
    }

    public void Destroy()
    {
        // The callback is skipped when its target is a destroyed object, which covers an owner
        // destroyed before this coin; a static callback has no target and always runs.
        if (_onDestroy != null && (!(_onDestroy.Target is UnityEngine.Object) || (UnityEngine.Object)_onDestroy.Target != null))
        {
            _onDestroy(this);
        }

        // This resolves to Object.Destroy, not to this method, since the argument list differs.
        Destroy(gameObject);
    }

    private IEnumerator SeekPlayer()
    {
        float currentTime = 0f;
        _velocity /= 1.2f;
        Transform cachedTransform = transform;
        
        Transform playerTransform = _gameManager.Player.cachedTransform;
        Vector3 targetOffset = new Vector3(0f, 2f, 0f);

        while (currentTime < maxSeekPlayerTime)
        {
            Vector3 position = cachedTransform.position;
            Vector3 targetPosition = playerTransform.position + targetOffset;
            float distance = Vector3.Distance(position, targetPosition);
            
            cachedTransform.Rotate(Vector3.up, currentTime * 180f, Space.World);
            // smoothTime is the time left, so the pull tightens as the limit nears. The spin per
            // frame grows with elapsed time.
            cachedTransform.position = Vector3.SmoothDamp(position, targetPosition, ref _velocity, maxSeekPlayerTime - currentTime);
            
            currentTime += Time.smoothDeltaTime;

            if (distance < 1f)
            {
                break;
            }

            yield return null;
        }

        UserSession.Instance.GameState.coins++;
        _gameManager.InGameHUD.ShowCoinAddEffect();
        NGUITools.PlaySound(getCoinAudio, 1f, 2f);
        Destroy();
    }

    private IEnumerator Fall()
    {
        var cachedTransform = transform;
        Vector3 torque = Vector3.zero;
        float currentGravity = _velocity.y;

        UserSession.Instance.GameState.coins++;

		while (true)
		{
            float deltaTime = Time.deltaTime;
            // gravity is negative, so this downward speed grows by 98 per second each second. A
            // negative value moves the coin up.
            currentGravity -= 10 * gravity * deltaTime;

		    cachedTransform.Rotate(torque);
		    cachedTransform.Translate(
		        Vector3.down * currentGravity * deltaTime +
		        Vector3.right * _velocity.x * deltaTime +
		        Vector3.forward * _velocity.z * deltaTime,
		        Space.World
		        );
            _velocity = Vector3.Lerp(_velocity, Vector3.zero, Time.deltaTime);

		    if (_gameManager.HitFloor(cachedTransform.position))
		    {
                // A floor hit flips the speed upward scaled by bounceStrength, snaps the coin to
                // the floor and gives it a random yaw of 0 to 9 degrees per frame. Bouncing ends
                // once the rebound is slower than 5: hitting at 8 with 0.5 gives -4 and stops,
                // while hitting at 20 gives -10 and bounces again.
                currentGravity = -currentGravity * bounceStrength;
                torque = new Vector3(0, UnityEngine.Random.Range(0, 10), 0);

		        GameUtil.MoveYAxis(cachedTransform, _gameManager.FloorY(cachedTransform.position));

		        if (currentGravity > -5)
		        {
		            break;
		        }
		    }

			yield return null;
		}

        float time = 1f;
        while (time > 0f)
        {
            time -= Time.deltaTime;
            cachedTransform.Rotate(0, 360f * Time.deltaTime, 0);
            yield return null;
        } 

        Destroy();
	}
}
