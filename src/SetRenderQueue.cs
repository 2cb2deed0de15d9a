/*
 * On Awake, sets the render queue of the material at materialIndex on every child renderer,
 * inactive ones included.
 */
using UnityEngine;

public class SetRenderQueue : MonoBehaviour 
{
	[SerializeField] private int materialIndex;
	[SerializeField] private int queue = 1000;

	private void Awake()
	{
		var renderers = GetComponentsInChildren<Renderer>(true);

		foreach (var renderer in renderers)
		{
			// Renderer.materials returns per-renderer instances, so shared material assets keep
			// their own queue.
			renderer.materials[materialIndex].renderQueue = queue;
		}
	}
}
