using UnityEngine;

public class Bird : MonoBehaviour
{
	// Start of effect
	public Transform pooPosition;
}
