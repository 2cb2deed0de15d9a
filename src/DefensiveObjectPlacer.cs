/*
 * Places defensive objects next to the player and destroys those still listed on CleanUp.
 */
using UnityEngine;
using System.Collections.Generic;

public class DefensiveObjectPlacer : GameManagable {

	[SerializeField] private Vector3 placeOffset = new Vector3(5, 0, 0);
	
	protected List<DefensiveObject> _placedDefensiveObjects = new List<DefensiveObject>();

	public override void ProcessEventTimeline (LevelDefinition.LevelParameters parameters, float timeMultiplier)
	{
		// Nothing to do with timeline						
	}
	
	public override void CleanUp ()
	{		
		foreach(var defensiveObj in _placedDefensiveObjects)
		{
			Destroy(defensiveObj.gameObject);
		}

		base.CleanUp();
	}
	
	public override void Begin ()
	{
		
	}
	
	/// <summary>
	/// The offset is turned by the player's rotation, so the default (5,0,0) lands 5 units along
	/// the player's local x axis. The callback given to Init drops the object from the list, so
	/// CleanUp destroys only objects still listed.
	/// </summary>
	public void PlaceDefensiveObject(DefensiveObject.Type type, Transform playerTransform)
	{
		var newObj = Instantiate(_gameManager.AoMgr.GetDefensiveObjectPrefab(type)) as GameObject;
		newObj.transform.position = playerTransform.transform.position 
							+ playerTransform.transform.rotation * this.placeOffset;
		
		var newDefObj = newObj.GetComponent<DefensiveObject>();		
		newDefObj.Init(
			delegate(DefensiveObject defensiveObj) {
				_placedDefensiveObjects.Remove(defensiveObj);
			}
		);
		
		_placedDefensiveObjects.Add(newDefObj);
	}	
}
