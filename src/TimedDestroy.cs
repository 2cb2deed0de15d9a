/*
 * Destroys its own GameObject timer seconds after Start, one second by default.
 */
using UnityEngine;

public class TimedDestroy : MonoBehaviour 
{
    public float timer = 1.0f;
    private void Start() 
    {
        GameObject.Destroy(gameObject, timer);
    }

}
