/*
 * Draws particle sprites at positions supplied each frame. SetPos and SetPosFloor write into the
 * next slot of a fixed array. LateUpdate submits only the slots written since the last frame,
 * resets the count, and moves the object to the player. Init must run first.
 */
using UnityEngine;

public class ShadowRenderer : MonoBehaviour
{
    [SerializeField]
    private float size = 4f;
    [SerializeField]
    private int count = 50;
    private float _floorPos;
    
    private int currentQueue;
    
    private ParticleSystem.Particle[] particles;
    public void Init(GameManager gameManager)
    {
        _floorPos = gameManager.floorPos;
        particles = new ParticleSystem.Particle[count];
        for (int q = 0; q < count; q++)
        {
            particles[q].position = Vector3.zero;
            particles[q].size = size;
            particles[q].color = Color.white;
        }
        // An endless lifetime keeps submitted particles from expiring between submissions.
        particleSystem.startLifetime = float.MaxValue;

        cachedTrans = transform;
        playerTrans = gameManager.Player.transform;
    }
    
    public void SetPos(Vector3 pos)
    {
        particles[currentQueue].size = size;
        particles[currentQueue++].position = pos;
        // The index wraps at count. With count 50, 52 calls in one frame overwrite slots 0 and 1,
        // and LateUpdate then submits only 2 particles.
        currentQueue = currentQueue % count;
    }

    public void SetPosFloor(Vector3 pos)
    {
        // Only y is replaced by the floor height from Init, so the sprite stays under the given x
        // and z.
        pos.y = _floorPos;
        particles[currentQueue].size = size;
        particles[currentQueue++].position = pos;
        currentQueue = currentQueue % count;
    }

    public void SetPosFloor(Vector3 pos, float size)
    {
        pos.y = _floorPos;
        particles[currentQueue].size = size;
        particles[currentQueue++].position = pos;
        currentQueue = currentQueue % count;
    }

    private Transform playerTrans;
    private Transform cachedTrans;
    
    public void LateUpdate()
    {
        particleSystem.SetParticles(particles, currentQueue);
        currentQueue = 0;
        
        if (playerTrans != null)
        {
            cachedTrans.position = playerTrans.position;
        }
    }
    
}
