/*
 * Virtual preload hook for subclasses; the base version does nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class PreloadObject : MonoBehaviour 
{
    public virtual void Preload(Vector3 preloadPos, List<Object> objs, List<AudioSource> sounds)
    {
    }
}
