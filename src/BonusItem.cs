/*
 * Base behaviour for a collected bonus. Init registers the bonus with the GameManager and starts
 * BonusAnim. BonusAnim flies the item onto a shared target transform, starts BonusEffect after
 * seekTime, then bounces the item away. BonusEffect calls OnStartBonus, then OnUpdateBonus every
 * frame with the time left, then OnStopBonus. The coroutine that ends later destroys the object:
 * BonusAnim when effectLength is under one second, BonusEffect otherwise.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public abstract class BonusItem : MonoBehaviour {
    public enum BonusType {
        SecondChance,
        Invincible,
        DoubleCoin,
        DoubleScore
    }
    
    [SerializeField]
    bool test = false;
    [SerializeField]
    protected BonusType bonusType;
    [SerializeField]
    protected float effectLength;
    [SerializeField]
    private Vector3 initVelocity = new Vector3(0, 50, 0);
    [SerializeField]
    private float seekTime = 2;
    [SerializeField]
    private float waitTime = 1;
    [SerializeField]
    private float maxRotationSpeed = 30.0f;
    [SerializeField]
    private float initRotation = 0;

    protected GameManager _gameManager;
    private Vector3 startPosition, heightPosition;
    private Quaternion itemRotation;
    private GoTween goTween;
    
    public static Transform targetTransform;
    
    protected abstract void OnStartBonus();
    protected abstract void OnStopBonus();
    protected abstract void OnUpdateBonus(float timeLeft);

    /// <summary>
    /// Adds frame time up to effectLength, so the last OnUpdateBonus call can get a slightly
    /// negative time left. With effectLength 0 the loop never runs, and OnStopBonus follows
    /// OnStartBonus at once.
    /// </summary>
    IEnumerator BonusEffect() {
        OnStartBonus();

        var currentTime = 0f;
        while (currentTime < effectLength) {
            currentTime += Time.deltaTime;

            OnUpdateBonus(effectLength - currentTime);
            yield return null;
        }

        // Example: with effectLength 10, BonusAnim finished long ago without destroying the
        // object, so it is removed here.
        OnStopBonus();
        // effect ended and not yet destroyed - destroy now
        if (effectLength >= 1) {
            Object.Destroy(gameObject);
        }
    }

    /// <summary>
    /// Both coroutines are stopped by the same string names they were started with, which
    /// StopCoroutine(string) needs. OnStopBonus also runs when BonusEffect has already called it,
    /// so overrides must handle a repeated call.
    /// </summary>
    void OnDestroy() {
        if (goTween != null) {
            goTween.destroy();
        }

        StopCoroutine("BonusAnim");
        StopCoroutine("BonusEffect");
        OnStopBonus();
    }

    /// <summary>
    /// targetTransform is static and shared by every bonus item. The tag lookup runs only while it
    /// is null, and Unity's null check also counts a destroyed target as null.
    /// </summary>
    protected void Awake() {
        if (targetTransform == null) {
            targetTransform = GameObject.FindGameObjectWithTag("BonusTarget").transform;
        }
    }
    
    public void Init(GameManager gameManager) {
        _gameManager = gameManager;
        _gameManager.AddBonusItem(this);

        StartCoroutine("BonusAnim");
    }

    protected IEnumerator BonusAnim() {
        transform.parent = targetTransform;
        transform.localRotation = Quaternion.identity;
        goTween = Go.to(transform, 1f, new GoTweenConfig()
            .localRotation(new Vector3(0, 720, 0), true)
            .localPosition(Vector3.zero)
            .setEaseType(GoEaseType.QuadInOut));
        
        yield return new WaitForSeconds(seekTime);
        StartCoroutine("BonusEffect");

        
        startPosition = transform.localPosition;
        yield return new WaitForSeconds(waitTime);

        goTween = Go.to(transform, 1f, new GoTweenConfig()
            .localRotation(new Vector3(0, -720, 0), true)
            .localPosition(Vector3.up * 10)
            .setEaseType(GoEaseType.BounceIn));
        
        yield return new WaitForSeconds(1f);

        // Example: with effectLength 0.5, BonusEffect skips its own Destroy, so the object is
        // removed here, waitTime plus one second after the effect started.
        if (effectLength < 1) {
            // destroy now
            Destroy(gameObject);
        }
    }
}
