using UnityEngine;

public class KeepPersistant : MonoBehaviour {

	// Use this for initialization
	void Awake () {
        // Keeps this object through scene loads.
        DontDestroyOnLoad(this.gameObject);
	}
}
