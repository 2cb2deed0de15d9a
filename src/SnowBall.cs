/*
 * Animates one snowball hazard in three phases inside the DoSnowBall coroutine: an arcing jump
 * from the start to the stop position, a spin in place, then a straight roll toward a point near
 * the player. Init must run first, because DoSnowBall reads the player and the particle manager
 * from the game manager. The collider stays off until rolling starts. Each frame the ball tests
 * its bounds against the player's, and a hit damages the player once and ends the roll. LateUpdate
 * keeps the manager's shadow renderer under the ball.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class SnowBall : MonoBehaviour
{
    public enum Status
    {
        Jump,
        Spining,
        Rolling,
    }

    /// <summary>
    /// Set by DoSnowBall as each phase begins.
    /// </summary>
    public Status SnowBallStatus { get; set; }

    private GameManager _gameManager;

    private Vector3 startJumpPosition = new Vector3();
    private Vector3 stopJumpPosition = new Vector3();

    /// <summary>
    /// Height added to the ground-hit and rolling effects relative to the ball.
    /// </summary>
    [SerializeField] float effectOffset;

    [SerializeField] Vector3 spinAxis = Vector3.up;

    [SerializeField] private float jumpTime = 1.5f;
    [SerializeField] private float jumpHeight = 50f;

    [SerializeField] private float 	spinMaxSpeed = 720f;
    [SerializeField] private float 	spinTime = 3f;

    [SerializeField] private float  rollingMaxSpeed = 100f;
    [SerializeField] private float  rollingTime = 5f;
    
    [SerializeField] private float  aimingOffset = 4f;
    
    [SerializeField] private float damage = 1f;

    /// <summary>
    /// Removes the whole GameObject, not just this component. DoSnowBall calls it as its last step.
    /// </summary>
    public void Destroy()
    {
        Destroy(gameObject);
    }

    public void Init(GameManager gameManager, Vector3 startPos, Vector3 endPos)
    {   
        _gameManager = gameManager;
        startJumpPosition = startPos;
        stopJumpPosition = endPos;
    }

    protected void LateUpdate()
    {
        // The null check lets an instance exist without Init, such as the spawner's preloaded
        // copy, without using the shadow renderer.
        if (_gameManager != null)
		{
            _gameManager.ShadowRenderer.SetPosFloor(transform.position);
		}
    }

    public System.Collections.IEnumerator DoSnowBall()
    {
        ParticleManager partMgr = _gameManager.ParticleManager;
        Player targetPlayer = _gameManager.Player;
        Transform playerTrans = targetPlayer.transform;

        Transform cachedTrans = transform;

        // Kept off through the jump and spin phases and turned back on only when rolling begins.
        collider.enabled = false; 
        
        SnowBallStatus = Status.Jump;
        float currentTime = 0f;

        spinAxis = cachedTrans.right;

        while (currentTime < jumpTime)
        {
            currentTime += Time.deltaTime;

            Vector3 newPos = Vector3.Lerp(startJumpPosition, stopJumpPosition, currentTime / jumpTime);
            // Sine arc that is zero at both ends and peaks at jumpHeight halfway; with jumpTime
            // 1.5 the top comes at 0.75 s.
            newPos.y += Mathf.Sin(currentTime / jumpTime * Mathf.PI) * jumpHeight;
            cachedTrans.position = newPos;
            cachedTrans.Rotate(spinAxis, spinMaxSpeed * Time.deltaTime); 

            yield return null;
        }

        // The last frame can push currentTime past jumpTime, so the position is snapped to the
        // exact stop point.
        cachedTrans.position = stopJumpPosition;

        partMgr.CreateEffect(ParticleManager.ParticleType.SnowBallHitGround, cachedTrans.position + new Vector3(0f, effectOffset, 0f), Quaternion.identity);

        SnowBallStatus = Status.Spining;

        // The aim point is the player's position shifted sideways by a random amount within plus
        // or minus aimingOffset. It is chosen once, so the roll follows a fixed line.
        Vector3 playerPosition = playerTrans.position + (playerTrans.right * UnityEngine.Random.Range(-aimingOffset, aimingOffset));
        Vector3 rollingDirection = (playerPosition - cachedTrans.position).normalized; 
        // Only the horizontal part of the direction is used for movement.
        rollingDirection.y = 0;
        
        currentTime = 0f;

        // Takes the first object of the rolling effect and turns its forward axis opposite to the
        // roll direction.
        GameObject snowBallRolling = partMgr.CreateEffect(ParticleManager.ParticleType.SnowBallRolling, Vector3.zero, Quaternion.identity)[0];
        snowBallRolling.transform.forward = -rollingDirection;

        // The spin axis is horizontal and perpendicular to the roll direction.
        spinAxis = Vector3.Cross(rollingDirection, Vector3.up);

        while (currentTime < spinTime)
        {
            currentTime += Time.deltaTime;
            cachedTrans.Rotate(spinAxis, spinMaxSpeed * Time.deltaTime); 

            if (snowBallRolling != null)
            {
                snowBallRolling.transform.position = cachedTrans.position + new Vector3(0f, effectOffset, 0f);
            }

            yield return null;
		}

        SnowBallStatus = Status.Rolling;
        collider.enabled = true; 

		currentTime = 0f;
		while (currentTime < rollingTime)
		{   
            currentTime += Time.deltaTime;
            cachedTrans.position += rollingDirection * Time.deltaTime * rollingMaxSpeed; 
            cachedTrans.Rotate(spinAxis, spinMaxSpeed * Time.deltaTime); 
            playerPosition = targetPlayer.transform.position;

            Bounds playerBounds = targetPlayer.collider.bounds;

            if (snowBallRolling != null)
            {
                snowBallRolling.transform.position = cachedTrans.position + new Vector3(0f, effectOffset, 0f);
            }

            // A plain bounds overlap test; an invincible player is passed through and the ball
            // keeps rolling.
            if (collider.bounds.Intersects(playerBounds) && !targetPlayer.invincible)
            {
                partMgr.CreateEffect(ParticleManager.ParticleType.SnowBallHitPlayer, cachedTrans.position, Quaternion.identity); 
                targetPlayer.Damage(playerTrans.position, 0f, Player.WeaponType.SnowBall, damage);
                // Leaving the loop stops the roll after a single hit and goes straight to cleanup.
                break;
            }

            yield return null;
		}

        // The effect object may already be gone, so it is checked before it is destroyed; the ball
        // itself is then removed.
        if(snowBallRolling != null)
        {
            Destroy(snowBallRolling);
        }

        Destroy();
	}
}
