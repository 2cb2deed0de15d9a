/*
 * Holds tip strings and returns a random one; an empty array throws.
 */
using UnityEngine;
using System;

public class Tips : ScriptableObject {

	public string[] tips;

	public string GetRandomTip()
	{
		System.Random random = new System.Random ();

		return tips[random.Next (tips.Length)];
	}
}
