using UnityEngine;

public class Drawing {

	/** Used internally by the DrawLine function */
	public static Texture2D lineTex;
	
	/** Draws a line with the specified width and color */
	public static void DrawLine (Rect rect) { DrawLine (rect, GUI.contentColor, 1.0f); }
	/** Draws a line with the specified width and color */
	public static void DrawLine (Rect rect, Color color) { DrawLine (rect, color, 1.0f); }
	/** Draws a line with the specified width and color */
	public static void DrawLine (Rect rect, float width) { DrawLine (rect, GUI.contentColor, width); }
		
	/** Draws a line with the specified width and color */
	public static void DrawLine (Rect rect, Color color, float width) {
		// Treats the rect as a diagonal from its top-left corner to the opposite corner.
		DrawLine (new Vector2 (rect.x, rect.y), new Vector2 (rect.x + rect.width, rect.y + rect.height), color, width);
	}

	/** Draws a line between two points with the specified color and width */
	public static void DrawLine (Vector2 pointA, Vector2 pointB) { DrawLine (pointA, pointB, GUI.contentColor, 1.0f); }
	/** Draws a line between two points with the specified color and width */
	public static void DrawLine (Vector2 pointA, Vector2 pointB, Color color) { DrawLine (pointA, pointB, color, 1.0f); }
	/** Draws a line between two points with the specified color and width */
	public static void DrawLine (Vector2 pointA, Vector2 pointB, float width) { DrawLine (pointA, pointB, GUI.contentColor, width); }
		
	/** Draws a line between two points with the specified color and width */
	public static void DrawLine (Vector2 pointA, Vector2 pointB, Color color, float width) {
			
		//Save the current GUI matrix
		Matrix4x4 savedMatrix = GUI.matrix;
		
		//Create the texture if necessary.
		if (!lineTex) { 
			// Created once and reused; a plain 1x1 texture is enough because GUI.color tints it.
			lineTex = new Texture2D (1, 1); 
		}
			
		//Save the current GUI color, then set the GUI to the color we want to use
		Color savedColor = GUI.color;
		GUI.color = color;
	
		//Determine the angle of the line.
		float angle = Vector3.Angle (pointB-pointA, Vector2.right);
			
		//Rotate around the pivot point
		if (pointA.y > pointB.y) { angle = -angle; }
		// Stretches the 1x1 texture to line length by width, pivoting at pointA with a half-pixel
		// offset to centre the thickness.
		GUIUtility.ScaleAroundPivot (new Vector2((pointB-pointA).magnitude, width), new Vector2(pointA.x, (pointA.y+0.5f)));
		// Vector3.Angle is unsigned, hence the sign flip above; both calls change GUI.matrix,
		// which is why it is restored below.
		GUIUtility.RotateAroundPivot (angle, pointA);
		// Example: A(0,0) to B(3,4) draws a bar 5 long rotated about 53 degrees downward.
		GUI.DrawTexture (new Rect(pointA.x, pointA.y, 1, 1), lineTex);
			
		//We're done.  Restore the GUI matrix and GUI color to whatever they were before.
		GUI.matrix = savedMatrix;
		GUI.color = savedColor;
	}
}
