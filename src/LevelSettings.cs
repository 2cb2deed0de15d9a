/*
 * Describes rotated box areas for a level and lets code sample and test them. Area is a Bounds
 * turned by Euler angles about its own center. GetRandomXZ samples a point inside it while
 * avoiding excluded boxes, Contains tests a world point, and DrawGizmos outlines it. LevelSettings
 * holds the stage, shuriken and treasure areas and draws them in the editor when selected.
 */
using UnityEngine;

[System.Serializable]
public class Area {
	public Vector3 rotation;
	public Color color = Color.green;
	public Bounds bounds = new Bounds (Vector3.zero, Vector3.one * 30);

	/// <summary>
	/// A local y of -center.y cancels the center's height, so with no pitch or roll the point lands
	/// at world y 0. Up to five candidates are checked against excludedAreas; if all five are
	/// rejected, a sixth is returned unchecked. An empty array accepts the first point, and a null
	/// one throws in the foreach.
	/// </summary>
	public Vector3 GetRandomXZ (Bounds[] excludedAreas)
	{
		Matrix4x4 boundsMatrix = Matrix4x4.TRS (bounds.center, Quaternion.Euler (rotation.x, rotation.y, rotation.z), Vector3.one);
		Vector3 point = new Vector3 (
							Random.Range (-bounds.extents.x, bounds.extents.x), 
							- bounds.center.y, 
							Random.Range (-bounds.extents.z, bounds.extents.z));
		point = boundsMatrix.MultiplyPoint (point);
		
		int iRetry = 5;
		while (iRetry -- > 0)
		{
			bool inExclude = false;
			foreach (var e in excludedAreas)
			{
				// Each excluded box keeps its x and z but is recentered at y 0 with height 10, so
				// only points within 5 units of y 0 can fall inside it.
				if(new Bounds(new Vector3(e.center.x, 0, e.center.z), new Vector3(e.size.x, 10, e.size.z)).Contains(point))
				{
					inExclude = true;
					break;
				}
			}
			
			if(!inExclude)
			{
				break;
			}
			
			point = new Vector3 (
				Random.Range (-bounds.extents.x, bounds.extents.x), 
				- bounds.center.y, 
				Random.Range (-bounds.extents.z, bounds.extents.z));
			point = boundsMatrix.MultiplyPoint (point);
		}

		return point;
	}

	public bool Contains (Vector3 pos)
	{
		// Turns the point back into the box's frame around bounds.center.
		Matrix4x4 boundsMatrix = Matrix4x4.TRS (Vector3.zero, Quaternion.Inverse (Quaternion.Euler (rotation.x, rotation.y, rotation.z)), Vector3.one);
		// Example: with rotation (0,90,0) and the default 30-unit cube, a point 12 units along z
		// from the center maps to 12 units along -x, inside the 15-unit extent.
		return bounds.Contains (bounds.center + boundsMatrix.MultiplyPoint (pos - bounds.center));
	}

