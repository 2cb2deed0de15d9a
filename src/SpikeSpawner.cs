/*
 * Triggers the scene's spikes at random intervals and applies their damage to the player. Awake
 * gathers the Spike objects. Begin starts Run, which gives each spike its own timer and then,
 * every frame, fires visible spikes whose wait has passed while fewer spikes than the level limit
 * are busy. The same loop checks the player against each busy spike's area: a SpikeOut spike deals
 * damage, and a Shake spike only marks playerSteped.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpikeSpawner : GameManagable
{
    #region inspector field
    [SerializeField] private Spike[] spikes;
    [SerializeField] private float damage = 1f;
    [SerializeField] private float rate = 5f;
    #endregion

    public float GetRandomRate()
	{
		// Uniform in the range rate to 2*rate; rate 5 gives 5 to 10 seconds.
		return UnityEngine.Random.Range(rate, rate * 2f);
	}

	public override void ProcessEventTimeline(LevelDefinition.LevelParameters parameters, float timeMultiplier)
	{
		rate = parameters.spikeTrapRate;
		_activeSpikeNumber = parameters.spikeCount;
		// The limit is capped at the number of spikes found.
		_activeSpikeNumber = Mathf.Min(_activeSpikeNumber, spikes.Length);
	}

	public override void Begin() 
	{
		StartCoroutine(Run());
    }

    /// <summary>
    /// Per-spike timer: trigTime is when the current wait began and waitTime is how long it lasts.
    /// </summary>
    class TrigInfo
    {
        public float trigTime;
        public float waitTime;
    }

    private int _activeSpikeNumber = 0;
    /// <summary>
    /// Counts spikes that are not Idle and is true once that count reaches the limit, so a limit of
    /// 0 blocks every trigger.
    /// </summary>
    bool SpikeFull
    {
        get
        {
            int currentSpikeNumber = 0;
            for (int i = 0; i < spikes.Length; i++)
            {
                if (spikes[i].SpikeStatus != Spike.Status.Idle)
                {
                    currentSpikeNumber++;
                }
            }

            return currentSpikeNumber >= _activeSpikeNumber;
        }
    }

	IEnumerator Run()
    {
        _trigInfos.Clear();

        foreach (var spike in spikes)
        {
            TrigInfo trigInfo = new TrigInfo();
            trigInfo.trigTime = Time.time;
            trigInfo.waitTime = GetRandomRate();
            _trigInfos[spike] = trigInfo;
            spike.gameManager = _gameManager;
        }

		while (true)
		{
            // Computed once before the loop, so spikes fired earlier in this pass count toward the
            // limit only from the next frame.
            bool spikeFull = SpikeFull;

            foreach (var spike in spikes)
            {
                // A rate of zero turns off both triggering and the damage check for every spike.
                if (rate == 0f) continue;
                var trigInfo = _trigInfos[spike];

                // A waitTime of exactly zero counts as unset and gets a new wait that includes the
                // animation time.
                if (trigInfo.waitTime == 0f)
                {
                    trigInfo.waitTime = GetRandomRate() + spike.animationTime;
                    trigInfo.trigTime = Time.time;
                }

                // Fires only when the wait has passed, the spike is on screen and the limit is not
                // reached. The new wait includes the animation, so it is counted from the trigger
                // and not from the end of the animation.
                if (Time.time - trigInfo.trigTime > trigInfo.waitTime && spike.IsVisible && !spikeFull)
                {
                    spike.TrigSpike();
                    trigInfo.trigTime = Time.time;
                    trigInfo.waitTime = GetRandomRate() + spike.animationTime;
                }

                // While the limit is reached, idle spikes keep restarting their timers, so each
                // one waits a full interval after a slot frees up.
                if (spikeFull && spike.SpikeStatus == Spike.Status.Idle)
                {
                    trigInfo.trigTime = Time.time;
                }

                if (spike.SpikeStatus == Spike.Status.SpikeOut || spike.SpikeStatus == Spike.Status.Shake)
                {
                    Vector3 pos = _gameManager.Player.cachedTransform.position;
                    // Player position in spike-local space, for comparison with the area's bounds.
                    Vector3 newPos = spike.transform.InverseTransformPoint(pos);
                    // A player above the top of the area bounds is ignored for this spike.
                    if (newPos.y > spike.spikeArea.bounds.center.y + spike.spikeArea.bounds.size.y * 0.5f)
                    {
                        continue;
                    }
                    
                    if (spike.spikeArea.Contains(newPos) && !_gameManager.Player.invincible)
                    {
                        // Damage is called every frame the player stays inside a SpikeOut spike; a
                        // shaking spike only records the step.
                        if (spike.SpikeStatus == Spike.Status.SpikeOut)
                        {
                            spike.playerSteped = false;
                            _gameManager.Player.Damage(pos, 0f, Player.WeaponType.Spike, damage);
                        }
                        else
                        {
                            spike.playerSteped = true;
                        }
                    }
                }
            }

            yield return new WaitForEndOfFrame();
		}
	}

	private void Awake()
	{
        // Replaces any inspector-assigned array with every active Spike found in the scene.
        spikes = FindObjectsOfType(typeof(Spike)) as Spike[];
        _trigInfos = new Dictionary<Spike, TrigInfo>();
	}

    private Dictionary<Spike, TrigInfo> _trigInfos;
}
