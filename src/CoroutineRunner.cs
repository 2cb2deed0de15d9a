/*
 * An empty MonoBehaviour that adds nothing beyond what the base class provides.
 */
using UnityEngine;

public class CoroutineRunner : MonoBehaviour
{
}
