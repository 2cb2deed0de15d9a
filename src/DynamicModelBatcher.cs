/*
 * Adds one model definition to the BatchRenderer in batch, taking mesh, material and id from the
 * first renderer under root, with a pool size equal to the renderer count. On OnBatched it fetches
 * one instance per renderer, places it on that renderer with the renderer's rotation and unit
 * local scale, and disables the renderer.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(BatchRenderer))]
public class DynamicModelBatcher : MonoBehaviour 
{
	public BatchRenderer batch; 
	public Transform root;
	
	private Renderer[] _allRenderers;
	
	public void Awake()
    {
		if (root == null)
		{
			Debug.LogWarning(name + " was not setup correctly");
			enabled = false;
			return;
		}
		
		_allRenderers = root.GetComponentsInChildren<Renderer>();
		var newArr = new List<BatchRenderer.ModelDef>(batch.modelDefs);
		newArr.Add(new BatchRenderer.ModelDef()
		           {
						mesh = _allRenderers[0].GetComponent<MeshFilter>().sharedMesh,
						material = _allRenderers[0].sharedMaterial,
						poolSize = _allRenderers.Length,
						id = _allRenderers[0].name,
		           });
        batch.modelDefs = newArr.ToArray();
        
		batch.OnWillBatch += () => 
		{
		};
		batch.OnBatched += () =>
		{
			for (int idx = 0; idx < _allRenderers.Length; idx++)
			{
				// Every fetch uses the first renderer's name, which is the id registered above.
				var instance = batch.Fetch(_allRenderers[0].name);
				instance.parent = _allRenderers[idx].transform;
				instance.localPosition = Vector3.zero;
				instance.rotation = _allRenderers[idx].transform.rotation;
				instance.localScale = Vector3.one;
				_allRenderers[idx].enabled = false;
			}
		};
	}
}
