/*
 * Publishes a sun direction, sky and ground colors and a sky normal as global shader values on
 * Awake and every frame, in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LightShaderSetter : MonoBehaviour 
{
	public Color skyColor = Color.cyan;
	public Color groundColor = Color.black;
	public Vector3 skyVector = Vector3.up;

	void Awake()
	{
		Set();
	}

	void Update () 
	{
		Set();
	}

	[ContextMenu("Refresh")]
	private void Set()
	{
		// The direction is the reverse of this object's forward axis.
		Shader.SetGlobalVector("_GlobalSunDir", - transform.forward);
		Shader.SetGlobalColor("_ColorSky", skyColor);
		Shader.SetGlobalColor("_ColorGround", groundColor);
		Shader.SetGlobalVector("_SkyNormal", skyVector);
	}
	
	void OnDrawGizmos()
	{
		Gizmos.DrawRay(transform.position, transform.forward);
	}
}
