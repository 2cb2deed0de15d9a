/*
 * A spawn spot with an Occupied flag; Start removes a child Renderer so the marker is not drawn.
 */
using UnityEngine;

public class TreasureChestSpawnPoint : MonoBehaviour
{
	public bool Occupied
	{
		get;
		set;
	}
	
	private void Start()
	{
		Destroy(GetComponentInChildren<Renderer>());
	}
}
