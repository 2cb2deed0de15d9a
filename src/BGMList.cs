/*
 * A ScriptableObject asset holding one serialized string array, bkgMusics, and nothing else.
 */
using UnityEngine;

public class BGMList : ScriptableObject
{
	public string[] bkgMusics;
}
