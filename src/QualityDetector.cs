/*
 * Reports the current display quality tier; the getter as shown always returns SD.
 */
using UnityEngine;

public class QualityDetector
{
	public enum Quality
	{
		SD,
		HD
	}
	
	public static Quality CurrentQuality
	{
		get { return Quality.SD; }
	}
}
