/*
 * Holds inspector-assigned references to two ranking checkboxes, world and friends.
 */
using UnityEngine;

public class RankScreen : MonoBehaviour 
{
    [SerializeField]
    private UICheckbox world;

    [SerializeField]
    private UICheckbox friends;

	void Awake () 
    {	
	}
}
