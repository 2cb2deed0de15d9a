/*
 * Moves every descendant whose name contains "bone" (any case) along its local x axis at its own
 * random speed. When a bone's world position leaves scrollBounds, it shifts back by the box width,
 * so the motion loops. The Fit context command fits scrollBounds around the enabled renderers
 * below.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System;

public class RandomScrolling : MonoBehaviour
{
    public float randomRange = 0.5f;
    public float direction;
    public Bounds scrollBounds;

    [ContextMenu("Fit to mesh")]
    void Fit()
    {
        var lst = GetComponentsInChildren<Renderer>();
        lst = Array.FindAll<Renderer>(lst, renderer => renderer.enabled);
        
        var posSum = Vector3.zero;
        foreach(var render in lst)
        {
            posSum += render.transform.position;
        }
        // The box starts as a point at the average renderer position and grows to enclose every
        // renderer's bounds.
        var newBound = new Bounds(posSum / lst.Length, Vector3.zero);
        foreach (var render in lst)
        {
            newBound.Encapsulate(render.bounds);
        }
        scrollBounds = newBound;
    }

    void Start()
    {
        var bones = GetComponentsInChildren<Transform>();
        bones = Array.FindAll<Transform>(bones, bone => bone.name.IndexOf("bone", StringComparison.OrdinalIgnoreCase) != -1);
        StartCoroutine(Jiggle(bones));
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawWireCube(scrollBounds.center, scrollBounds.size);
    }

    IEnumerator Jiggle(Transform[] bones)
    {
        var speeds = new float[bones.Length];
        for (int i = 0; i < bones.Length; i++)
        {
            // Speeds are taken between direction*randomRange and direction, so they share
            // direction's sign.
            speeds[i] = UnityEngine.Random.Range(direction * randomRange, direction);
        }

        // The wrap always moves toward local -x by the full width. With a box from x -5 to 5 and
        // aligned axes, a bone at 5.1 moves to -4.9.
        var boundsXSize = -scrollBounds.size.x;
        while (true)
        {
            for (int i = 0; i < bones.Length; i++)
            {
                var bone = bones[i];
                bone.Translate(speeds[i] * Time.deltaTime, 0, 0);

                if (!scrollBounds.Contains(bone.position))
                {
                    bone.Translate(boundsXSize, 0, 0);
                }
            }
            yield return null;
        }
    }

}
