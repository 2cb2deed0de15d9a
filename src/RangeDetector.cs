/*
 * Trigger probe that reports through two callbacks when something enters or leaves it. Both
 * callbacks must be assigned before any trigger event, since they are invoked directly.
 */
using UnityEngine;
using System;

public class RangeDetector : MonoBehaviour
{
    public Action OnCollisionCourse;
    public Action OffCollisionCourse;

    void Awake()
    {
        transform.localScale = new Vector3(1, 1, 10);
        // A kinematic, fully frozen Rigidbody lets this object receive trigger events without
        // being moved by physics.
        Rigidbody rb = gameObject.AddComponent<Rigidbody>();
        rb.isKinematic = true;
        rb.useGravity = false;
        rb.constraints = RigidbodyConstraints.FreezeAll;
    }

    void OnDestroy()
    {
        OnCollisionCourse = null;
        OffCollisionCourse = null;
    }

    void OnTriggerEnter(Collider collider)
    {
        OnCollisionCourse();
    }

    void OnTriggerExit(Collider collider)
    {
        OffCollisionCourse();
    }

    void OnTriggerStay(Collider collider)
    {
        Debug.DrawLine(transform.parent.position, collider.transform.position + Vector3.up * 3);
    }
}
