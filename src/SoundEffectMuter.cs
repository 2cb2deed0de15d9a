/*
 * On Awake, mutes the required AudioSource when AudioOption.soundOn is false and unmutes it
 * otherwise.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SoundEffectMuter : MonoBehaviour {

	// Use this for initialization
	void Awake () {
		AudioSource audio = gameObject.GetComponent<AudioSource>();
		audio.mute = !AudioOption.soundOn;
	}
}
