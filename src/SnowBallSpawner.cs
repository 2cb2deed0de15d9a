/*
 * Spawns waves of snowballs around the player on a repeating timer once Begin starts the Run
 * coroutine. ProcessEventTimeline sets the wave delay and the ball count from level parameters.
 * Each ball gets start and drop points ahead of the player. Every spawned ball is tracked so that
 * CleanUp can destroy those still alive.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SnowBallSpawner : GameManagable
{
    [SerializeField] private SnowBall  snowBallPrefab;
	[SerializeField] private int count;
	[SerializeField] private float snowBallOffset;
	[SerializeField] private float dropPositionOffset;
	[SerializeField] private float startPositionOffset;
	[SerializeField] private float dropPlayerRadius = 20f;

	private List<SnowBall> _generatedSnowBalls = new List<SnowBall>();

	public override void Preload(Vector3 preloadPos, List<UnityEngine.Object> objs, List<AudioSource> sounds)
    {
		// The preload copy is made without Init, which SnowBall's LateUpdate null check allows
		// for.
		objs.Add(Instantiate(snowBallPrefab, preloadPos, Quaternion.identity));
    }

    public override void ProcessEventTimeline(LevelDefinition.LevelParameters parameters, float timeMultiplier)
	{
		// The wave delay scales with the multiplier; for example, rate 4 with multiplier 0.5 waits
		// 2 seconds between waves.
		delay = parameters.snowBallRate * timeMultiplier;
		count = parameters.snowBallCount;
	}

	public override void CleanUp()
	{
		base.CleanUp();
		foreach(SnowBall snowBall in _generatedSnowBalls)
		{
			// Balls destroy themselves after rolling, so entries already destroyed compare equal
			// to null here.
			if (snowBall != null)
			{
				Destroy(snowBall.gameObject);
			}
		}
		_generatedSnowBalls.Clear();
	}

	public override void Begin() 
	{
		StartCoroutine(Run());
    }

	IEnumerator Run()
    {
		Player player = _gameManager.Player;
		Transform playerTrans = player.transform;

		while (true)
		{
			yield return new WaitForSeconds(delay);
			
			for (int i = 0; i < count; i++)
			{
				// Each side reaches at most dropPlayerRadius from the player, or less when the
				// player is nearer that side's bound.
				Vector3 leftPosition = playerTrans.position - playerTrans.right * Mathf.Min(dropPlayerRadius, player.LeftDistanceToBound);
				Vector3 rightPosition = playerTrans.position + playerTrans.right * Mathf.Min(dropPlayerRadius, player.RightDistanceToBound);
				
				Vector3 alignPosition;

				// The first ball of a wave lines up with the player, and the rest land at random
				// points between the two side limits.
				if (i == 0)
				{
					alignPosition = playerTrans.position;
				}
				else
				{
					alignPosition = Vector3.Lerp(leftPosition, rightPosition, UnityEngine.Random.Range(0f, 1f));
				}

				Vector3 startPos = alignPosition + startPositionOffset * playerTrans.forward;
		        // Start and drop points share the height snowBallOffset, so the jump starts and
		        // ends at the same level.
		        startPos.y = snowBallOffset;

		        Vector3 dropPos = alignPosition + dropPositionOffset * playerTrans.forward;
		        dropPos.y = snowBallOffset;

				SnowBall snowBall = Instantiate(snowBallPrefab) as SnowBall;
				snowBall.Init(_gameManager, startPos, dropPos);
				// The ball's coroutine runs on this spawner, so it stops if the spawner is
				// disabled or destroyed.
				StartCoroutine(snowBall.DoSnowBall());

				_generatedSnowBalls.Add(snowBall);

				// Balls in a wave are spaced 1.5 to 2.5 seconds apart, and the next wave delay
				// starts only after the last ball.
				yield return new WaitForSeconds(UnityEngine.Random.Range(1.5f, 2.5f));
			}      
		}
	}
}
