/*
 * Spawns either the HD or the SD tree prefab, depending on QualityDetector, and parents the copy
 * under this object.
 */
using UnityEngine;

public class TreeModelSwitch : MonoBehaviour 
{
	[SerializeField]
	private GameObject _hdTreePrefab;
	
	[SerializeField]
	private GameObject _sdTreePrefab;
	
	private void Awake()
	{
		QualityDetector.Quality currentQuality = QualityDetector.CurrentQuality;
	
		GameObject treePrefab = null;
		if (currentQuality == QualityDetector.Quality.HD) {
			treePrefab = Instantiate(_hdTreePrefab) as GameObject;
		}
		else {
			treePrefab = Instantiate(_sdTreePrefab) as GameObject;
		}
		
		// Parenting makes the tree follow this transform and be destroyed along with it.
		treePrefab.transform.parent = transform;
	}
}
