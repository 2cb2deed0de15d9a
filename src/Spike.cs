/*
 * A trap that plays a shake clip and then a spike-out clip when triggered, and reports its current
 * phase through SpikeStatus. Start adds a VisibilityState to the first child renderer, which backs
 * IsVisible, and marks the spike Active. TrigSpike starts the sequence only while Active. The
 * spawner polls SpikeStatus to apply damage and to set playerSteped.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Animation))]
public class Spike : MonoBehaviour
{
    #region inspector field
    public Area spikeArea = new Area();
    public float evadeComboGaugeValue = 10f;
    #endregion

    public enum Status
    {
        Idle,
        Shake,
        SpikeOut,
    }

    [HideInInspector]
    public bool playerSteped = false;

    [HideInInspector]
    public GameManager gameManager;

    public bool Active { get; set; }
    public Status SpikeStatus { get; set; }

    public bool IsVisible
    {
        get { return _visibilityState.IsVisible; }
    }

    protected void Start()
    {
        SpikeStatus = Status.Idle;

        var renderer = gameObject.GetComponentInChildren<Renderer>();
        _visibilityState = renderer.gameObject.AddComponent<VisibilityState>();
        Active = true;
    }

    public void TrigSpike()
    {   
        if (Active)
        {
            StartCoroutine(DoSpike());
        }
	}

	public static string shakeAnimationName = "Shake";
	public static string spikeAnimationName = "Spike Out";
    public float animationTime
    {
        get
        {
            // Length of one full trigger sequence; the spawner adds it to each wait time.
            return animation[shakeAnimationName].length + animation[spikeAnimationName].length;
        }
    }

	public IEnumerator DoSpike()
	{
        SpikeStatus = Status.Shake;
		animation.Play(shakeAnimationName);
		// Polls every frame until the clip ends, so SpikeStatus stays Shake for the whole shake
		// clip.
		while(animation.isPlaying)
		{
			yield return new WaitForEndOfFrame();
		}

		animation.Play(spikeAnimationName);
        SpikeStatus = Status.SpikeOut;
		while(animation.isPlaying)
		{
			yield return new WaitForEndOfFrame();
		}

        // Cleared at the end so that a step recorded during Shake does not carry over to the next
        // trigger.
        playerSteped = false;
        SpikeStatus = Status.Idle;
	}

    protected void OnDrawGizmos()
    {
        spikeArea.DrawGizmos();
    }

    private VisibilityState _visibilityState;
}
