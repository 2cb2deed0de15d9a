using UnityEngine;

/// <summary>
/// Step function: each entry holds its value from its startTime until the next entry starts.
/// </summary>
public class ValueOverTime : ScriptableObject
{
	public ValueInfo[] valueInfos;
	
	[System.Serializable]
	public class ValueInfo
	{
		public float startTime = 0.0f;
		public float value = 0.0f;
	}
	
	/// <summary>
	/// Valid only when non-empty, starting at 0 and strictly increasing.
	/// </summary>
	public bool IsValid()
	{
		if (valueInfos == null || valueInfos.Length == 0) return false;
		
		if (valueInfos[0].startTime != 0.0f) {
			return false;
		}
		
		for (int i = 0; i < valueInfos.Length - 1; i ++) {
			if (valueInfos[i].startTime >= valueInfos[i+1].startTime) {
				return false;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Expects IsValid to hold; an empty array throws. Times before 0 fall through to the last
	/// value, as do times after the final start.
	/// </summary>
	public float GetValue(float time)
	{
		for (int i = 0; i < valueInfos.Length - 1; i ++) {
			if (valueInfos[i].startTime <= time && time < valueInfos[i+1].startTime) {
				return valueInfos[i].value;
			}
		}
		
		return valueInfos[valueInfos.Length - 1].value;
	}
}