	/// <summary>
	/// Draws the twelve edges of the rotated box, four on top, four on the bottom and four
	/// vertical, then a unit cube at the center that ignores the rotation.
	/// </summary>
	public void DrawGizmos ()
	{		
		Matrix4x4 boundsMatrix = 
			Matrix4x4.TRS (bounds.center, Quaternion.Euler (rotation.x, rotation.y, rotation.z), 
			               Vector3.one);
		Gizmos.color = this.color;
		Vector3 extents = bounds.extents;
		
		Vector3 point0 = new Vector3 (-extents.x, extents.y, extents.z);
		Vector3 point1 = new Vector3 (extents.x, extents.y, extents.z);
		Gizmos.DrawLine (boundsMatrix.MultiplyPoint (point0), boundsMatrix.MultiplyPoint (point1));
		
		Vector3 point2 = new Vector3 (extents.x, extents.y, extents.z);
		Vector3 point3 = new Vector3 (extents.x, extents.y, -extents.z);
		Gizmos.DrawLine (boundsMatrix.MultiplyPoint (point2), boundsMatrix.MultiplyPoint (point3));
		
		Vector3 point4 = new Vector3 (extents.x, extents.y, -extents.z);
		Vector3 point5 = new Vector3 (-extents.x, extents.y, -extents.z);
		Gizmos.DrawLine (boundsMatrix.MultiplyPoint (point4), boundsMatrix.MultiplyPoint (point5));
		
		Vector3 point6 = new Vector3 (-extents.x, extents.y, -extents.z);
		Vector3 point7 = new Vector3 (-extents.x, extents.y, extents.z);
		Gizmos.DrawLine (boundsMatrix.MultiplyPoint (point6), boundsMatrix.MultiplyPoint (point7));
		
		Vector3 point8 = new Vector3 (-extents.x, -extents.y, extents.z);
		Vector3 point9 = new Vector3 (extents.x, -extents.y, extents.z);
		Gizmos.DrawLine (boundsMatrix.MultiplyPoint (point8), boundsMatrix.MultiplyPoint (point9));
		
		Vector3 point10 = new Vector3 (extents.x, -extents.y, extents.z);
		Vector3 point11 = new Vector3 (extents.x, -extents.y, -extents.z);
		Gizmos.DrawLine (boundsMatrix.MultiplyPoint (point10), boundsMatrix.MultiplyPoint (point11));
		
		Vector3 point12 = new Vector3 (extents.x, -extents.y, -extents.z);
		Vector3 point13 = new Vector3 (-extents.x, -extents.y, -extents.z);
		Gizmos.DrawLine (boundsMatrix.MultiplyPoint (point12), boundsMatrix.MultiplyPoint (point13));
		
		Vector3 point14 = new Vector3 (-extents.x, -extents.y, -extents.z);
		Vector3 point15 = new Vector3 (-extents.x, -extents.y, extents.z);
		Gizmos.DrawLine (boundsMatrix.MultiplyPoint (point14), boundsMatrix.MultiplyPoint (point15));
		
		Vector3 point16 = new Vector3 (-extents.x, -extents.y, extents.z);
		Vector3 point17 = new Vector3 (-extents.x, extents.y, extents.z);
		Gizmos.DrawLine (boundsMatrix.MultiplyPoint (point16), boundsMatrix.MultiplyPoint (point17));
		
		Vector3 point18 = new Vector3 (extents.x, -extents.y, extents.z);
		Vector3 point19 = new Vector3 (extents.x, extents.y, extents.z);
		Gizmos.DrawLine (boundsMatrix.MultiplyPoint (point18), boundsMatrix.MultiplyPoint (point19));
		
		Vector3 point20 = new Vector3 (extents.x, -extents.y, -extents.z);
		Vector3 point21 = new Vector3 (extents.x, extents.y, -extents.z);
		Gizmos.DrawLine (boundsMatrix.MultiplyPoint (point20), boundsMatrix.MultiplyPoint (point21));
		
		Vector3 point22 = new Vector3 (-extents.x, -extents.y, -extents.z);
		Vector3 point23 = new Vector3 (-extents.x, extents.y, -extents.z);
		Gizmos.DrawLine (boundsMatrix.MultiplyPoint (point22), boundsMatrix.MultiplyPoint (point23));
		
		Gizmos.DrawCube (bounds.center, Vector3.one);
	}
}

public class LevelSettings : MonoBehaviour {
	
	public Area stageBounds;
	public Area shurikenBounds;
	public Area treasureArea;
	
	/// <summary>
	/// Editor callback that outlines all three areas while the object is selected.
	/// </summary>
	void OnDrawGizmosSelected ()
	{
		stageBounds.DrawGizmos ();
		shurikenBounds.DrawGizmos ();
		treasureArea.DrawGizmos ();
	}
}
