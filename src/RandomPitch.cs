using UnityEngine;

public class RandomPitch: MonoBehaviour
{
	[SerializeField]
	float _min = 0.9f;
	[SerializeField]
	float _max = 1.1f;
		// Use this for initialization
	void Awake () {
		// Uniform pick between 0.9 and 1.1 by default.
		audio.pitch = Random.Range(_min, _max);
		Destroy(this); // Remove since we've already picked a random pitch
	}
}
