/*
 * Asset holding a wait time and a maximum hint count for each hint type; lookup returns the first
 * entry matching the type, or null if none matches.
 */
using UnityEngine;

public class HintConfig : ScriptableObject 
{
	[SerializeField]
	private Config[] configs;
	
	public Config[] Configs
	{
		get { return configs; }
	}
	
	public Config GetHintConfig(Hint.HintType type)
	{
		for (int i = 0; i < configs.Length; i ++) {
			if (configs[i].hintType == type) {
				return configs[i];
			}
		}
		
		return null;
	}
	
	[System.Serializable]
	public class Config
	{
		public Hint.HintType 	hintType;
		public float 			waitTime;
		public int 				maxHintTime;
	}
}
