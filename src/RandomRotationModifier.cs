/*
 * Sways the descendants of an assigned root, excluding root itself, in the same way as
 * RandomRotation. Without root it logs a warning and disables itself at Start. Each bone rotates
 * about the (1,0,1) axis around its starting world position plus pivotOffset, using a random
 * phase, peak angle and speed.
 */
using UnityEngine;
using System.Collections;
using System;

public class RandomRotationModifier : MonoBehaviour
{
    public Vector3 pivotOffset;

    public float amplitude = 0.5f;
    public float speed = 5;
    public float randomRange = 0.5f;
    public float timeChange = 5;
    
    public Transform root;
    
    void Start()
    {
        if (root == null)
		{
			enabled = false;
			Debug.LogWarning(name + " was not setup correctly");
			return;
		}
        
        var bone = root.GetComponentsInChildren<Transform>();
        bone = Array.FindAll<Transform>(bone, trans => trans != root);
        StartCoroutine(Jiggle(bone));
    }

    IEnumerator Jiggle(Transform[] bone)
    {
        var pivots = new Vector3[bone.Length];
        var parameters = new Vector3[bone.Length];
        for (int i = 0; i < bone.Length; i++)
        {
            pivots[i] = bone[i].transform.position + pivotOffset;
            parameters[i] = new Vector3(UnityEngine.Random.Range(Mathf.PI, Mathf.PI * 2), UnityEngine.Random.Range(amplitude * randomRange, amplitude), UnityEngine.Random.Range(speed * randomRange, speed));
        }

        var pivotDir = new Vector3(1, 0, 1);
        while (true)
        {
            for (int i = 0; i < bone.Length; i++)
            {
                parameters[i].x += (Time.deltaTime * parameters[i].z);
                // The rotation is shown for one frame only: after the yield it is reversed before
                // the phase moves on.
                bone[i].RotateAround(pivots[i], pivotDir, Mathf.Sin(parameters[i].x) * parameters[i].y);
            }

            yield return null;

            for (int i = 0; i < bone.Length; i++)
            {
                // Reversing with the angle used before the yield, computed before the phase
                // advances, returns the bone to its unswayed pose.
                bone[i].RotateAround(pivots[i], pivotDir, -Mathf.Sin(parameters[i].x) * parameters[i].y);
            }
        }
    }

}
