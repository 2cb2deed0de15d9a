/*
 * Shows a swipe hint by rotating this object to a given angle and looping a hand sprite upward
 * from its starting spot. StartArrowMove shows the sprites and starts the loop. StopArrowMove
 * hides them and stops it. Start must run first to record the hand's origin.
 */
using UnityEngine;
using System.Collections;

public class SwipeArrow : MonoBehaviour {

    public float angle;
    public float distance;
    public float animTime;

    public UISprite handSprite;
    public UISprite arrowSprite;

    protected Vector3 _originLocalPosition;

	// Use this for initialization
	void Start () {
        handSprite.enabled = false;
        arrowSprite.enabled = false;

        this._originLocalPosition = handSprite.transform.localPosition;
	}

    public void StartArrowMove(float angle)
    {
        // Stops any earlier loop, so only one animation runs at a time.
        this.StopAllCoroutines();
        this.angle = angle;
        this.transform.localRotation = Quaternion.AngleAxis(angle, Vector3.back);

        arrowSprite.enabled = true;
        handSprite.enabled = true;
        this.StartCoroutine(this.ArrowMove());
    }

    public void StopArrowMove()
    {
        arrowSprite.enabled = false;
        handSprite.enabled = false;
        this.StopAllCoroutines();
    }
	
    protected IEnumerator ArrowMove()
    {
        while(true)
        {
            float startTime = Time.realtimeSinceStartup;
            // Uses real time, so the hint still moves when Time.timeScale is 0.
            while (Time.realtimeSinceStartup - startTime < this.animTime)
            {
                // Goes from 0 toward 1 on each pass, e.g. with animTime 2, 0.5 seconds in gives
                // 0.25.
                float percent = (Time.realtimeSinceStartup - startTime) / this.animTime;
                this.OnUpdateTransition(percent);
                yield return new WaitForEndOfFrame();
            }
        }
    }

    protected void OnUpdateTransition(float newValue)
    {
        // At 0.25 the hand sits 20 units above its origin. It returns to the origin at the start
        // of each pass.
        this.handSprite.gameObject.transform.localPosition = this._originLocalPosition + new Vector3(0, 80f, 0) * newValue;
        
    }
}
