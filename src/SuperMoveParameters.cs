/*
 * ScriptableObject asset that stores one array of super move fill rates.
 */
using UnityEngine;

public class SuperMoveParameters : ScriptableObject {
    public float[] superMoveFillRate;
}
