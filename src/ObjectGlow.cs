/*
 * Draws every child mesh a second time with the glow material each frame. Awake maps each
 * MeshFilter and SkinnedMeshRenderer transform to its shared mesh, and Update draws that mesh at
 * the transform's current world matrix on layer 0.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectGlow : MonoBehaviour 
{
	[SerializeField]
	private Material _glowMaterial;

	private Dictionary<Transform, Mesh> _transMeshMapping;

	private void Awake()
	{
		_transMeshMapping = new Dictionary<Transform, Mesh>();

		var meshFilters = GetComponentsInChildren<MeshFilter>();
		foreach (var meshFilter in meshFilters)
		{
			_transMeshMapping.Add(meshFilter.transform, meshFilter.sharedMesh);
		}

		var skinMeshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach (var skinMeshRenderer in skinMeshRenderers)
		{
			// Add throws if this transform was already added, for instance when one object carries
			// both a MeshFilter and a SkinnedMeshRenderer.
			_transMeshMapping.Add(skinMeshRenderer.transform, skinMeshRenderer.sharedMesh);
		}
	}

	private void Update()
	{
		foreach (var trans in _transMeshMapping.Keys)
		{
			Graphics.DrawMesh(_transMeshMapping[trans], trans.localToWorldMatrix, _glowMaterial, 0);
		}
	}
}
