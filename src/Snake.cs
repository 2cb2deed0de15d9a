/*
 * Moves one pooled snake in a straight line from startPosition to endPosition, as a coroutine the
 * spawner starts on it. It bites once if the player comes close and damages the player at most
 * once per run. It stamps the spawner's info every frame while moving and once at the end, so the
 * spawner's delay counts from when the snake finished.
 */
using UnityEngine;
using System.Collections;

public class Snake : MonoBehaviour
{
    public SnakeSpawner.SnakeInfo info;
	protected GameManager _gameManager;

    public float damage = 1.0f;
    public string moveAnim = "move";
    public string biteAnim = "bite";
    public float biteAnimDistance = 3f;
    public float moveSpeed;

    [HideInInspector]
    public Vector3 startPosition = Vector3.zero;
	[HideInInspector]
	public Vector3 endPosition = Vector3.zero;


	protected void Start()
    {
        GetComponentInChildren<Renderer>().enabled = false;
	}

	public GameManager gameManager
	{
		set
		{
			_gameManager = value;
		}
	}

	public IEnumerator SnakeMove()
	{
        animation.Play(moveAnim);

        GetComponentInChildren<Renderer>().enabled = true;
        
		Vector3 direction = (endPosition - startPosition).normalized;

		transform.position = startPosition;
        
		// Equal start and end give zero distance, so the loop is skipped and the snake is shown
		// and hidden in the same frame.
		float totalDistance = (endPosition - startPosition).magnitude;
		float moveDistance = 0;
        
        bool hitPlayer = false;
        bool biteAnimPlayed = false;
		while (moveDistance < totalDistance)
        {
            moveDistance += moveSpeed * Time.deltaTime;
            // Travel time is totalDistance over moveSpeed, so 100 units at 20 per second takes 5
            // seconds.
            transform.position = Vector3.Lerp(startPosition, endPosition, moveDistance / totalDistance);

            transform.forward = -direction;

            Vector3 distancePlayer = transform.position - _gameManager.Player.cachedTransform.position;
            if (distancePlayer.magnitude < biteAnimDistance)
            {
                // The bite plays once per run, and only within biteAnimDistance and less than 2
                // units apart vertically.
                if (Mathf.Abs((transform.position - _gameManager.Player.cachedTransform.position).y) < 2 && 
                    !biteAnimPlayed && Vector3.Angle(direction, distancePlayer) < 180)
                {
					animation.CrossFade(biteAnim, 0.1f);
					animation.CrossFadeQueued(moveAnim, 0.1f, QueueMode.CompleteOthers);
					biteAnimPlayed = true;
                }
            }

			if (!hitPlayer)
			{
				Bounds playersBounds = _gameManager.Player.collider.bounds;
				if (playersBounds.Intersects(collider.bounds) && animation.IsPlaying("bite") && !_gameManager.Player.invincible)
				{
					_gameManager.Player.Damage(transform.position, 0.0f, Player.WeaponType.Snake, damage);
					hitPlayer = true;
					// Breaking out leaves the snake where it struck until the bite clip ends.
					break;
				}
			}

            info.timeLastActiveTime = Time.time;

            yield return new WaitForEndOfFrame();
		}

		if (hitPlayer)
		{
			while (animation.IsPlaying("bite"))
			{
				yield return new WaitForEndOfFrame();
			}

			_gameManager.ParticleManager.CreateEffect(ParticleManager.ParticleType.EnemyDeath, 
                transform.position, Quaternion.identity);
		}

		transform.position = startPosition;
        info.timeLastActiveTime = Time.time;

        GetComponentInChildren<Renderer>().enabled = false;
	}
}
