/*
 * Holds a button reference and a private active flag, with no behaviour of its own.
 */
using UnityEngine;

public class ProfileSetter : MonoBehaviour {

	bool 				_active;
	public UIButtonMessage activeButton;
	
}
