/*
 * Sways every descendant transform about the (1,0,1) axis around a fixed pivot: its starting world
 * position plus pivotOffset. Each frame the coroutine applies a sine-based rotation, yields, then
 * undoes that exact rotation before advancing the phase, so the swing never builds up drift.
 */
using UnityEngine;
using System.Collections;
using System;

public class RandomRotation : MonoBehaviour
{

    public Vector3 pivotOffset;

    public float amplitude = 0.5f;
    public float speed = 5;
    public float randomRange = 0.5f;
    public float timeChange = 5;

    void Start()
    {
        var bone = GetComponentsInChildren<Transform>();
        bone = Array.FindAll<Transform>(bone, trans => trans != transform);
        StartCoroutine(Jiggle(bone));
    }

    IEnumerator Jiggle(Transform[] bone)
    {
        var pivots = new Vector3[bone.Length];
        var parameters = new Vector3[bone.Length];
        for (int i = 0; i < bone.Length; i++)
        {
            pivots[i] = bone[i].transform.position + pivotOffset;
            // x is a phase in [π, 2π] and y is a peak angle in degrees between
            // amplitude*randomRange and amplitude. z is a phase speed between speed*randomRange
            // and speed. With the defaults that gives 0.25 to 0.5 degrees and 2.5 to 5 radians per
            // second.
            parameters[i] = new Vector3(UnityEngine.Random.Range(Mathf.PI, Mathf.PI * 2), UnityEngine.Random.Range(amplitude * randomRange, amplitude), UnityEngine.Random.Range(speed * randomRange, speed));
        }

        var pivotDir = new Vector3(1, 0, 1);
        while (true)
        {
            for (int i = 0; i < bone.Length; i++)
            {
                parameters[i].x += (Time.deltaTime * parameters[i].z);
                bone[i].RotateAround(pivots[i], pivotDir, Mathf.Sin(parameters[i].x) * parameters[i].y);
            }

            yield return null;

            for (int i = 0; i < bone.Length; i++)
            {
                bone[i].RotateAround(pivots[i], pivotDir, -Mathf.Sin(parameters[i].x) * parameters[i].y);
            }
        }
    }

}
